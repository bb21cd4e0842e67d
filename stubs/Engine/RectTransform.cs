// Stand-in for UnityEngine.RectTransform: anchors, pivot and size of a UI element (no layout pass).
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        internal Vector2 anchorMinValue = new Vector2(0.5f, 0.5f);
        internal Vector2 anchorMaxValue = new Vector2(0.5f, 0.5f);
        internal Vector2 pivotValue = new Vector2(0.5f, 0.5f);
        internal Vector2 sizeDeltaValue = new Vector2(100f, 100f);

        internal RectTransform()
        {
        }

        // The anchored position is kept as the local position (anchors are not laid out here).
        public Vector2 anchoredPosition
        {
            get { return new Vector2(localPositionValue.x, localPositionValue.y); }
            set { localPositionValue = new Vector3(value.x, value.y, localPositionValue.z); }
        }

        public Vector2 sizeDelta
        {
            get { return sizeDeltaValue; }
            set { sizeDeltaValue = value; }
        }

        public Vector2 anchorMin
        {
            get { return anchorMinValue; }
            set { anchorMinValue = value; }
        }

        public Vector2 anchorMax
        {
            get { return anchorMaxValue; }
            set { anchorMaxValue = value; }
        }

        public Vector2 pivot
        {
            get { return pivotValue; }
            set { pivotValue = value; }
        }

        public Rect rect
        {
            get
            {
                Vector2 size = sizeDeltaValue;
                if (parentTransform is RectTransform parentRect)
                {
                    Rect parentArea = parentRect.rect;
                    size += new Vector2(parentArea.width * (anchorMaxValue.x - anchorMinValue.x), parentArea.height * (anchorMaxValue.y - anchorMinValue.y));
                }
                return new Rect(-pivotValue.x * size.x, -pivotValue.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - new Vector2(sizeDeltaValue.x * pivotValue.x, sizeDeltaValue.y * pivotValue.y); }
            set
            {
                Vector2 offset = value - offsetMin;
                sizeDeltaValue -= offset;
                anchoredPosition += new Vector2(offset.x * (1f - pivotValue.x), offset.y * (1f - pivotValue.y));
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + new Vector2(sizeDeltaValue.x * (1f - pivotValue.x), sizeDeltaValue.y * (1f - pivotValue.y)); }
            set
            {
                Vector2 offset = value - offsetMax;
                sizeDeltaValue += offset;
                anchoredPosition += new Vector2(offset.x * pivotValue.x, offset.y * pivotValue.y);
            }
        }
    }
}
