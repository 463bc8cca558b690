/*
 * Registers the soccer player resource and five aura effect assets under names of the form
 * "fx/aura" plus the element. Build walks the BONES table to create a skeleton, turning each
 * bone's model-space rest position into a position relative to its parent and recording the
 * humanoid mapping used to build the Animator's avatar. It then creates one renderer per skin item
 * under its group, adds the aura and footstep effects, and wires the player, uniform, skin binding
 * and footstep components to those objects. A world-space debug canvas is added last and left
 * inactive.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.VFX;

/// <summary>
/// Resources "3d/player/SoccerPlayer3D": SoccerPlayer with AnimPlayer and an Animator whose avatar
/// maps the baked bones onto a "Bip001" skeleton, the "Skinning" groups and the aura effect; the
/// shirt number and flag (PlayerUniform), the aura's skin binding and the footstep effect. Also the
/// aura effects of the elements.
/// </summary>
static class PlayerPrefab
{
    // Skeleton: bone name, parent, humanoid bone (BakedBoneData.BONES), rest position in model space.
    static readonly (string name, string parent, string human, Vector3 pos)[] BONES =
    {
        ("Bip001 Pelvis", "Bip001", "Hips", new Vector3(0f, 0.95f, 0f)),
        ("Bip001 Spine", "Bip001 Pelvis", "Spine", new Vector3(0f, 1.05f, 0f)),
        ("Bip001 Spine1", "Bip001 Spine", "Chest", new Vector3(0f, 1.2f, 0f)),
        ("Bip001 Spine2", "Bip001 Spine1", "UpperChest", new Vector3(0f, 1.35f, 0f)),
        ("Bip001 Neck", "Bip001 Spine2", "Neck", new Vector3(0f, 1.5f, 0f)),
        ("Bip001 Head", "Bip001 Neck", "Head", new Vector3(0f, 1.62f, 0f)),
        ("Bip001 L Clavicle", "Bip001 Neck", "LeftShoulder", new Vector3(-0.05f, 1.45f, 0f)),
        ("Bip001 L UpperArm", "Bip001 L Clavicle", "LeftUpperArm", new Vector3(-0.18f, 1.45f, 0f)),
        ("Bip001 L Forearm", "Bip001 L UpperArm", "LeftLowerArm", new Vector3(-0.2f, 1.18f, 0f)),
        ("Bip001 L Hand", "Bip001 L Forearm", "LeftHand", new Vector3(-0.22f, 0.92f, 0.02f)),
        ("Bip001 R Clavicle", "Bip001 Neck", "RightShoulder", new Vector3(0.05f, 1.45f, 0f)),
        ("Bip001 R UpperArm", "Bip001 R Clavicle", "RightUpperArm", new Vector3(0.18f, 1.45f, 0f)),
        ("Bip001 R Forearm", "Bip001 R UpperArm", "RightLowerArm", new Vector3(0.2f, 1.18f, 0f)),
        ("Bip001 R Hand", "Bip001 R Forearm", "RightHand", new Vector3(0.22f, 0.92f, 0.02f)),
        ("Bip001 L Thigh", "Bip001 Pelvis", "LeftUpperLeg", new Vector3(-0.1f, 0.92f, 0f)),
        ("Bip001 L Calf", "Bip001 L Thigh", "LeftLowerLeg", new Vector3(-0.1f, 0.5f, 0f)),
        ("Bip001 L Foot", "Bip001 L Calf", "LeftFoot", new Vector3(-0.1f, 0.08f, 0f)),
        ("Bip001 L Toe0", "Bip001 L Foot", "LeftToes", new Vector3(-0.1f, 0.02f, 0.12f)),
        ("Bip001 R Thigh", "Bip001 Pelvis", "RightUpperLeg", new Vector3(0.1f, 0.92f, 0f)),
        ("Bip001 R Calf", "Bip001 R Thigh", "RightLowerLeg", new Vector3(0.1f, 0.5f, 0f)),
        ("Bip001 R Foot", "Bip001 R Calf", "RightFoot", new Vector3(0.1f, 0.08f, 0f)),
        ("Bip001 R Toe0", "Bip001 R Foot", "RightToes", new Vector3(0.1f, 0.02f, 0.12f)),
    };

    // "Skinning" groups (SkinningConfig): SGL_ one item shown, OPT_ optional items, ALL_ all or none.
    static readonly (string group, string[] items)[] SKINNING =
    {
        ("SGL_Body", new[] { "Body" }),
        ("SGL_Hair", new[] { "HairShort", "HairLong" }),
        ("SGL_Tops", new[] { "Jersey" }),
        ("SGL_Pants", new[] { "Shorts" }),
        ("SGL_Shoes", new[] { "Shoes" }),
        ("OPT_Accessories", new[] { "Headband", "Wristband" }),
        ("ALL_Gloves", new[] { "GloveL", "GloveR" }),
    };

    [AssetRegistration]
    static void Register()
    {
        AssetRegistry.Resource("3d/player/SoccerPlayer3D", Build);
        // ElementData's player auras: graphs exposing "PlayerSkinnedMesh" (BindPlayerVFXSkinnedMesh).
        foreach (string element in new[] { "Neutral", "Bolt", "Evil", "Ice", "Fire" })
        {
            // Each element's resource key and asset name come from this one string, so
            // "fx/auraFire" yields an asset named "auraFire".
            string name = "aura" + element;
            AssetRegistry.Resource("fx/" + name, () => new VisualEffectAsset { name = name });
        }
    }

    static GameObject Build()
    {
        GameObject go = new GameObject("SoccerPlayer3D");

        // bones lets each new bone find its parent transform, and positions keeps every bone's
        // model-space rest position for converting the next child.
        var bones = new Dictionary<string, Transform>();
        bones["Bip001"] = new GameObject("Bip001").transform;
        bones["Bip001"].SetParent(go.transform, false);
        var human = new List<HumanBone>();
        // The root is seeded at the origin so the pelvis, whose parent is Bip001, keeps its
        // model-space position as its local one.
        var positions = new Dictionary<string, Vector3> { ["Bip001"] = Vector3.zero };
        foreach (var b in BONES)
        {
            Transform t = new GameObject(b.name).transform;
            // A parent must appear earlier in BONES than its child, or this lookup throws
            // KeyNotFoundException.
            t.SetParent(bones[b.parent], false);
            // Spine at (0, 1.05, 0) under Pelvis at (0, 0.95, 0) gets the local position (0, 0.1,
            // 0).
            t.localPosition = b.pos - positions[b.parent];
            bones[b.name] = t;
            positions[b.name] = b.pos;
            human.Add(new HumanBone { humanName = b.human, boneName = b.name });
        }

        Animator animator = go.AddComponent<Animator>();
        // The description carries only the humanoid name mapping and no skeleton pose array.
        animator.avatar = AvatarBuilder.BuildHumanAvatar(go, new HumanDescription { human = human.ToArray() });
        go.AddComponent<AnimPlayer>();

        Transform skinning = new GameObject("Skinning").transform;
        skinning.SetParent(go.transform, false);
        foreach (var g in SKINNING)
        {
            Transform group = new GameObject(g.group).transform;
            group.SetParent(skinning, false);
            foreach (string item in g.items)
            {
                GameObject part = new GameObject(item);
                part.transform.SetParent(group, false);
                SkinnedMeshRenderer smr = part.AddComponent<SkinnedMeshRenderer>();
                // Materials are looked up by group and item, for example
                // "Materials/Skinning/SGL_Tops/Jersey/DefaultMaterial".
                smr.sharedMaterial = Resources.Load<Material>("Materials/Skinning/" + g.group + "/" + item + "/DefaultMaterial");
                smr.sharedMesh = new Mesh { name = item };
                // Only the jersey and shorts get the number and flag reset.
                if (g.group == "SGL_Tops" || g.group == "SGL_Pants")
                {
                    // The jersey shader's number and flag properties (PlayerUniform).
                    foreach (string property in new[] { "_LeftNumber", "_RightNumber", "_SingleNumber", "_ShowFlag" })
                        smr.sharedMaterial.SetFloat(property, 0f);
                    smr.sharedMaterial.SetTexture("_FlagImage", null);
                }
            }
        }

        GameObject aura = new GameObject("Aura");
        aura.transform.SetParent(go.transform, false);
        VisualEffect auraVfx = aura.AddComponent<VisualEffect>();
        // The aura starts on the neutral graph registered in Register.
        auraVfx.visualEffectAsset = Resources.Load<VisualEffectAsset>("fx/auraNeutral");
        GameObject footsteps = new GameObject("FootstepFX");
        footsteps.transform.SetParent(go.transform, false);

        SoccerPlayer player = go.AddComponent<SoccerPlayer>();
        go.AddComponent<PlayerUniform>().player = player;
        BindPlayerVFXSkinnedMesh bind = go.AddComponent<BindPlayerVFXSkinnedMesh>();
        // The binding is pointed at the aura effect created just above.
        Inspector.Set(bind, "vfx", auraVfx);
        // SkinningConfig switches skins by showing and hiding the items, so the hidden ones stay.
        Inspector.Set(bind, "destroyInactiveSkinningObjects", false);
        FootBoneStepFX steps = go.AddComponent<FootBoneStepFX>();
        // The feet are taken from the skeleton dictionary, so the footstep component follows the
        // same bones the avatar maps.
        steps.leftFoot = bones["Bip001 L Foot"];
        steps.rightFoot = bones["Bip001 R Foot"];
        steps.vfx = footsteps.AddComponent<VisualEffect>();
        // The foot bones are the ankles, 0.08 above the sole at rest.
        steps.touchThreshold = 0.1f;

        GameObject debugCanvas = new GameObject("DebugCanvas", typeof(RectTransform));
        debugCanvas.transform.SetParent(go.transform, false);
        // At 2.2 units up the debug canvas floats above the head bone, which rests at 1.62.
        debugCanvas.transform.localPosition = new Vector3(0f, 2.2f, 0f);
        player.debugCanvas = debugCanvas.AddComponent<Canvas>();
        player.debugCanvas.renderMode = RenderMode.WorldSpace;
        GameObject debugText = new GameObject("DebugText", typeof(RectTransform));
        debugText.transform.SetParent(debugCanvas.transform, false);
        player.debugText = debugText.AddComponent<TextMeshProUGUI>();
        // The debug canvas starts hidden.
        debugCanvas.SetActive(false);
        return go;
    }
}
