// Stands in for Unity UI's layout components (UnityEngine.UI.VerticalLayoutGroup, GridLayoutGroup, ContentSizeFitter): settings only, no layout pass.
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class VerticalLayoutGroup : UIBehaviour
    {
        private float m_Spacing;

        public float spacing
        {
            get { return m_Spacing; }
            set { m_Spacing = value; }
        }
    }

    public class GridLayoutGroup : UIBehaviour
    {
        private Vector2 m_CellSize = new Vector2(100f, 100f);
        private Vector2 m_Spacing = Vector2.zero;

        public Vector2 cellSize
        {
            get { return m_CellSize; }
            set { m_CellSize = value; }
        }

        public Vector2 spacing
        {
            get { return m_Spacing; }
            set { m_Spacing = value; }
        }
    }

    /// <summary>
    /// Empty, so the RectTransform is never resized, unlike Unity's, which can size it to its
    /// content.
    /// </summary>
    public class ContentSizeFitter : UIBehaviour
    {
    }
}
