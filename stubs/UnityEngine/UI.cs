// Stand-in for the Unity engine's UI, events and event system. Buttons and input fields fire
// their events; the other types hold what is set on them and draw nothing.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray()) call();
        }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            listeners.Add(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in listeners.ToArray()) call(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Component
    {
    }

    public class StandaloneInputModule : Component
    {
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Component
    {
        public Color color = Color.white;

        public RectTransform rectTransform { get { return (RectTransform)transform; } }
    }

    public class Image : Graphic
    {
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class Text : Graphic
    {
        public string text = "";
        public Font font;
        /// <summary>
        /// fontSize starts at 0 in this stub, while Unity's Text starts at 14; alignment starts at
        /// MiddleLeft here, rather than Unity's UpperLeft.
        /// </summary>
        public int fontSize;
        public TextAnchor alignment;
    }

    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;
    }

    public class Selectable : Component
    {
        public Graphic targetGraphic;
        public ColorBlock colors;
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class InputField : Selectable
    {
        private string value = "";
        public Text textComponent;
        public Graphic placeholder;
        public UnityEvent<string> onValueChanged = new UnityEvent<string>();

        /// <summary>A new value is shown in textComponent and fires onValueChanged.</summary>
        public string text
        {
            get { return value; }
            set
            {
                string newValue = value ?? "";
                if (newValue == this.value) return;
                this.value = newValue;
                if (textComponent != null) textComponent.text = newValue;
                onValueChanged.Invoke(newValue);
            }
        }
    }

    public class ScrollRect : Component
    {
        public RectTransform content;
        public bool horizontal;
        public bool vertical;
    }

    public class CanvasScaler : Component
    {
        public enum ScaleMode { ScaleWithScreenSize }

        public ScaleMode uiScaleMode;
    }

    public class GraphicRaycaster : Component
    {
    }
}
