/*
 * Holds per-clip animation metadata read from the binary file anim_meta.bin in StreamingAssets and
 * answers lookups by clip name. Load opens the file once, and LoadBinary fills a static
 * case-insensitive dictionary. TryGetClip triggers that load lazily on first use, and every query
 * goes through it, so no explicit initialisation order is needed. Queries cover frame ranges,
 * tagged frames, class flags, playback speed, and per-frame root motion and ball-bone samples. A
 * missing or rejected file leaves the dictionary null, so every query then returns its neutral
 * default.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class AnimMeta
{
    /// <summary>
    /// A clip can carry several classes at once; the queries treat a match as any shared bit, and
    /// the value comes straight from an int in the file.
    /// </summary>
    [Flags]
    public enum AnimClass
    {
        None       = 0,
        Idle       = 1 << 0,
        Run        = 1 << 1,
        Kick       = 1 << 2,
        Pass       = 1 << 3,
        Cross      = 1 << 4,
        Header     = 1 << 5,
        Tackle     = 1 << 6,
        Dive       = 1 << 7,
        Control    = 1 << 8,
        Fall       = 1 << 9,
        StandUp    = 1 << 10,
        Wobble     = 1 << 11,
        Activation = 1 << 12,
        GK         = 1 << 13,
        BoneBall   = 1 << 14,
        GkDefense  = 1 << 15,
        GkCatch    = 1 << 16,
        GkStatic   = 1 << 17,
    }

    /// <summary>
    /// Range names are matched via ToString, case-insensitively, so each member name must equal a
    /// range name stored in the file.
    /// </summary>
    public enum RangeType
    {
        Foot,
        Hand,
        Glide,
    }

    /// <summary>
    /// Matched against stored tag strings via ToString and a case-insensitive comparison, like
    /// RangeType.
    /// </summary>
    public enum FrameTagType
    {
        BestStrike,
        OptimalControl,
    }

    /// <summary>
    /// IsRangeActive treats startFrame as inclusive and endFrame as exclusive, and any negative end
    /// as open-ended.
    /// </summary>
    public struct Range
    {
        public string name;
        public int startFrame;
        public int endFrame; // -1 = to end
    }

    public struct FrameTag
    {
        public string tag;
        public int frame;
        public HumanBodyBones bone; // bone to key off; only valid when hasBone is true
        public bool hasBone;
    }

    public struct ClipMeta
    {
        public string name;
        public float speed;
        public bool loop;
        public int frameCount;
        public Range[] ranges;
        public FrameTag[] tags;
        public AnimClass animClass;
        public RootMotionData rootMotion;
        public BallBoneData ballBone;
    }

    /// <summary>
    /// xz holds two floats per frame (x then z) and yRot one per frame; frameCount, not the array
    /// lengths, bounds the lookups.
    /// </summary>
    public struct RootMotionData
    {
        public float[] xz;
        public float[] yRot;
        public int frameCount;
        public float sampleFps;
    }

    /// <summary>
    /// pos holds three floats per frame and rot four (x, y, z, w); rot stays null for files older
    /// than version 3.
    /// </summary>
    public struct BallBoneData
    {
        public float[] pos;
        public float[] rot;
        public int frameCount;
    }

    /// <summary>
    /// Stays null until a file has been parsed; TryGetClip uses that null to decide whether to try
    /// loading.
    /// </summary>
    private static Dictionary<string, ClipMeta> s_clips;
    private static bool s_loaded;
    /// <summary>
    /// Runs before the first scene loads and clears the static cache, so a new play session cannot
    /// reuse metadata left over from the previous one when statics survive between sessions.
    /// </summary>
    [UnityEngine.RuntimeInitializeOnLoadMethod(UnityEngine.RuntimeInitializeLoadType.SubsystemRegistration)]
    static void Reset()
    {
        s_clips = null;
        s_loaded = false;
    }

    public static bool IsLoaded => s_loaded;

    public static void Load()
    {
        // s_loaded becomes true only after a full parse, so after a failed load each call opens
        // and checks the file again.
        if (s_loaded) return;

        string path = Path.Combine(Application.streamingAssetsPath, "anim_meta.bin");

        if (File.Exists(path))
        {
            LoadBinary(path);
            return;
        }

        // With no file, s_clips stays null and every lookup falls through to its default result.
        UnityEngine.Debug.LogWarning("[AnimMeta] No anim_meta.bin found. Save from AMD Editor.");
    }

    private static void LoadBinary(string path)
    {
        using var br = new BinaryReader(File.OpenRead(path));

        // Returns before s_clips is created, so a file with the wrong header behaves like a
        // missing one.
        if (new string(br.ReadChars(4)) != "AMDA") { UnityEngine.Debug.LogError("[AnimMeta] Invalid file format"); return; }
        int version = br.ReadInt32();
        // Versions below 2 are rejected outright, and ball rotation is read only from version 3 on
        // (see below).
        if (version < 2) { UnityEngine.Debug.LogWarning($"[AnimMeta] Stale binary (v{version}), falling back to JSON. Re-save from AMD Editor."); return; }
        int clipCount = br.ReadInt32();

        // OrdinalIgnoreCase means "Kick_A" and "kick_a" address the same entry.
        s_clips = new Dictionary<string, ClipMeta>(clipCount, StringComparer.OrdinalIgnoreCase);

        for (int c = 0; c < clipCount; c++)
        {
            var clip = new ClipMeta();

            // Strings are stored as an Int32 byte count followed by UTF-8 bytes, not in
            // BinaryReader.ReadString's 7-bit length format.
            int nameLen = br.ReadInt32();
            clip.name = System.Text.Encoding.UTF8.GetString(br.ReadBytes(nameLen));
            clip.speed = br.ReadSingle();
            clip.loop = br.ReadBoolean();
            clip.frameCount = br.ReadInt32();
            // Cast without validation, so bits outside the declared flags are kept as is.
            clip.animClass = (AnimClass)br.ReadInt32();

            int rangeCount = br.ReadInt32();
            clip.ranges = new Range[rangeCount];
            for (int r = 0; r < rangeCount; r++)
            {
                int rnLen = br.ReadInt32();
                clip.ranges[r].name = System.Text.Encoding.UTF8.GetString(br.ReadBytes(rnLen));
                clip.ranges[r].startFrame = br.ReadInt32();
                clip.ranges[r].endFrame = br.ReadInt32();
            }

            int tagCount = br.ReadInt32();
            clip.tags = new FrameTag[tagCount];
            for (int t = 0; t < tagCount; t++)
            {
                int tgLen = br.ReadInt32();
                clip.tags[t].tag = System.Text.Encoding.UTF8.GetString(br.ReadBytes(tgLen));
                clip.tags[t].frame = br.ReadInt32();
                clip.tags[t].hasBone = br.ReadBoolean();
                // The bone value exists in the stream only when hasBone is set; otherwise nothing
                // is read and bone stays at its default.
                if (clip.tags[t].hasBone) clip.tags[t].bone = (HumanBodyBones)br.ReadInt32();
            }

            // Without root motion the struct keeps its defaults (null arrays, frameCount 0), which
            // the root-motion getters check.
            bool hasRm = br.ReadBoolean();
            if (hasRm)
            {
                // The read order here defines the file layout; reading any field out of order
                // misaligns everything after it.
                clip.rootMotion.sampleFps = br.ReadSingle();
                clip.rootMotion.frameCount = br.ReadInt32();

                int xzLen = br.ReadInt32();
                clip.rootMotion.xz = new float[xzLen];
                for (int i = 0; i < xzLen; i++)
                    clip.rootMotion.xz[i] = br.ReadSingle();

                int yRotLen = br.ReadInt32();
                clip.rootMotion.yRot = new float[yRotLen];
                for (int i = 0; i < yRotLen; i++)
                    clip.rootMotion.yRot[i] = br.ReadSingle();
            }

            bool hasBall = br.ReadBoolean();
            if (hasBall)
            {
                clip.ballBone.frameCount = br.ReadInt32();

                int posLen = br.ReadInt32();
                clip.ballBone.pos = new float[posLen];
                for (int i = 0; i < posLen; i++)
                    clip.ballBone.pos[i] = br.ReadSingle();

                // Version 2 files end the ball block after pos, so reading rot for them would
                // consume the next clip's bytes.
                if (version >= 3)
                {
                    int rotLen = br.ReadInt32();
                    clip.ballBone.rot = new float[rotLen];
                    for (int i = 0; i < rotLen; i++)
                        clip.ballBone.rot[i] = br.ReadSingle();
                }
            }

            // The indexer is used, so a repeated clip name replaces the earlier entry instead of
            // throwing.
            s_clips[clip.name] = clip;
        }

        // A truncated file makes a read throw before this point, so s_loaded stays false.
        s_loaded = true;
        UnityEngine.Debug.Log($"[AnimMeta] Loaded {s_clips.Count} clips from anim_meta.bin");
    }
    public static bool TryGetClip(string clipName, out ClipMeta clip)
    {
        // Loading is lazy on the first lookup, and Load does nothing once a parse has succeeded.
        if (s_clips == null) Load();
        // A null name yields false here rather than reaching the dictionary, which would throw.
        if (s_clips != null && clipName != null) return s_clips.TryGetValue(clipName, out clip);
        clip = default(ClipMeta);
        return false;
    }

    public static bool IsRangeActive(string clipName, string rangeName, int frame)
    {
        if (!TryGetClip(clipName, out var clip))
            return false;

        // The first range with a matching name decides; with start 10 and end 20, frames 10 to 19
        // are active and 20 is not, and with end -1 every frame from 10 on is active.
        foreach (var r in clip.ranges)
        {
            if (string.Equals(r.name, rangeName, StringComparison.OrdinalIgnoreCase))
                return frame >= r.startFrame && (r.endFrame < 0 || frame < r.endFrame);
        }
        return false;
    }
    /// <summary>
    /// Both an unknown range and an open-ended range give an end of -1, so only start tells the two
    /// apart.
    /// </summary>
    public static (int start, int end) GetRange(string clipName, string rangeName)
    {
        if (!TryGetClip(clipName, out var clip))
            return (-1, -1);

        foreach (var r in clip.ranges)
        {
            if (string.Equals(r.name, rangeName, StringComparison.OrdinalIgnoreCase))
                return (r.startFrame, r.endFrame);
        }
        return (-1, -1);
    }
    /// <summary>
    /// Returns the frame of the first matching tag, or -1 when the clip or tag is not found.
    /// </summary>
    public static int GetFrameForTag(string clipName, string tag)
    {
        if (!TryGetClip(clipName, out var clip))
            return -1;

        foreach (var t in clip.tags)
        {
            if (string.Equals(t.tag, tag, StringComparison.OrdinalIgnoreCase))
                return t.frame;
        }
        return -1;
    }
    public static HumanBodyBones? GetBoneForTag(string clipName, string tag)
    {
        if (!TryGetClip(clipName, out var clip))
            return null;

        foreach (var t in clip.tags)
        {
            // A tag with the right name but no bone is skipped, so a later tag with the same name
            // and a bone can still be returned.
            if (string.Equals(t.tag, tag, StringComparison.OrdinalIgnoreCase) && t.hasBone)
                return t.bone;
        }
        return null;
    }
    public static bool IsRangeActive(string clipName, RangeType range, int frame) => IsRangeActive(clipName, range.ToString(), frame);
    public static (int start, int end) GetRange(string clipName, RangeType range) => GetRange(clipName, range.ToString());
    public static int GetFrameForTag(string clipName, FrameTagType tag) => GetFrameForTag(clipName, tag.ToString());
    public static HumanBodyBones? GetBoneForTag(string clipName, FrameTagType tag) => GetBoneForTag(clipName, tag.ToString());

    public static List<string> GetClipsWithClass(AnimClass flag)
    {
        // Called directly rather than through TryGetClip, and costs nothing once loaded.
        Load();
        var result = new List<string>();
        if (s_clips == null) return result;
        foreach (var kv in s_clips)
        {
            // Any shared bit counts; asking for Kick|Pass returns a clip flagged only Pass.
            if ((kv.Value.animClass & flag) != 0)
                result.Add(kv.Key);
        }
        // Sorting gives a fixed order that does not depend on dictionary enumeration.
        result.Sort(StringComparer.Ordinal);
        return result;
    }

    public static AnimClass GetAnimClass(string clipName)
    {
        if (!TryGetClip(clipName, out var clip)) return AnimClass.None;
        return clip.animClass;
    }

    public static bool HasClass(string clipName, AnimClass flags)
    {
        if (!TryGetClip(clipName, out var clip)) return false;
        return (clip.animClass & flags) != 0;
    }

    /// <summary>Playback speed as authored in the editor. 1 if the clip isn't tuned or isn't found.</summary>
    public static float GetSpeed(string clipName)
    {
        // A stored speed of zero or below is also replaced by 1.
        return TryGetClip(clipName, out var clip) && clip.speed > 0f ? clip.speed : 1f;
    }

    public static Vector3 GetBallBonePos(string clipName, int frame)
    {
        if (!TryGetClip(clipName, out var clip))
            return Vector3.zero;

        var bb = clip.ballBone;
        if (bb.pos == null || bb.frameCount == 0)
            return Vector3.zero;

        // Clamps to the stored frame count; with frameCount 30, frame 45 reads frame 29
        // (pos[87..89]) and frame -5 reads frame 0.
        int f = Mathf.Clamp(frame, 0, bb.frameCount - 1);
        return new Vector3(bb.pos[f * 3], bb.pos[f * 3 + 1], bb.pos[f * 3 + 2]);
    }

    public static Quaternion GetBallBoneRot(string clipName, int frame)
    {
        if (!TryGetClip(clipName, out var clip))
            return Quaternion.identity;

        var bb = clip.ballBone;
        // Files older than version 3 carry no rotation, so their clips return identity here.
        if (bb.rot == null || bb.rot.Length == 0 || bb.frameCount == 0)
            return Quaternion.identity;

        int f = Mathf.Clamp(frame, 0, bb.frameCount - 1);
        return new Quaternion(bb.rot[f * 4], bb.rot[f * 4 + 1], bb.rot[f * 4 + 2], bb.rot[f * 4 + 3]);
    }

    /// <summary>True when this clip carries root motion. Looping clips never qualify.</summary>
    public static bool HasRootMotion(string clipName)
    {
        if (!TryGetClip(clipName, out var clip)) return false;
        // GetRootDisplacement and GetRootYRotation do not check loop, so they still return stored
        // samples for a looping clip.
        return !clip.loop && clip.rootMotion.frameCount > 0;
    }

    /// <summary>Planar root displacement at the given frame, clamped to the
    /// clip's frame range. Zero when the clip has no root motion.</summary>
    public static Vector2 GetRootDisplacement(string clipName, int frame)
    {
        if (!TryGetClip(clipName, out var clip))
            return Vector2.zero;

        var rm = clip.rootMotion;
        if (rm.xz == null || rm.frameCount == 0)
            return Vector2.zero;

        // With frameCount 40, frame 50 clamps to 39 and reads xz[78] and xz[79].
        int f = Mathf.Clamp(frame, 0, rm.frameCount - 1);
        return new Vector2(rm.xz[f * 2], rm.xz[f * 2 + 1]);
    }

    /// <summary>Root yaw at the given frame, clamped to the clip's frame range.
    /// Zero when the clip has no root motion.</summary>
    public static float GetRootYRotation(string clipName, int frame)
    {
        if (!TryGetClip(clipName, out var clip))
            return 0f;

        var rm = clip.rootMotion;
        if (rm.yRot == null || rm.frameCount == 0)
            return 0f;

        int f = Mathf.Clamp(frame, 0, rm.frameCount - 1);
        // yRot is indexed directly by frame, one value per frame.
        return rm.yRot[f];
    }
}
