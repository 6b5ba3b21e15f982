// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.EventSystems, UnityEngine.Events) and for
// TextMeshPro (TMPro): state and events only, no layout or drawing.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() { foreach (var l in listeners.ToList()) l(); }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke(T0 arg0) { foreach (var l in listeners.ToList()) l(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour { }
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public class BaseEventData { }
    public class PointerEventData : BaseEventData { }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public abstract class Graphic : UIBehaviour
    {
        static Material defaultMaterial;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] Material m_Material;
        public Color color { get => m_Color; set => m_Color = value; }
        public virtual Material material
        {
            get => m_Material != null ? m_Material : defaultMaterial ??= new Material { name = "Default UI Material" };
            set => m_Material = value;
        }
        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        [SerializeField] Sprite m_Sprite;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;
        public Texture texture { get => m_Texture; set => m_Texture = value; }
    }

    public class Selectable : UIBehaviour { }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        [SerializeField] bool m_IsOn;
        ToggleGroup m_Group;
        public ToggleEvent onValueChanged { get; } = new ToggleEvent();

        public ToggleGroup group
        {
            get => m_Group;
            set
            {
                m_Group?.toggles.Remove(this);
                m_Group = value;
                m_Group?.toggles.Add(this);
            }
        }

        /// <summary>Turning a grouped toggle on turns the group's others off.</summary>
        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                if (value && m_Group != null)
                    foreach (var t in m_Group.toggles.Where(t => t != this && t.isOn).ToList()) t.isOn = false;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        internal readonly List<Toggle> toggles = new();
    }

    public abstract class LayoutGroup : UIBehaviour { }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }
        [SerializeField] Constraint m_Constraint;
        [SerializeField] int m_ConstraintCount = 2;
        public Constraint constraint { get => m_Constraint; set => m_Constraint = value; }
        /// <summary>
        /// Unity's setter raises any value below 1 to 1; this stub stores whatever it is given.
        /// </summary>
        public int constraintCount { get => m_ConstraintCount; set => m_ConstraintCount = value; }
    }

    public static class LayoutRebuilder
    {
        /// <summary>No layout engine here: nothing to rebuild.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;

    public class TMP_Text : MaskableGraphic
    {
        [SerializeField] string m_text = "";
        public string text { get => m_text; set => m_text = value ?? ""; }
    }

    public class TMP_InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }
        [SerializeField] string m_Text = "";
        public OnChangeEvent onValueChanged { get; } = new OnChangeEvent();

        /// <summary>Setting a different text fires onValueChanged.</summary>
        public string text
        {
            get => m_Text;
            set
            {
                value ??= "";
                if (m_Text == value) return;
                m_Text = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text;
        }

        public class DropdownEvent : UnityEvent<int> { }
        [SerializeField] List<OptionData> m_Options = new();
        [SerializeField] int m_Value;
        public DropdownEvent onValueChanged { get; } = new DropdownEvent();
        public List<OptionData> options { get => m_Options; set { m_Options = value; } }

        /// <summary>Clamped to the options; onValueChanged fires only on a change.</summary>
        public int value
        {
            get => m_Value;
            set
            {
                int v = Mathf.Clamp(value, 0, Math.Max(0, m_Options.Count - 1));
                if (v == m_Value) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }

        public void AddOptions(List<OptionData> options) => m_Options.AddRange(options);

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
        }

        /// <summary>
        /// An empty body in this stub; TextMeshPro's dropdown updates its caption to the selected
        /// option here.
        /// </summary>
        public void RefreshShownValue() { }
    }
}
