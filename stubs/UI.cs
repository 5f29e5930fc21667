// Stand-in for the Unity engine (not Unity's code): the UI components.
using UnityEngine.Events;

namespace UnityEngine.UI;

public class Text : MonoBehaviour {
    public string text = "";
    public Font font;
    public int fontSize = 14;
    public Color color = new Color(0.196f, 0.196f, 0.196f);
}

public class Image : MonoBehaviour {
    public Sprite sprite;
    public Color color = Color.white;
    public void SetNativeSize() { }
}

public class Slider : MonoBehaviour {
    [SerializeField] float m_Value;
    /// <summary>
    /// Clamps to 0..1 and fires no event; Unity's clamps to minValue..maxValue and raises
    /// onValueChanged.
    /// </summary>
    public float value { get => m_Value; set => m_Value = Mathf.Clamp01(value); }
}

public class Toggle : MonoBehaviour {
    public class ToggleEvent : UnityEvent<bool> { }
    public ToggleEvent onValueChanged = new ToggleEvent();
    [SerializeField] bool m_IsOn = true;
    public bool isOn {
        get => m_IsOn;
        set {
            if (m_IsOn == value) return;
            m_IsOn = value;
            onValueChanged.Invoke(value);
        }
    }
}

public class Button : MonoBehaviour {
    public class ButtonClickedEvent : UnityEvent { }
    public bool interactable = true;
    public ButtonClickedEvent onClick = new ButtonClickedEvent();
}
