// Stand-in for Unity's engine, UnityEngine.UI (+ an empty UnityEngine.Networking): graphics, buttons, toggles, sliders.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;

        public RectTransform rectTransform => GetComponent<RectTransform>();

        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            // The alpha is set on color at once and duration is ignored, while Unity tweens the
            // CanvasRenderer alpha over time and leaves color alone.
            var c = color; c.a = alpha; color = c;
        }

        internal bool Contains(Vector2 p)
        {
            var rt = rectTransform;
            Rect r = rt.rect;
            Vector3 pos = rt.position, s = rt.lossyScale;
            return new Rect(pos.x + r.x * s.x, pos.y + r.y * s.y, r.width * s.x, r.height * s.y).Contains(p);
        }
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;

        /// <summary>
        /// Empty here, while Unity resizes the RectTransform to the sprite's size.
        /// </summary>
        public void SetNativeSize() { }
    }

    public class Text : MaskableGraphic
    {
        public string text = "";
    }

    public class Button : UIBehaviour
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        public bool interactable = true;
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && interactable) onClick.Invoke();
        }
    }

    public class Toggle : UIBehaviour
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        bool m_IsOn;
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public bool isOn
        {
            get => m_IsOn;
            set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); }
        }
    }

    public class Slider : UIBehaviour
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        float m_Value;
        public float minValue = 0, maxValue = 1;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float value
        {
            get => m_Value;
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (v == m_Value) return;
                m_Value = v; onValueChanged.Invoke(v);
            }
        }
    }
}

namespace UnityEngine.Networking
{
    // TitleController imports this namespace but uses nothing from it.
    public class UnityWebRequest { }
}
