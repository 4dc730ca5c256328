// Stand-in for Unity's UI: events, Button, Image, TextMesh Pro's text and the event system that
// delivers a click. Nothing is drawn; the values are kept for the host to read.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray()) call();
        }
    }
}

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : Events.UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Image : MonoBehaviour
    {
        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.MonoBehaviour
    {
        public string text { get; set; } = "";
    }
}

namespace UnityEngine.EventSystems
{
    public static class EventSystem
    {
        /// <summary>A pointer click on the button under panel whose label is that text.</summary>
        public static bool Click(Transform panel, string label)
        {
            foreach (Button b in panel.GetComponentsInChildren<Button>(false))
            {
                TMP_Text text = b.GetComponentInChildren<TMP_Text>();
                if (text == null || !string.Equals(text.text, label, StringComparison.OrdinalIgnoreCase)) continue;
                b.onClick.Invoke();
                return true;
            }
            return false;
        }
    }
}
