// Stand-in for the Unity engine's UI controls (UnityEngine.UI): Selectable, Button, Toggle, Slider,
// Dropdown, Graphic, Text, Image and RectTransform (UnityEngine). Nothing is drawn; a control keeps its
// value and raises its event when the value changes (a click is `onClick.Invoke()`).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();
        bool isOnValue;

        public bool isOn
        {
            get { return isOnValue; }
            set
            {
                if (isOnValue == value)
                    return;
                isOnValue = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        public SliderEvent onValueChanged = new SliderEvent();
        public float minValue = 0f;
        public float maxValue = 1f;
        float valueField;

        public float value
        {
            get { return valueField; }
            set
            {
                value = Mathf.Clamp(value, minValue, maxValue);
                if (valueField == value)
                    return;
                valueField = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text;

            public OptionData() { }
            public OptionData(string text) { this.text = text; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        public DropdownEvent onValueChanged = new DropdownEvent();
        public List<OptionData> options = new List<OptionData>();
        int valueField;

        public int value
        {
            get { return valueField; }
            set
            {
                value = Mathf.Clamp(value, 0, Math.Max(options.Count - 1, 0));
                if (valueField == value)
                    return;
                valueField = value;
                onValueChanged.Invoke(value);
            }
        }

        public void AddOptions(List<string> options)
        {
            foreach (string text in options)
                this.options.Add(new OptionData(text));
        }

        public void ClearOptions()
        {
            options.Clear();
            valueField = 0;
        }
    }

    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }
}

namespace UnityEngine
{
    // A Transform for UI objects; its anchored position is the local position's x and y.
    public class RectTransform : Transform
    {
        /// <summary>
        /// Unity measures anchoredPosition from the anchors' reference point, not from the parent's
        /// pivot, so there it equals the local x and y only when those two points coincide.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }
    }
}
