// Stand-in for the engine's UI system (UnityEngine.UI, UnityEngine.EventSystems, UnityEngine.Events):
// graphics that hold their colour and sprite, selectables whose Select() moves the EventSystem's
// selection and sends OnSelect/OnDeselect, toggles that raise onValueChanged, and UnityEvents.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>
    /// Unity's version is different: selecting from inside another selection's OnSelect or
    /// OnDeselect logs an error and the call is ignored. This stub has no such guard, and it runs
    /// the nested selection.
    /// </summary>
    public class Graphic : Behaviour
    {
        internal static bool NeedsRect(Type type) => typeof(Graphic).IsAssignableFrom(type) || typeof(UI.Selectable).IsAssignableFrom(type);

        public virtual Color color { get; set; } = Color.white;
        public RectTransform rectTransform => transform as RectTransform;
        public bool IsActive() => isActiveAndEnabled;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> _Listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => _Listeners.Add(call);
        public void RemoveListener(UnityAction call) => _Listeners.Remove(call);
        public void Invoke() { foreach (var l in _Listeners.ToArray()) l(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> _Listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => _Listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => _Listeners.Remove(call);
        public void Invoke(T0 arg0) { foreach (var l in _Listeners.ToArray()) l(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    public class BaseEventData
    {
        /// <summary>
        /// The EventSystem argument is dropped here. Unity's BaseEventData keeps it and uses it for
        /// selectedObject and currentInputModule.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class EventSystem : Behaviour
    {
        /// <summary>The enabled EventSystem of the loaded scenes; none while it is disabled.</summary>
        public static EventSystem current =>
            Array.Find(Object.FindObjectsOfType(typeof(EventSystem)), s => ((EventSystem)s).isActiveAndEnabled) as EventSystem;

        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected)
        {
            if (currentSelectedGameObject == selected) return;
            var data = new BaseEventData(this);
            if (currentSelectedGameObject)
                foreach (var h in currentSelectedGameObject.GetComponentsInChildren<IDeselectHandler>())
                    if (((Component)h).gameObject == currentSelectedGameObject) h.OnDeselect(data);
            currentSelectedGameObject = selected;
            if (selected)
                foreach (var h in selected.GetComponentsInChildren<ISelectHandler>())
                    if (((Component)h).gameObject == selected) h.OnSelect(data);
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }

    public class Text : Graphic
    {
        public string text { get; set; }
    }

    public class Selectable : Behaviour
    {
        public bool interactable { get; set; } = true;

        /// <summary>Makes this the EventSystem's selection, which sends OnSelect/OnDeselect.</summary>
        public virtual void Select()
        {
            var system = EventSystem.current;
            if (system != null) system.SetSelectedGameObject(gameObject);
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        bool _IsOn;
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        /// <summary>Setting a different value raises onValueChanged.</summary>
        public bool isOn
        {
            get => _IsOn;
            set
            {
                if (_IsOn == value) return;
                _IsOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        float _Value;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float value
        {
            get => _Value;
            set
            {
                // Unity's Slider clamps value to minValue..maxValue (0 to 1 by default) and rounds
                // it when wholeNumbers is set. This stub stores any float as given.
                if (_Value == value) return;
                _Value = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class CanvasScaler : Behaviour
    {
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
    }

    public class GraphicRaycaster : Behaviour { }

    public class GridLayoutGroup : Behaviour { }
}
