// Stand-in for the Unity engine: legacy Animation (a clip plays for its length in simulated time) and the humanoid Animator's bone lookup.
using System;
namespace UnityEngine
{
    public enum HumanBodyBones
    {
        Hips, LeftUpperLeg, RightUpperLeg, LeftLowerLeg, RightLowerLeg, LeftFoot, RightFoot, Spine, Chest, Neck, Head,
        LeftShoulder, RightShoulder, LeftUpperArm, RightUpperArm, LeftLowerArm, RightLowerArm, LeftHand, RightHand,
        /// <summary>
        /// Unity's eye, jaw and finger bones, which fall between RightToes and UpperChest, are
        /// missing in this stub; UpperChest keeps Unity's value of 54.
        /// </summary>
        LeftToes, RightToes, UpperChest = 54, LastBone,
    }

    public sealed class Animation : Behaviour
    {
        public AnimationClip clip;
        [SerializeField] AnimationClip[] m_Clips = new AnimationClip[0];
        [SerializeField] string[] m_Names = new string[0];
        [NonSerialized] string m_Playing;
        [NonSerialized] float m_End;

        public void AddClip(AnimationClip clip, string newName)
        {
            int n = m_Clips.Length;
            Array.Resize(ref m_Clips, n + 1); m_Clips[n] = clip;
            Array.Resize(ref m_Names, n + 1); m_Names[n] = newName;
        }
        public AnimationClip GetClip(string name)
        {
            for (int i = m_Clips.Length - 1; i >= 0; i--) if (m_Names[i] == name) return m_Clips[i];
            return clip != null && clip.name == name ? clip : null;
        }
        public bool Play(string animation)
        {
            AnimationClip c = GetClip(animation);
            if (c == null) return false;
            m_Playing = animation;
            m_End = Time.time + c.length;
            return true;
        }
        public bool isPlaying => m_Playing != null && Time.time < m_End;
        public bool IsPlaying(string name) => isPlaying && m_Playing == name;
    }

    public struct HumanBone { public string humanName, boneName; }
    public struct HumanDescription { public HumanBone[] human; }

    public class Avatar : Object
    {
        public HumanDescription humanDescription { get; internal set; }
    }

    public static class AvatarBuilder
    {
        public static Avatar BuildHumanAvatar(GameObject go, HumanDescription humanDescription) => new Avatar { name = go.name, humanDescription = humanDescription };
    }

    public class Animator : Behaviour
    {
        public Avatar avatar;

        // The bone named for this humanoid bone in the avatar (or named as the bone itself), found under this object.
        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            // With no humanoid avatar, this stub searches for a child named after the enum, unlike
            // Unity, which returns null.
            string boneName = humanBoneId.ToString();
            if (avatar != null && avatar.humanDescription.human != null)
            {
                boneName = null;
                foreach (HumanBone b in avatar.humanDescription.human)
                    if (b.humanName != null && b.humanName.Replace(" ", "") == humanBoneId.ToString()) boneName = b.boneName;
                if (boneName == null) return null;
            }
            return FindDeep(transform, boneName);
        }

        static Transform FindDeep(Transform t, string name)
        {
            for (int i = 0; i < t.childCount; i++)
            {
                Transform c = t.GetChild(i);
                if (c.name == name) return c;
                Transform found = FindDeep(c, name);
                if (found != null) return found;
            }
            return null;
        }
    }
}
