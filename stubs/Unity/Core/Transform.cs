// Stand-in for Unity's UnityEngine.Transform and RectTransform: parent/children, sibling order, Find,
// local and world position/rotation/scale (world values are computed through the parent chain).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }

    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        Vector3 m_LocalPosition = Vector3.zero;
        Quaternion m_LocalRotation = Quaternion.identity;
        Vector3 m_LocalScale = Vector3.one;

        protected Transform() { }

        public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
        public Vector3 localEulerAngles { get => m_LocalRotation.eulerAngles; set => m_LocalRotation = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition);
            set => m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
            set => m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        /// <summary>
        /// Scales are multiplied axis by axis, with rotation ignored. Unity works the world scale
        /// out of the rotation-and-scale matrix. So a child turned 90° about z under a parent
        /// scaled (2,1,1) has lossyScale (1,2,1) in Unity but (2,1,1) here. SetParent uses this
        /// value when it keeps world scale.
        /// </summary>
        public Vector3 lossyScale => m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);

        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var local = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
                return m_Parent == null ? local : m_Parent.localToWorldMatrix * local;
            }
        }
        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                var inv = Matrix4x4.Scale(Inv(m_LocalScale)) * Matrix4x4.Rotate(Quaternion.Inverse(m_LocalRotation)) * Matrix4x4.Translate(-m_LocalPosition);
                return m_Parent == null ? inv : inv * m_Parent.worldToLocalMatrix;
            }
        }
        static Vector3 Inv(Vector3 s) => new Vector3(s.x == 0 ? 0 : 1 / s.x, s.y == 0 ? 0 : 1 / s.y, s.z == 0 ? 0 : 1 / s.z);

        public Vector3 TransformPoint(Vector3 position)
        {
            var p = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, position);
            return m_Parent == null ? p : m_Parent.TransformPoint(p);
        }
        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
        public Vector3 InverseTransformPoint(Vector3 position)
        {
            var p = m_Parent == null ? position : m_Parent.InverseTransformPoint(position);
            return Vector3.Scale(Inv(m_LocalScale), Quaternion.Inverse(m_LocalRotation) * (p - m_LocalPosition));
        }
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;
        public Vector3 TransformVector(Vector3 vector) => TransformPoint(vector) - TransformPoint(Vector3.zero);
        public Vector3 InverseTransformVector(Vector3 vector) => InverseTransformPoint(vector) - InverseTransformPoint(Vector3.zero);

        public void Translate(Vector3 translation) => Translate(translation, Space.Self);
        public void Translate(Vector3 translation, Space relativeTo)
            => position += relativeTo == Space.World ? translation : TransformDirection(translation);
        public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);
        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = localRotation * q;
            else rotation = q * rotation;
        }
        public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);
        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            if (relativeTo == Space.Self) localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }
        public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self);
        public void LookAt(Vector3 worldPosition) => rotation = Quaternion.LookRotation(worldPosition - position);
        public void LookAt(Transform target) => LookAt(target.position);
        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }

        // ---- hierarchy ----
        public Transform parent { get => m_Parent; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.m_Parent != null) t = t.m_Parent; return t; } }
        public int childCount => m_Children.Count;
        public int hierarchyCapacity { get; set; } = 1;
        public int hierarchyCount { get { int n = 1; foreach (var c in m_Children) n += c.hierarchyCount; return n; } }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == m_Parent) return;
            for (var t = parent; t != null; t = t.m_Parent)
                if (t == this) { Debug.LogError("SetParent: a transform cannot be its own ancestor"); return; }
            bool wasActive = gameObject.activeInHierarchy;
            Vector3 pos = position, scale = lossyScale; Quaternion rot = rotation;
            var oldParent = m_Parent;
            m_Parent?.m_Children.Remove(this);
            m_Parent = parent;
            if (parent != null) parent.m_Children.Add(this);
            else if (oldParent != null) gameObject.m_Scene = oldParent.root.gameObject.m_Scene;
            if (worldPositionStays)
            {
                rotation = rot;
                position = pos;
                if (parent != null)
                {
                    var ps = parent.lossyScale;
                    m_LocalScale = new Vector3(ps.x == 0 ? scale.x : scale.x / ps.x, ps.y == 0 ? scale.y : scale.y / ps.y, ps.z == 0 ? scale.z : scale.z / ps.z);
                }
                else m_LocalScale = scale;
            }
            bool isActive = gameObject.activeInHierarchy;
            if (!wasActive && isActive) Engine.Activate(gameObject);
            else if (wasActive && !isActive) Engine.Deactivate(gameObject);
        }

        public Transform GetChild(int index) => m_Children[index];
        public int GetSiblingIndex()
        {
            if (m_Parent != null) return m_Parent.m_Children.IndexOf(this);
            int i = 0;
            foreach (var go in Engine.s_Objects)
            {
                if (go == gameObject) return i;
                if (go.transform.m_Parent == null && go.m_Scene == gameObject.m_Scene) i++;
            }
            return 0;
        }
        public void SetSiblingIndex(int index)
        {
            // A root transform stays where it is here, so SetAsFirstSibling and SetAsLastSibling
            // on a root also do nothing. Unity reorders root objects within their scene, and
            // GetSiblingIndex then reports the new place.
            if (m_Parent == null) return;
            var list = m_Parent.m_Children;
            list.Remove(this);
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(m_Parent != null ? m_Parent.m_Children.Count : 0);
        public void DetachChildren()
        {
            foreach (var c in m_Children.ToArray()) c.SetParent(null, true);
        }
        public bool IsChildOf(Transform parent)
        {
            for (var t = this; t != null; t = t.m_Parent) if (t == parent) return true;
            return false;
        }

        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (var c in t.m_Children) if (c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();

        internal virtual void CopyFrom(Transform other)
        {
            m_LocalPosition = other.m_LocalPosition;
            m_LocalRotation = other.m_LocalRotation;
            m_LocalScale = other.m_LocalScale;
        }
    }

    public sealed class RectTransform : Transform
    {
        public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }
        public enum Axis { Horizontal = 0, Vertical = 1 }

        Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f), m_AnchorMax = new Vector2(0.5f, 0.5f);
        Vector2 m_SizeDelta = new Vector2(100f, 100f), m_Pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMin { get => m_AnchorMin; set => m_AnchorMin = value; }
        public Vector2 anchorMax { get => m_AnchorMax; set => m_AnchorMax = value; }
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
        public Vector2 pivot { get => m_Pivot; set => m_Pivot = value; }

        Rect ParentRect => m_Parent is RectTransform p ? p.rect : new Rect(0, 0, 0, 0);

        // The anchor reference point in the parent's local space, from which anchoredPosition is measured.
        Vector2 AnchorReference
        {
            get
            {
                var pr = ParentRect;
                var anchor = new Vector2(Mathf.LerpUnclamped(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x), Mathf.LerpUnclamped(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
                return pr.position + Vector2.Scale(pr.size, anchor);
            }
        }

        public Vector2 anchoredPosition
        {
            get => (Vector2)localPosition - AnchorReference;
            set { var r = AnchorReference; localPosition = new Vector3(value.x + r.x, value.y + r.y, localPosition.z); }
        }
        public Vector3 anchoredPosition3D
        {
            get { var a = anchoredPosition; return new Vector3(a.x, a.y, localPosition.z); }
            set { anchoredPosition = value; localPosition = new Vector3(localPosition.x, localPosition.y, value.z); }
        }

        public Rect rect
        {
            get
            {
                var pr = ParentRect;
                var size = m_SizeDelta + Vector2.Scale(pr.size, m_AnchorMax - m_AnchorMin);
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot);
            set
            {
                var offset = value - offsetMin;
                m_SizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - m_Pivot);
            }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot);
            set
            {
                var offset = value - offsetMax;
                m_SizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, m_Pivot);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            var sd = m_SizeDelta; sd[i] = size - ParentRect.size[i] * (m_AnchorMax[i] - m_AnchorMin[i]); m_SizeDelta = sd;
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
            bool end = edge == Edge.Top || edge == Edge.Right;
            float anchorValue = end ? 1f : 0f;
            var amin = m_AnchorMin; amin[axis] = anchorValue; m_AnchorMin = amin;
            var amax = m_AnchorMax; amax[axis] = anchorValue; m_AnchorMax = amax;
            var sd = m_SizeDelta; sd[axis] = size; m_SizeDelta = sd;
            var ap = anchoredPosition;
            ap[axis] = end ? -inset - size * (1f - m_Pivot[axis]) : inset + size * m_Pivot[axis];
            anchoredPosition = ap;
        }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            var r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }

        internal override void CopyFrom(Transform other)
        {
            base.CopyFrom(other);
            if (other is RectTransform r)
            {
                m_AnchorMin = r.m_AnchorMin; m_AnchorMax = r.m_AnchorMax; m_SizeDelta = r.m_SizeDelta; m_Pivot = r.m_Pivot;
            }
        }
    }
}
