// Stand-in for the Unity engine's UI (not Unity's code): widgets keep their state and raise their
// events as Unity does. Nothing is drawn and no layout pass runs.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class Canvas : Behaviour { }

    public class CanvasGroup : Behaviour
    {
        [SerializeField] float groupAlpha = 1f;
        public float alpha { get => groupAlpha; set => groupAlpha = Mathf.Clamp(value, 0, 1); }
        public bool interactable { get; set; } = true;
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        public float scaleFactor = 1f;
        public float referencePixelsPerUnit = 100f;
    }

    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] Color graphicColor = Color.white;
        public virtual Color color { get => graphicColor; set => graphicColor = value; }
        public RectTransform rectTransform => (RectTransform)transform;

        /// <summary>No frames are drawn, so the colour is set at once.</summary>
        public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            // Unity's CrossFadeColor tweens the CanvasRenderer colour and leaves Graphic.color
            // alone. This stub writes color itself, so a Selectable's state tint replaces the
            // graphic's own colour.
            color = useAlpha ? targetColor : new Color(targetColor.r, targetColor.g, targetColor.b, color.a);
        }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        public bool preserveAspect;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
        public Rect uvRect = new Rect(0, 0, 1, 1);
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] string value = "";
        public virtual string text { get => value; set => this.value = value ?? ""; }
    }

    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
        public float colorMultiplier, fadeDuration;

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f), pressedColor = new Color(0.78f, 0.78f, 0.78f),
            selectedColor = new Color(0.96f, 0.96f, 0.96f), disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f), colorMultiplier = 1f, fadeDuration = 0.1f,
        };
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None, ColorTint }

        protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }

        [SerializeField] bool isInteractable = true;
        bool hovered, pressed, selected;

        public ColorBlock colors = ColorBlock.defaultColorBlock;
        public Transition transition = Transition.ColorTint;
        public Graphic targetGraphic;

        public Image image { get => targetGraphic as Image; set => targetGraphic = value; }

        public bool interactable
        {
            get => isInteractable;
            set
            {
                if (isInteractable == value) return;
                isInteractable = value;
                Refresh(false);
            }
        }

        public virtual bool IsInteractable()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && !group.interactable) return false;
            }
            return isInteractable;
        }

        protected virtual void OnEnable() => Refresh(true);

        SelectionState CurrentState =>
            !IsInteractable() ? SelectionState.Disabled : pressed ? SelectionState.Pressed : selected ? SelectionState.Selected : hovered ? SelectionState.Highlighted : SelectionState.Normal;

        void Refresh(bool instant)
        {
            if (isActiveAndEnabled) DoStateTransition(CurrentState, instant);
        }

        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
            if (transition != Transition.ColorTint || targetGraphic == null) return;
            Color tint = state switch
            {
                SelectionState.Highlighted => colors.highlightedColor,
                SelectionState.Pressed => colors.pressedColor,
                SelectionState.Selected => colors.selectedColor,
                SelectionState.Disabled => colors.disabledColor,
                _ => colors.normalColor,
            };
            targetGraphic.CrossFadeColor(tint * colors.colorMultiplier, instant ? 0 : colors.fadeDuration, true, true);
        }

        public virtual void Select()
        {
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem != null) eventSystem.SetSelectedGameObject(gameObject);
        }

        /// <summary>Without positions, the next active selectable in screen order stands for the one below.</summary>
        public Selectable FindSelectableOnDown()
        {
            Transform root = transform;
            while (root.parent != null) root = root.parent;
            List<Selectable> all = root.GetComponentsInChildren<Selectable>().Where(s => s.IsInteractable()).ToList();
            int index = all.IndexOf(this);
            return index >= 0 && index + 1 < all.Count ? all[index + 1] : null;
        }

        /// <summary>
        /// These handlers ignore which pointer button was used, and a press does not select the
        /// object. Unity's Selectable reacts only to the left button and selects on press when it
        /// can.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData) { pressed = true; Refresh(false); }
        public virtual void OnPointerUp(PointerEventData eventData) { pressed = false; Refresh(false); }
        public virtual void OnPointerEnter(PointerEventData eventData) { hovered = true; Refresh(false); }
        public virtual void OnPointerExit(PointerEventData eventData) { hovered = false; Refresh(false); }
        public virtual void OnSelect(BaseEventData eventData) { selected = true; Refresh(false); }
        public virtual void OnDeselect(BaseEventData eventData) { selected = false; Refresh(false); }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Any pointer button clicks here, whereas Unity's Button answers only the left button.
            if (IsActive() && IsInteractable()) onClick.Invoke();
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        readonly List<Toggle> toggles = new List<Toggle>();
        public bool allowSwitchOff;

        internal void Register(Toggle toggle) { if (!toggles.Contains(toggle)) toggles.Add(toggle); }

        internal void Unregister(Toggle toggle) => toggles.Remove(toggle);

        public bool AnyTogglesOn() => toggles.Any(t => t.isOn);

        /// <summary>
        /// A toggle that is not registered in this group is accepted here, whereas Unity throws for
        /// it.
        /// </summary>
        public void NotifyToggleOn(Toggle toggle)
        {
            foreach (Toggle other in toggles.ToList())
                if (other != toggle) other.isOn = false;
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] bool on;
        [SerializeField] ToggleGroup toggleGroup;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public ToggleGroup group
        {
            get => toggleGroup;
            set
            {
                toggleGroup?.Unregister(this);
                toggleGroup = value;
                toggleGroup?.Register(this);
                if (on && toggleGroup != null && IsActive()) toggleGroup.NotifyToggleOn(this);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            toggleGroup?.Register(this);
        }

        /// <summary>In a group that allows no switch-off, the last toggle on stays on.</summary>
        public bool isOn
        {
            get => on;
            set
            {
                if (on == value) return;
                on = value;
                if (toggleGroup != null && toggleGroup.isActiveAndEnabled && IsActive())
                {
                    if (on || (!toggleGroup.AnyTogglesOn() && !toggleGroup.allowSwitchOff))
                    {
                        on = true;
                        toggleGroup.NotifyToggleOn(this);
                    }
                }
                onValueChanged.Invoke(on);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Any pointer button flips the toggle here, whereas Unity's Toggle answers only the
            // left button.
            if (IsActive() && IsInteractable()) isOn = !isOn;
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] float current;
        public float minValue = 0f;
        public float maxValue = 1f;
        public bool wholeNumbers;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float value
        {
            get => current;
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (wholeNumbers) v = (float)Math.Round(v);
                if (current == v) return;
                current = v;
                onValueChanged.Invoke(v);
            }
        }

        public float normalizedValue
        {
            get => maxValue == minValue ? 0 : (current - minValue) / (maxValue - minValue);
            set => this.value = minValue + (maxValue - minValue) * value;
        }
    }

    public class Scrollbar : Selectable { }

    public class InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] string current = "";

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        public string text
        {
            get => current;
            set
            {
                value ??= "";
                if (current == value) return;
                current = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    /// <summary>Keeps normalized positions; with nothing drawn, a scroll moves them by a tenth per unit.</summary>
    public class ScrollRect : UIBehaviour, IScrollHandler
    {
        public RectTransform content;
        public RectTransform viewport;
        public bool horizontal = true;
        public bool vertical = true;
        [SerializeField] Vector2 position = new Vector2(0, 1);

        public Vector2 normalizedPosition { get => position; set => position = new Vector2(Mathf.Clamp(value.x, 0, 1), Mathf.Clamp(value.y, 0, 1)); }
        public float horizontalNormalizedPosition { get => position.x; set => normalizedPosition = new Vector2(value, position.y); }
        public float verticalNormalizedPosition { get => position.y; set => normalizedPosition = new Vector2(position.x, value); }

        public virtual void OnScroll(PointerEventData data)
        {
            if (vertical) verticalNormalizedPosition += data.scrollDelta.y * 0.1f;
            else if (horizontal) horizontalNormalizedPosition -= data.scrollDelta.y * 0.1f;
        }
    }

    public abstract class LayoutGroup : UIBehaviour { }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
        public bool childForceExpandWidth = true;
        public bool childForceExpandHeight = true;
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }

        public FitMode horizontalFit;
        public FitMode verticalFit;

        /// <summary>No layout pass runs: nothing is drawn.</summary>
        public void SetLayoutHorizontal() { }

        /// <summary>No layout pass runs: nothing is drawn.</summary>
        public void SetLayoutVertical() { }
    }

    public class LayoutElement : UIBehaviour
    {
        public float minWidth = -1, minHeight = -1, preferredWidth = -1, preferredHeight = -1, flexibleWidth = -1;
    }

    /// <summary>No layout pass runs: nothing is drawn.</summary>
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }

        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }
}
