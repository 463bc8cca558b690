using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Drives a humanoid's bones directly from baked pose data (bones.bin),
/// with the Animator disabled.
///
/// Usage:
///   m_animPlayer = GetComponent&lt;AnimPlayer&gt;();
///   m_animPlayer.Init();
///   m_animPlayer.playAnim(clipName, clipTime);
/// </summary>
public class AnimPlayer : MonoBehaviour
{

    // ── instance fields ─────────────────────────────────────────────────

    Dictionary<HumanBodyBones, Transform> m_boneMap;
    /// <summary>
    /// Empty means no clip has been played yet or the state was reset.
    /// </summary>
    string m_currentClipName = "";

    /// <summary>The clip name most recently passed to playAnim/setAnimFrame.</summary>
    public string CurrentClipName => m_currentClipName;

    // ── Init ────────────────────────────────────────────────────────────

    public void Init()
    {
        var animator = GetComponent<Animator>();
        // Without an Animator nothing is set up, and playAnim would then fail on the null buffers.
        if (animator == null) return;

        // Build bone-transform lookup
        m_boneMap = new Dictionary<HumanBodyBones, Transform>();
        // LastBone is the enum's count marker, not a bone, so the loop stops before it.
        for (int i = 0; i < (int)HumanBodyBones.LastBone; i++)
        {
            var humanBone = (HumanBodyBones)i;
            var t = animator.GetBoneTransform(humanBone);
            if (t != null) m_boneMap[humanBone] = t;
        }

        BakedBoneData.Load();
        // Index i here lines up with BONES[i] and with bone i in each baked frame.
        m_bakedBoneTransforms = new Transform[BakedBoneData.BONES.Length];
        for (int i = 0; i < BakedBoneData.BONES.Length; i++)
            m_bakedBoneTransforms[i] = animator.GetBoneTransform(BakedBoneData.BONES[i]);
        // Reused every sample to avoid a new array per frame.
        m_evalBuffer = new BakedBoneData.BoneFrame[BakedBoneData.BONES.Length];

        // Disable Animator graph — we drive bones directly from the baked data.
        animator.enabled = false;
    }

    Transform[] m_bakedBoneTransforms;
    BakedBoneData.BoneFrame[] m_evalBuffer;

    // ── playAnim ────────────────────────────────────────────────────────

    /// <summary>
    /// Sample the baked pose at clipTime (seconds) and write each bone
    /// transform directly — no Animator graph.
    /// </summary>
    public void playAnim(string clipName, float time)
    {
        m_currentClipName = clipName;
        // An unknown clip leaves the buffer untouched, so the previous pose is written again.
        BakedBoneData.EvaluateAll(clipName, time, m_evalBuffer);

        // Baked positions and rotations are relative to the model root.
        var root = transform;
        var rootPos = root.position;
        var rootRot = root.rotation;

        for (int i = 0; i < m_bakedBoneTransforms.Length; i++)
        {
            var t = m_bakedBoneTransforms[i];
            if (t == null) continue;
            // World-space writes override the hierarchy, so each bone is placed independently of
            // its parent's pose.
            t.position = rootPos + rootRot * m_evalBuffer[i].localPosition;
            t.rotation = rootRot * m_evalBuffer[i].localRotation;
        }
    }

    /// <summary>
    /// Sample the baked pose at an integer frame.
    /// </summary>
    public void setAnimFrame(string clipName, int frame)
    {
        m_currentClipName = clipName;

        // If the bone bake and the clip meta disagree on frame count,
        // remap the frame proportionally and warn once per clip.
        int bakedFrame = frame;
        AnimMeta.ClipMeta clipMeta;
        BakedBoneData.ClipData boneClip;
        if (AnimMeta.TryGetClip(clipName, out clipMeta)
            && BakedBoneData.TryGetClip(clipName, out boneClip)
            && clipMeta.frameCount > 1
            && boneClip.frameCount > 1
            && clipMeta.frameCount != boneClip.frameCount)
        {
            // Maps end to end: frame 30 of 31 meta frames onto a 61-frame bake gives 30 * 60 / 30
            // = 60.
            bakedFrame = Mathf.RoundToInt(frame * (float)(boneClip.frameCount - 1) / (clipMeta.frameCount - 1));
            // HashSet.Add returns false for a repeat, so the warning prints once per clip.
            if (s_staleWarned.Add(clipName))
                Debug.LogWarning($"[AnimPlayer] '{clipName}': bone bake ({boneClip.frameCount}f) does not match AMD ({clipMeta.frameCount}f) — " +
                             "re-run DradaVex > Bake > All Bones (Binary) (AMD Save does this automatically).");
        }

        BakedBoneData.EvaluateAllAtFrame(clipName, bakedFrame, m_evalBuffer);

        // Baked positions and rotations are relative to the model root.
        var root = transform;
        var rootPos = root.position;
        var rootRot = root.rotation;

        for (int i = 0; i < m_bakedBoneTransforms.Length; i++)
        {
            var t = m_bakedBoneTransforms[i];
            if (t == null) continue;
            t.position = rootPos + rootRot * m_evalBuffer[i].localPosition;
            t.rotation = rootRot * m_evalBuffer[i].localRotation;
        }
    }

    // ── Bone accessors ──────────────────────────────────────────────────

    public Transform GetBone(HumanBodyBones bone)
        => m_boneMap != null && m_boneMap.TryGetValue(bone, out var t) ? t : null;

    /// <summary>
    /// Uses the last evaluated pose with a caller-given root, so it can predict positions for
    /// another root placement.
    /// </summary>
    public Vector3 GetBakedBoneWorldPos(int boneIndex, Vector3 rootPos, Quaternion rootRot)
    {
        if (m_evalBuffer == null || boneIndex < 0 || boneIndex >= m_evalBuffer.Length)
            return rootPos;
        return rootPos + rootRot * m_evalBuffer[boneIndex].localPosition;
    }

    public Vector3 GetBakedBoneWorldPos(HumanBodyBones bone, Vector3 rootPos, Quaternion rootRot)
    {
        int idx = System.Array.IndexOf(BakedBoneData.BONES, bone);
        return GetBakedBoneWorldPos(idx, rootPos, rootRot);
    }

    // ── Clip queries ────────────────────────────────────────────────────

    public bool HasClip(string clipName) => BakedBoneData.TryGetClip(clipName, out _);

    /// <summary>Clears the current clip name.</summary>
    public void ResetGraphState() => m_currentClipName = "";

    /// <summary>
    /// One "bake does not match" warning per clip — setAnimFrame may be
    /// called every frame, so an unguarded warning would flood the console.
    /// </summary>
    static readonly HashSet<string> s_staleWarned = new HashSet<string>();
}
