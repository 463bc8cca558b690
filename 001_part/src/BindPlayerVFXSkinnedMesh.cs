/*
 * Finds the first live skinned mesh under the body path and gives it to a Visual Effect Graph
 * property, so the effect can sample the player's mesh. Start can first prune inactive objects
 * under the skinning root, then it binds. Bind is public and can be called again later, for
 * example after the visible mesh changes. Each failure logs and returns without changing the VFX.
 */
using UnityEngine;
using UnityEngine.VFX;

public class BindPlayerVFXSkinnedMesh : MonoBehaviour
{
    [Header("VFX")]
    [SerializeField] private VisualEffect vfx;
    [SerializeField] private string vfxSkinnedMeshProperty = "PlayerSkinnedMesh";

    [Header("Paths")]
    [SerializeField] private string bodyRootPath = "Skinning/SGL_Body";
    [SerializeField] private string skinningRootPath = "Skinning";

    [Header("Optimization")]
    [SerializeField] private bool destroyInactiveSkinningObjects = true;

    private void Start()
    {
        if (destroyInactiveSkinningObjects)
        {
            DestroyInactiveObjectsUnderSkinning();
        }

        Bind();
    }

    public void Bind()
    {
        // With no VisualEffect assigned, the first one among the children, inactive ones included,
        // is taken and kept in the field. If there is none, binding is skipped silently.
        if (!vfx)
        {
            vfx = GetComponentInChildren<VisualEffect>(true);
        }

        if (!vfx)
        {
            return;
        }

        Transform bodyRoot = transform.Find(bodyRootPath);
        if (!bodyRoot)
        {
            Debug.LogError("Body root not found: " + bodyRootPath, this);
            return;
        }

        SkinnedMeshRenderer activeSkinnedMesh = FindActiveSkinnedMesh(bodyRoot);

        if (!activeSkinnedMesh)
        {
            Debug.LogError("No active SkinnedMeshRenderer found under SGL_Body", this);
            return;
        }

        // The check comes first so that SetSkinnedMeshRenderer is never called on a graph that
        // lacks this exposed property.
        if (!vfx.HasSkinnedMeshRenderer(vfxSkinnedMeshProperty))
        {
            Debug.LogWarning(
                "VFX graph has no '" + vfxSkinnedMeshProperty + "' property - bind skipped",
                this
            );
            return;
        }

        vfx.SetSkinnedMeshRenderer(vfxSkinnedMeshProperty, activeSkinnedMesh);

        Debug.Log("VFX SkinnedMesh bound to: " + activeSkinnedMesh.name, this);
    }

    public void DestroyInactiveObjectsUnderSkinning()
    {
        Transform skinningRoot = transform.Find(skinningRootPath);
        if (!skinningRoot)
        {
            Debug.LogError("Skinning root not found: " + skinningRootPath, this);
            return;
        }

        Transform[] all = skinningRoot.GetComponentsInChildren<Transform>(true);

        // GetComponentsInChildren lists objects depth-first, so walking the array backwards
        // reaches descendants before their ancestors. activeSelf reads each object's own flag, so
        // an active child under an inactive parent is destroyed along with that parent.
        for (int i = all.Length - 1; i >= 0; i--)
        {
            Transform child = all[i];

            if (child == skinningRoot)
            {
                continue;
            }

            if (!child.gameObject.activeSelf)
            {
                Destroy(child.gameObject);
            }
        }
    }

    private SkinnedMeshRenderer FindActiveSkinnedMesh(Transform root)
    {
        SkinnedMeshRenderer[] renderers = root.GetComponentsInChildren<SkinnedMeshRenderer>(true);

        foreach (SkinnedMeshRenderer smr in renderers)
        {
            // Returns the first renderer in hierarchy order that is active in the hierarchy and
            // has a mesh. Renderers under hidden parents are passed over.
            if (smr.gameObject.activeInHierarchy && smr.sharedMesh != null)
            {
                return smr;
            }
        }

        return null;
    }
}
