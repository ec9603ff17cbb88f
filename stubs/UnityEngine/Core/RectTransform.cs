// Stand-in for UnityEngine.RectTransform: anchors, anchoredPosition (the local x/y position) and sizeDelta
// stored; rect and world corners computed from the size around the centre pivot (no layout from parent rects).
namespace UnityEngine
{
    public partial class RectTransform : Transform
    {
        internal Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        internal Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        internal Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        internal Vector2 m_SizeDelta = new Vector2(100f, 100f);

        internal RectTransform() { }

        public Vector2 anchorMin { get => m_AnchorMin; set => m_AnchorMin = value; }
        public Vector2 anchorMax { get => m_AnchorMax; set => m_AnchorMax = value; }
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }

        public Vector2 anchoredPosition
        {
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        public Rect rect => new Rect(-m_Pivot.x * m_SizeDelta.x, -m_Pivot.y * m_SizeDelta.y, m_SizeDelta.x, m_SizeDelta.y);

        /// <summary>
        /// GetLocalCorners is private in this stub, while Unity's GetLocalCorners is public.
        /// </summary>
        void GetLocalCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        /// <summary>
        /// A null array or one shorter than four throws here, whereas Unity logs an error and
        /// returns without filling it.
        /// </summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            Matrix4x4 m = localToWorldMatrix;
            for (int i = 0; i < 4; i++) fourCornersArray[i] = m.MultiplyPoint3x4(fourCornersArray[i]);
        }
    }
}
