// Stand-in for Unity's UI (UnityEngine.UI, .Events, .EventSystems): graphics, buttons, events and
// a raycast over the graphics whose rects hold the pointer.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray())
                call();
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public bool raycastTarget { get; set; } = true;

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }
    }

    public class Image : Graphic
    {
    }

    public class Text : Graphic
    {
        public string text { get; set; }
    }

    public class Button : MonoBehaviour
    {
        public UnityEvent onClick { get; private set; } = new UnityEvent();

        internal override Component CloneTo(GameObject owner)
        {
            var copy = (Button)base.CloneTo(owner);
            copy.onClick = new UnityEvent();
            return copy;
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem)
        {
        }

        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public class EventSystem : MonoBehaviour
    {
        public EventSystem()
        {
            // Sets current on construction; Unity sets EventSystem.current when the component is
            // enabled.
            current = this;
        }

        public static EventSystem current { get; set; }

        /// <summary>
        /// Every active raycast target whose rect holds the pointer, the latest made first.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            // Hits are ordered only by creation order here, while Unity sorts them by canvas sort
            // order and graphic depth.
            foreach (UI.Graphic g in Engine.components.OfType<UI.Graphic>().Reverse())
            {
                if (g.raycastTarget && g.enabled && g.gameObject.activeInHierarchy && g.rectTransform != null
                    && g.rectTransform.rect.Contains(eventData.position - (Vector2)g.rectTransform.position))
                    raycastResults.Add(new RaycastResult { gameObject = g.gameObject });
            }
        }
    }
}
