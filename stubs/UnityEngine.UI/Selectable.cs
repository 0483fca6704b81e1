// Stand-in for UnityEngine.UI's Selectable, Button, Toggle, ToggleGroup, Slider and InputField (Unity can't be had here).
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }

        bool m_IsOn;
        ToggleGroup m_Group;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        // Turning on switches the group's other toggles off first (their events fire first), then
        // raises this toggle's event. Nothing fires when the value does not change.
        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                // There is no allowSwitchOff here, so turning off a group's only on toggle leaves
                // none on. Unity keeps it on unless the group allows switch-off.
                if (m_IsOn == value) return;
                m_IsOn = value;
                if (m_IsOn && m_Group != null) m_Group.NotifyToggleOn(this);
                onValueChanged.Invoke(m_IsOn);
            }
        }

        public ToggleGroup group
        {
            get { return m_Group; }
            set
            {
                if (m_Group != null) m_Group.UnregisterToggle(this);
                m_Group = value;
                if (m_Group == null) return;
                m_Group.RegisterToggle(this);
                if (m_IsOn) m_Group.NotifyToggleOn(this);
            }
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        readonly List<Toggle> m_Toggles = new List<Toggle>();

        public void RegisterToggle(Toggle toggle)
        {
            if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle);
        }

        public void UnregisterToggle(Toggle toggle)
        {
            m_Toggles.Remove(toggle);
        }

        public void NotifyToggleOn(Toggle toggle)
        {
            foreach (var other in m_Toggles.ToArray())
            {
                if (other != toggle && other != null) other.isOn = false;
            }
        }

        public IEnumerable<Toggle> ActiveToggles()
        {
            return m_Toggles.Where(t => t != null && t.isOn);
        }
    }

    public class Slider : Selectable
    {
        float m_Value;

        public float value
        {
            get { return m_Value; }
            // The value is always clamped to 0..1 here, whereas Unity's Slider clamps to its
            // minValue..maxValue.
            set { m_Value = Mathf.Clamp01(value); }
        }
    }

    public class InputField : Selectable
    {
        public string text { get; set; } = string.Empty;
    }
}
