// Stands in for UnityEngine.Transform and RectTransform: the parent/child hierarchy with local and world
// position, rotation and scale computed for real; RectTransform keeps anchors, pivot, size and computes its rect.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 lp;
        internal Quaternion lr = Quaternion.identity;
        internal Vector3 ls = Vector3.one;

        internal virtual Vector3 GetLocalPosition() => lp;
        internal virtual void SetLocalPosition(Vector3 v) => lp = v;
        public Vector3 localPosition { get => GetLocalPosition(); set => SetLocalPosition(value); }
        public Quaternion localRotation { get => lr; set => lr = value; }
        public Vector3 localScale { get => ls; set => ls = value; }
        public Vector3 localEulerAngles { get => lr.eulerAngles; set => localRotation = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => parentT == null ? localPosition : parentT.TransformPoint(localPosition);
            set => localPosition = parentT == null ? value : parentT.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentT == null ? lr : parentT.rotation * lr;
            set => localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => parentT == null ? ls : Vector3.Scale(parentT.lossyScale, ls);
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Matrix4x4 localToWorldMatrix => parentT == null ? Matrix4x4.TRS(localPosition, lr, ls) : parentT.localToWorldMatrix * Matrix4x4.TRS(localPosition, lr, ls);

        public Vector3 TransformPoint(Vector3 p)
        {
            var q = lr * Vector3.Scale(ls, p) + localPosition;
            return parentT == null ? q : parentT.TransformPoint(q);
        }
        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var q = parentT == null ? p : parentT.InverseTransformPoint(p);
            var r = Quaternion.Inverse(lr) * (q - localPosition);
            return new Vector3(ls.x == 0 ? 0 : r.x / ls.x, ls.y == 0 ? 0 : r.y / ls.y, ls.z == 0 ? 0 : r.z / ls.z);
        }
        public Vector3 InverseTransformPoint(float x, float y, float z) => InverseTransformPoint(new Vector3(x, y, z));
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 TransformVector(Vector3 v) => TransformPoint(v) - TransformPoint(Vector3.zero);

        public void Translate(Vector3 t) => Translate(t, Space.Self);
        public void Translate(Vector3 t, Space relativeTo) => position += relativeTo == Space.World ? t : TransformDirection(t);
        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z));
        public void Translate(Vector3 t, Transform relativeTo) => position += relativeTo ? relativeTo.TransformDirection(t) : t;

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public Transform parent { get => parentT; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.parentT != null) t = t.parentT; return t; } }
        public int childCount => children.Count;
        public Transform GetChild(int index)
        {
            if (index < 0 || index >= children.Count) throw new UnityException("Transform child out of bounds");
            return children[index];
        }
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentT) || destroyed) return;
            if (!Object.IsNull(p) && (p == this || p.IsChildOf(this))) { Debug.LogError("Cannot make a transform a child of itself"); return; }
            Vector3 wp = position, sc = lossyScale; Quaternion wr = rotation;
            bool wasActive = go.activeInHierarchy;
            if (parentT != null) parentT.children.Remove(this);
            parentT = Object.IsNull(p) ? null : p;
            if (parentT != null) { parentT.children.Add(this); Engine.SetScene(go, parentT.go.sceneHandle); }
            else Engine.MoveRootToEnd(go);
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                var ps = parentT == null ? Vector3.one : parentT.lossyScale;
                localScale = new Vector3(ps.x == 0 ? sc.x : sc.x / ps.x, ps.y == 0 ? sc.y : sc.y / ps.y, ps.z == 0 ? sc.z : sc.z / ps.z);
            }
            bool nowActive = go.activeInHierarchy;
            if (wasActive && !nowActive) Engine.Deactivate(go);
            else if (!wasActive && nowActive) Engine.Activate(go);
        }
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.parentT) if (t == p) return true; return false; }
        public void DetachChildren() { foreach (var c in children.ToArray()) c.SetParent(null); }

        public Transform Find(string n)
        {
            Transform cur = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                cur = cur.children.FirstOrDefault(c => !c.destroyed && c.go.objName == part);
                if (cur == null) return null;
            }
            return cur;
        }

        internal List<Transform> Siblings => parentT != null ? parentT.children : null;
        public int GetSiblingIndex() => parentT != null ? parentT.children.IndexOf(this) : Engine.RootIndex(go);
        public void SetSiblingIndex(int index)
        {
            if (parentT == null) { Engine.SetRootIndex(go, index); return; }
            var s = parentT.children;
            s.Remove(this);
            s.Insert(Mathf.Clamp(index, 0, s.Count), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        Vector2 anchMin = new Vector2(0.5f, 0.5f), anchMax = new Vector2(0.5f, 0.5f), piv = new Vector2(0.5f, 0.5f), size = new Vector2(100, 100);
        Vector3 anchored;

        Rect ParentRect => parentT is RectTransform p ? p.rect : new Rect(0, 0, 0, 0);
        Vector2 AnchorRef
        {
            get
            {
                var pr = ParentRect;
                var a = new Vector2(anchMin.x + (anchMax.x - anchMin.x) * piv.x, anchMin.y + (anchMax.y - anchMin.y) * piv.y);
                return new Vector2(pr.x + pr.width * a.x, pr.y + pr.height * a.y);
            }
        }
        internal override Vector3 GetLocalPosition() { var r = AnchorRef; return new Vector3(anchored.x + r.x, anchored.y + r.y, anchored.z); }
        internal override void SetLocalPosition(Vector3 v) { var r = AnchorRef; anchored = new Vector3(v.x - r.x, v.y - r.y, v.z); }

        public Vector2 anchoredPosition { get => anchored; set => anchored = new Vector3(value.x, value.y, anchored.z); }
        public Vector3 anchoredPosition3D { get => anchored; set => anchored = value; }
        public Vector2 anchorMin { get => anchMin; set => anchMin = value; }
        public Vector2 anchorMax { get => anchMax; set => anchMax = value; }
        public Vector2 pivot { get => piv; set => piv = value; }
        public Vector2 sizeDelta { get => size; set => size = value; }
        public Rect rect
        {
            get
            {
                var pr = ParentRect;
                var s = new Vector2(size.x + pr.width * (anchMax.x - anchMin.x), size.y + pr.height * (anchMax.y - anchMin.y));
                return new Rect(-piv.x * s.x, -piv.y * s.y, s.x, s.y);
            }
        }
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(size, piv);
            set { var d = value - offsetMin; size -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - piv); }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(size, Vector2.one - piv);
            set { var d = value - offsetMax; size += d; anchoredPosition += Vector2.Scale(d, piv); }
        }
        public void SetSizeWithCurrentAnchors(Axis axis, float s)
        {
            var pr = ParentRect;
            int i = (int)axis;
            var sd = size;
            sd[i] = s - (i == 0 ? pr.width : pr.height) * (anchMax[i] - anchMin[i]);
            size = sd;
        }
        /// <summary>
        /// Private in this stub, while Unity's RectTransform.GetLocalCorners is public.
        /// </summary>
        void GetLocalCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin); corners[1] = new Vector3(r.xMin, r.yMax);
            corners[2] = new Vector3(r.xMax, r.yMax); corners[3] = new Vector3(r.xMax, r.yMin);
        }
        /// <summary>
        /// The array is not checked here: a null array or one with fewer than four elements throws.
        /// Unity instead logs an error and returns.
        /// </summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            GetLocalCorners(corners);
            for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
        }

        internal void CopyRect(RectTransform o) { anchMin = o.anchMin; anchMax = o.anchMax; piv = o.piv; size = o.size; anchored = o.anchored; }
    }
}
