// Stand-in for the Unity engine: Transform and RectTransform (hierarchy, local and world space).
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;
namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        Vector3 m_pos, m_scale = Vector3.one;
        Quaternion m_rot = Quaternion.identity;

        public Vector3 localPosition { get => m_pos; set => m_pos = value; }
        public Quaternion localRotation { get => m_rot; set => m_rot = Norm(value); }
        public Vector3 localScale { get => m_scale; set => m_scale = value; }
        public Vector3 position { get => m_parent == null ? m_pos : m_parent.TransformPoint(m_pos); set => m_pos = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        public Quaternion rotation { get => m_parent == null ? m_rot : m_parent.rotation * m_rot; set => m_rot = m_parent == null ? Norm(value) : Norm(Quaternion.Inverse(m_parent.rotation) * value); }
        public Vector3 lossyScale => m_parent == null ? m_scale : Vector3.Scale(m_parent.lossyScale, m_scale);
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        static Quaternion Norm(Quaternion q)
        {
            float m = Mathf.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return m < 1e-6f ? Quaternion.identity : new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
        }

        public Vector3 TransformPoint(Vector3 p) { var v = m_rot * Vector3.Scale(m_scale, p) + m_pos; return m_parent == null ? v : m_parent.TransformPoint(v); }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (m_parent != null) p = m_parent.InverseTransformPoint(p);
            var v = Quaternion.Inverse(m_rot) * (p - m_pos);
            return new Vector3(Div(v.x, m_scale.x), Div(v.y, m_scale.y), Div(v.z, m_scale.z));
        }
        static float Div(float a, float b) => b == 0f ? 0f : a / b;
        public Vector3 TransformDirection(Vector3 d) => rotation * d;

        public void Translate(Vector3 translation, Space relativeTo = Space.Self) => position += relativeTo == Space.Self ? TransformDirection(translation) : translation;
        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z));
        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = m_rot * q; else rotation = q * rotation;
        }
        public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) => Rotate(new Vector3(x, y, z), relativeTo);
        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self) => Rotate(Quaternion.AngleAxis(angle, axis).eulerAngles, relativeTo);
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var d = worldPosition - position;
            if (d.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(d, worldUp);
        }

        public Transform parent { get => m_parent; set => SetParent(value, true); }
        public int childCount => m_children.Count;
        public Transform GetChild(int index) => m_children[index];
        public IEnumerator GetEnumerator() => m_children.ToArray().GetEnumerator();
        public void SetSiblingIndex(int index)
        {
            // A root transform keeps its place here. In Unity, SetSiblingIndex on a root object
            // reorders it among its scene's roots.
            if (m_parent == null) return;
            var l = m_parent.m_children; l.Remove(this); l.Insert(Mathf.Clamp(index, 0, l.Count), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public bool IsChildOf(Transform parent) { for (var t = this; t != null; t = t.m_parent) if (t == parent) return true; return false; }
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                t = t.m_children.Find(c => c.m_go.name == part && !c.m_dead);
                if (t == null) return null;
            }
            return t;
        }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == m_parent) return;
            if (p != null && p.IsChildOf(this)) { Debug.LogError("SetParent: the new parent is a child of this transform"); return; }
            var go = m_go;
            bool was = go.activeInHierarchy;
            Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
            m_parent?.m_children.Remove(this);
            m_parent = p;
            p?.m_children.Add(this);
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                var ps = p != null ? p.lossyScale : Vector3.one;
                m_scale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            if (p != null && go.m_kind == p.m_go.m_kind) Engine.SetScene(go, p.m_go.m_scene);
            if (go.m_kind != 0 || was == go.activeInHierarchy) return;
            if (was) Engine.DeactivateTree(go); else Engine.ActivateTree(go);
        }

        // Copies the local placement (and rect) of a source transform, for Instantiate.
        internal virtual void CopyFrom(Transform s) { m_pos = s.m_pos; m_rot = s.m_rot; m_scale = s.m_scale; }
        // AddComponent<RectTransform>: the GameObject's Transform becomes a RectTransform in place.
        internal void ReplaceWith(Transform n)
        {
            n.CopyFrom(this);
            n.m_go = m_go; n.m_parent = m_parent;
            if (m_parent != null) m_parent.m_children[m_parent.m_children.IndexOf(this)] = n;
            foreach (var c in m_children) { c.m_parent = n; n.m_children.Add(c); }
            m_go.m_comps[0] = n; m_go.m_transform = n;
            m_dead = true;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        /// <summary>
        /// anchoredPosition is simply the local position here, whatever the anchors and the
        /// parent's rect are. In Unity it is measured from the anchors' reference point in the
        /// parent's rect, so the two differ once the anchors move away from the parent's pivot.
        /// </summary>
        public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
        public Vector2 offsetMin
        {
            get => anchoredPosition - (sizeDelta * (pivot));
            set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += (d * (Vector2.one - pivot)); }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + (sizeDelta * (Vector2.one - pivot));
            set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += (d * (pivot)); }
        }
        /// <summary>
        /// The rect's size is sizeDelta alone here, with stretched anchors and the parent's size
        /// ignored. In Unity it is sizeDelta plus the parent's rect size scaled by anchorMax minus
        /// anchorMin. For example, anchors (0,0)-(1,1) under a 200-wide parent with sizeDelta 0
        /// give width 0 here but 200 in Unity.
        /// </summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
        internal override void CopyFrom(Transform s)
        {
            base.CopyFrom(s);
            if (s is RectTransform r) { anchorMin = r.anchorMin; anchorMax = r.anchorMax; pivot = r.pivot; sizeDelta = r.sizeDelta; }
        }
    }
}
