// Stand-in for UnityEngine.EventSystems: pointer handler interfaces, event data and UIBehaviour.
namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public class BaseEventData
    {
    }

    /// <summary>
    /// Unity's PointerEventData has many more fields, such as button, but this stub keeps only two.
    /// </summary>
    public class PointerEventData : BaseEventData
    {
        public Vector2 position { get; set; }

        public int pointerId { get; set; }
    }

    public class UIBehaviour : MonoBehaviour
    {
    }
}
