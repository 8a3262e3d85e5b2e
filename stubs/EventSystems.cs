// Stand-in for UnityEngine.EventSystems: the event data, the handler interfaces, and (the host's
// part) ExecuteEvents, which hands pointer and selection events to every handler on an object.
using System;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }
    public class PointerEventData : BaseEventData { }

    public interface ISelectHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler { void OnDeselect(BaseEventData eventData); }
    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }

    public static class ExecuteEvents
    {
        public static void PointerEnter(GameObject go) => Send<IPointerEnterHandler>(go, h => h.OnPointerEnter(new PointerEventData()));
        public static void PointerExit(GameObject go) => Send<IPointerExitHandler>(go, h => h.OnPointerExit(new PointerEventData()));
        public static void Select(GameObject go) => Send<ISelectHandler>(go, h => h.OnSelect(new BaseEventData()));
        public static void Deselect(GameObject go) => Send<IDeselectHandler>(go, h => h.OnDeselect(new BaseEventData()));

        static void Send<T>(GameObject go, Action<T> call)
        {
            foreach (T handler in go.components.OfType<T>().ToArray()) call(handler);
        }
    }
}
