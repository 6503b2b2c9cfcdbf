// Stand-in for the Unity engine's UI system (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems, Canvas, CanvasGroup); not the engine.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine {
public class Canvas : Behaviour { }
public class CanvasGroup : Behaviour {
    float a = 1;
    public float alpha { get => a; set => a = Mathf.Clamp01(value); }
    public bool interactable = true;
}
}

namespace UnityEngine.Events {
public delegate void UnityAction();
public delegate void UnityAction<T0>(T0 arg0);

[Serializable]
public abstract class UnityEventBase { }

[Serializable]
public class UnityEvent : UnityEventBase {
    readonly List<UnityAction> calls = new();
    public void AddListener(UnityAction call) => calls.Add(call);
    public void Invoke() { foreach (var c in calls.ToArray()) c(); }
}

/// <summary>
/// Unlike Unity's generic UnityEvent, this stub has no AddListener or Invoke, so listeners that
/// take an argument can neither be added nor called.
/// </summary>
[Serializable]
public class UnityEvent<T0> : UnityEventBase { }
}

namespace UnityEngine.EventSystems {
public interface IEventSystemHandler { }
public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }

public class EventSystem : MonoBehaviour { }
public class BaseEventData { public BaseEventData(EventSystem eventSystem) { } }
public class PointerEventData : BaseEventData {
    public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
}

public static class ExecuteEvents {
    public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);
    /// <summary>Calls functor on each active and enabled component of target that is a T; true if there was one.</summary>
    public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler {
        if (target == null) return false;
        var handlers = target.GetComponents<T>().Where(h => h is not Behaviour b || b.isActiveAndEnabled).ToList();
        foreach (var h in handlers) {
            try { functor(h, eventData); } catch (Exception e) { Debug.LogException(e); }
        }
        return handlers.Count > 0;
    }
    public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, d) => h.OnPointerDown(d as PointerEventData);
    public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, d) => h.OnPointerUp(d as PointerEventData);
    public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick(d as PointerEventData);
    public static EventFunction<IDragHandler> dragHandler { get; } = (h, d) => h.OnDrag(d as PointerEventData);
}
}

namespace UnityEngine.UI {
public class Graphic : MonoBehaviour {
    Material mat;
    public virtual Material material { get => mat ??= new Material(Shader.Find("UI/Default")); }
}
public class MaskableGraphic : Graphic { }
public class Text : MaskableGraphic {
    public string text = "";
}
public class Image : MaskableGraphic { }
public class RawImage : MaskableGraphic { public Texture texture; }

public class Selectable : MonoBehaviour {
    public bool interactable = true;
    /// <summary>False also under a CanvasGroup that is not interactable.</summary>
    public bool IsInteractable() {
        for (var t = transform; t != null; t = t.parent)
            if (t.GetComponents<CanvasGroup>().Any(g => g.enabled && !g.interactable)) return false;
        return interactable;
    }
}
public class Button : Selectable, IPointerClickHandler {
    [Serializable] public class ButtonClickedEvent : UnityEvent { }
    public ButtonClickedEvent onClick = new();
    public void OnPointerClick(PointerEventData eventData) { if (isActiveAndEnabled && IsInteractable()) onClick.Invoke(); }
}
}
