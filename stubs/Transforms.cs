// Stand-in for UnityEngine's Transform and RectTransform: the hierarchy, and the rect layout
// worked out from anchors, pivot, anchored position and size delta as Unity defines it.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Vector3 lossyScale
        {
            get
            {
                Vector3 p = parent == null ? Vector3.one : parent.lossyScale;
                return new Vector3(p.x * localScale.x, p.y * localScale.y, p.z * localScale.z);
            }
        }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.GetEnumerator();

        /// <summary>Local values are kept as they are.</summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            gameObject.ownScene = gameObject.scene;
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
        }

        public void SetAsFirstSibling()
        {
            if (parent == null) return;
            parent.children.Remove(this);
            parent.children.Insert(0, this);
        }

        /// <summary>Follows a '/'-separated path of child names, inactive children included.</summary>
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
                if ((t = t.children.FirstOrDefault(c => c.name == part)) == null) return null;
            return t;
        }

        /// <summary>Where this transform's origin sits in its parent's space.</summary>
        internal virtual Vector2 LocalOrigin() => Vector2.zero;

        /// <summary>A point of this transform's space in world space, through the parents' positions and scales.</summary>
        internal Vector3 ToWorld(float x, float y)
        {
            Vector2 o = LocalOrigin();
            float px = o.x + localScale.x * x, py = o.y + localScale.y * y;
            return parent == null ? new Vector3(px, py, 0f) : parent.ToWorld(px, py);
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        public Vector2 offsetMin
        {
            get => new Vector2(anchoredPosition.x - sizeDelta.x * pivot.x, anchoredPosition.y - sizeDelta.y * pivot.y);
            set
            {
                float dx = value.x - offsetMin.x, dy = value.y - offsetMin.y;
                sizeDelta = new Vector2(sizeDelta.x - dx, sizeDelta.y - dy);
                anchoredPosition = new Vector2(anchoredPosition.x + dx * (1f - pivot.x), anchoredPosition.y + dy * (1f - pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get => new Vector2(anchoredPosition.x + sizeDelta.x * (1f - pivot.x), anchoredPosition.y + sizeDelta.y * (1f - pivot.y));
            set
            {
                float dx = value.x - offsetMax.x, dy = value.y - offsetMax.y;
                sizeDelta = new Vector2(sizeDelta.x + dx, sizeDelta.y + dy);
                anchoredPosition = new Vector2(anchoredPosition.x + dx * pivot.x, anchoredPosition.y + dy * pivot.y);
            }
        }

        /// <summary>
        /// The rect in local space around the pivot: the parent's rect between the anchors plus
        /// sizeDelta, or sizeDelta alone with no RectTransform parent (a canvas root).
        /// </summary>
        public Rect rect
        {
            get
            {
                var p = parent as RectTransform;
                float w = sizeDelta.x, h = sizeDelta.y;
                if (p != null)
                {
                    Rect pr = p.rect;
                    w += pr.width * (anchorMax.x - anchorMin.x);
                    h += pr.height * (anchorMax.y - anchorMin.y);
                }
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }

        internal override Vector2 LocalOrigin()
        {
            var p = parent as RectTransform;
            if (p == null) return anchoredPosition;
            Rect pr = p.rect;
            return new Vector2(
                pr.x + pr.width * (anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x) + anchoredPosition.x,
                pr.y + pr.height * (anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y) + anchoredPosition.y);
        }

        /// <summary>Bottom-left, top-left, top-right, bottom-right.</summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            Rect r = rect;
            corners[0] = ToWorld(r.x, r.y);
            corners[1] = ToWorld(r.x, r.y + r.height);
            corners[2] = ToWorld(r.x + r.width, r.y + r.height);
            corners[3] = ToWorld(r.x + r.width, r.y);
        }
    }
}
