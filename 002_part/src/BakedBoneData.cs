/*
 * Reads a baked pose stream from bones.bin in streaming assets into a static clip table keyed by
 * clip name, ignoring case, and answers pose queries against it. Every query goes through
 * TryGetClip, which loads the file on first use, so callers need not call Load before asking for a
 * clip. Frames are stored flat, one BoneFrame per bone per frame, so bone b of frame f lives at f
 * * bone count + b. Time-based evaluation turns seconds into a fractional frame, wraps it for
 * looping clips and blends the two neighbouring frames. Frame-based evaluation copies one stored
 * frame.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Runtime loader for bones.bin — per-bone pose stream for each baked clip.
///
/// Evaluation:
///   1. Map clip time to frame space using sample rate and speed.
///   2. Lerp/Slerp between the two nearest frames for each bone.
///   3. Return position + rotation per bone, relative to the model root.
/// </summary>
public static class BakedBoneData
{
    /// <summary>Bone names — index i in every frame is the same bone.</summary>
    public static readonly HumanBodyBones[] BONES =
    {
        HumanBodyBones.Hips,
        HumanBodyBones.Spine, HumanBodyBones.Chest, HumanBodyBones.UpperChest,
        HumanBodyBones.Neck, HumanBodyBones.Head,

        HumanBodyBones.LeftShoulder, HumanBodyBones.LeftUpperArm,
        HumanBodyBones.LeftLowerArm, HumanBodyBones.LeftHand,
        HumanBodyBones.RightShoulder, HumanBodyBones.RightUpperArm,
        HumanBodyBones.RightLowerArm, HumanBodyBones.RightHand,

        HumanBodyBones.LeftUpperLeg, HumanBodyBones.LeftLowerLeg,
        HumanBodyBones.LeftFoot, HumanBodyBones.LeftToes,
        HumanBodyBones.RightUpperLeg, HumanBodyBones.RightLowerLeg,
        HumanBodyBones.RightFoot, HumanBodyBones.RightToes,
    };

    public struct BoneFrame
    {
        public Vector3    localPosition;
        public Quaternion localRotation;
    }

    /// <summary>
    /// Per-clip header values plus the flattened frame array; a clip with N frames and B bones
    /// holds N * B entries.
    /// </summary>
    public struct ClipData
    {
        public string    name;
        public float     sampleFps;
        public int       frameCount;
        public float     speed;
        public bool      isLooping;
        public BoneFrame[] frames;  // [frame * boneCount + bone]
    }

    /// <summary>
    /// Null until a load succeeds; keys compare ordinal ignoring case, so "Run" and "run" name the
    /// same clip.
    /// </summary>
    static Dictionary<string, ClipData> s_clips;
    /// <summary>
    /// Bones per frame as read from the file; every flat-array offset multiplies by it, and
    /// TryGetBoneLocalPosition indexes with a BONES position, so the file's bone order must match
    /// BONES.
    /// </summary>
    static int  s_boneCount;
    static bool s_loaded;

    /// <summary>
    /// Resets the static state so the baked data reloads on every Play,
    /// also when domain reload is disabled.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void Reset()
    {
        s_clips = null;
        s_loaded = false;
    }

    public static bool IsLoaded => s_loaded;
    public static int BoneCount => s_boneCount;

    public static void Load()
    {
        // A failed load (missing file or wrong tag) leaves this false and s_clips null, so the
        // next TryGetClip calls Load again and logs the same message again.
        if (s_loaded) return;

        var path = Path.Combine(Application.streamingAssetsPath, "bones.bin");
        if (!File.Exists(path))
        {
            Debug.LogWarning($"[BakedBoneData] bones.bin not found at {path}. Run DradaVex > Bake > All Bones.");
            return;
        }

        using (var br = new BinaryReader(File.OpenRead(path)))
        {
            // The first four characters must spell BONE; otherwise the method returns with nothing
            // loaded.
            var magic = new string(br.ReadChars(4));
            if (magic != "BONE") { Debug.LogError("[BakedBoneData] Invalid file format."); return; }

            var version  = br.ReadInt32();
            s_boneCount  = br.ReadInt32();
            var clipCount = br.ReadInt32();

            var boneNames = new int[s_boneCount];
            for (int i = 0; i < s_boneCount; i++)
                boneNames[i] = br.ReadInt32(); // Unity HumanBodyBones enum int

            s_clips = new Dictionary<string, ClipData>(clipCount, StringComparer.OrdinalIgnoreCase);

            for (int c = 0; c < clipCount; c++)
            {
                // Clip names are a 4-byte length followed by that many UTF-8 bytes, not
                // BinaryReader's own string format.
                var nameLen = br.ReadInt32();
                var name    = System.Text.Encoding.UTF8.GetString(br.ReadBytes(nameLen));
                var fps     = br.ReadSingle();
                var frames  = br.ReadInt32();
                var speed   = br.ReadSingle();
                var loop    = br.ReadByte() != 0;

                // Each bone record is seven floats, 28 bytes: position x, y, z then rotation x, y,
                // z, w.
                var data = new BoneFrame[frames * s_boneCount];
                for (int f = 0; f < frames; f++)
                    for (int b = 0; b < s_boneCount; b++)
                    {
                        int idx = f * s_boneCount + b;
                        data[idx].localPosition = new Vector3(br.ReadSingle(), br.ReadSingle(), br.ReadSingle());
                        data[idx].localRotation = new Quaternion(br.ReadSingle(), br.ReadSingle(), br.ReadSingle(), br.ReadSingle());
                    }

                // A repeated name, including one that differs only in case, replaces the earlier
                // clip.
                s_clips[name] = new ClipData
                {
                    name = name, sampleFps = fps, frameCount = frames,
                    speed = speed, isLooping = loop, frames = data,
                };
            }
        }

        s_loaded = true;
        Debug.Log($"[BakedBoneData] Loaded {s_clips.Count} clips, {s_boneCount} bones from bones.bin");
    }

    public static bool TryGetClip(string clipName, out ClipData data)
    {
        // Lazy load: the first lookup reads the file, and later lookups reuse the table.
        if (s_clips == null) Load();
        if (s_clips != null) return s_clips.TryGetValue(clipName, out data);
        data = default;
        return false;
    }

    /// <summary>Bone pose at clipTime for one bone.</summary>
    public static BoneFrame Evaluate(string clipName, float clipTime, int boneIndex)
    {
        if (!TryGetClip(clipName, out var clip))
            return new BoneFrame { localPosition = Vector3.zero, localRotation = Quaternion.identity };

        // Positive speed stretches playback: with speed 2, a clipTime of 1 s becomes 0.5 s of
        // recording, which is frame 15 at 30 fps. Zero or negative speed uses clipTime unchanged.
        float timeSec = clip.speed > 0 ? clipTime / clip.speed : clipTime;
        float frame = timeSec * clip.sampleFps;

        if (clip.isLooping && clip.frameCount > 1)
        {
            // The loop period is frameCount - 1 frames: with 31 frames, frame 45 wraps to 15, and
            // frame -5 gives -5 from % and then 25.
            float loopFrames = clip.frameCount - 1;
            frame %= loopFrames;
            if (frame < 0) frame += loopFrames;
        }

        // Frame 15.4 gives f0 15, f1 16 and frac 0.4. A non-looping clip read past its end clamps
        // both indices to the last frame, so frac then has no effect.
        int f0 = Mathf.Clamp((int)frame, 0, clip.frameCount - 1);
        int f1 = Mathf.Min(f0 + 1, clip.frameCount - 1);
        float frac = frame - (int)frame;

        var a = clip.frames[f0 * s_boneCount + boneIndex];
        var b = clip.frames[f1 * s_boneCount + boneIndex];

        return new BoneFrame
        {
            localPosition = Vector3.Lerp(a.localPosition, b.localPosition, frac),
            localRotation = Quaternion.Slerp(a.localRotation, b.localRotation, frac),
        };
    }

    /// <summary>Evaluate all bones at once for a given clip time.</summary>
    public static void EvaluateAll(string clipName, float clipTime, BoneFrame[] output)
    {
        if (!TryGetClip(clipName, out var clip)) return;

        // Same time-to-frame mapping as Evaluate, done once for all bones instead of once per
        // bone.
        float timeSec = clip.speed > 0 ? clipTime / clip.speed : clipTime;
        float frame = timeSec * clip.sampleFps;

        if (clip.isLooping && clip.frameCount > 1)
        {
            float loopFrames = clip.frameCount - 1;
            frame %= loopFrames;
            if (frame < 0) frame += loopFrames;
        }

        int f0 = Mathf.Clamp((int)frame, 0, clip.frameCount - 1);
        int f1 = Mathf.Min(f0 + 1, clip.frameCount - 1);
        float frac = frame - (int)frame;

        // Offset into the flat array
        int off0 = f0 * s_boneCount;
        int off1 = f1 * s_boneCount;

        // output must hold at least BoneCount entries; entry b receives the file's bone b.
        for (int b = 0; b < s_boneCount; b++)
        {
            var a = clip.frames[off0 + b];
            var c = clip.frames[off1 + b];
            output[b] = new BoneFrame
            {
                localPosition = Vector3.Lerp(a.localPosition, c.localPosition, frac),
                localRotation = Quaternion.Slerp(a.localRotation, c.localRotation, frac),
            };
        }
    }

    /// <summary>
    /// Exact stored position of one bone at one stored frame
    /// (frame is clamped to the clip's range).
    /// </summary>
    public static bool TryGetBoneLocalPosition(
        string clipName, int frame, HumanBodyBones bone, out Vector3 pos)
    {
        pos = default;
        if (!TryGetClip(clipName, out var clip)) return false;
        // The bone's position in BONES is used as its offset within a frame. A bone absent from
        // BONES returns false with pos left at default.
        int boneIndex = Array.IndexOf(BONES, bone);
        if (boneIndex < 0) return false;
        // Clamped, not wrapped, even for looping clips: frame 50 of a 31-frame clip reads frame
        // 30.
        int clampedFrame = Mathf.Clamp(frame, 0, clip.frameCount - 1);
        pos = clip.frames[clampedFrame * s_boneCount + boneIndex].localPosition;
        return true;
    }

    /// <summary>
    /// Evaluate all bones at an integer baked frame (wrapped for looping
    /// clips, otherwise clamped).
    /// </summary>
    public static void EvaluateAllAtFrame(string clipName, int frame, BoneFrame[] output)
    {
        if (!TryGetClip(clipName, out var clip)) return;
        if (clip.isLooping && clip.frameCount > 1)
        {
            // Integer wrap with period frameCount - 1: for 31 frames, 35 gives 5 and -1 gives 29.
            // Non-looping clips fall through to the clamp below.
            frame %= (clip.frameCount - 1);
            if (frame < 0) frame += (clip.frameCount - 1);
        }

        int target0 = Mathf.Clamp(frame, 0, clip.frameCount - 1) * s_boneCount;

        for (int b = 0; b < s_boneCount; b++)
        {
            // Stored values are copied as they are, with no blending.
            output[b] = clip.frames[target0 + b];
        }
    }

    /// <summary>Clip duration from baked data (recording duration in seconds).</summary>
    public static float GetClipDuration(string clipName)
    {
        if (!TryGetClip(clipName, out var clip)) return 0f;
        // For example, 60 frames at 30 fps gives 2 s; this counts frames, not the intervals
        // between them.
        return clip.frameCount / clip.sampleFps;
    }

    /// <summary>
    /// Clip playback length: recording duration multiplied by the clip speed.
    /// </summary>
    public static float GetClipLength(string clipName)
    {
        if (!TryGetClip(clipName, out var clip)) return 0f;
        // Scaled by speed to match Evaluate, which divides time by speed: 2 s recorded at speed 2
        // plays over 4 s.
        return (clip.frameCount / clip.sampleFps) * clip.speed;
    }

    /// <summary>Whether a clip loops.</summary>
    public static bool IsLooping(string clipName)
    {
        if (!TryGetClip(clipName, out var clip)) return false;
        return clip.isLooping;
    }
}
