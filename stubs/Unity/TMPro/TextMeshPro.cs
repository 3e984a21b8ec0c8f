// Stand-in for TextMeshPro (not its code): text labels, input fields and dropdowns keep their
// state and raise their events. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] string value = "";
        public virtual string text { get => value; set => this.value = value ?? ""; }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] string current = "";

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();

        public string text
        {
            get => current;
            // Text is stored as given. This stub has no character limit or content type, so
            // nothing is cut or filtered the way TextMeshPro's field does when those are set.
            set
            {
                value ??= "";
                if (current == value) return;
                current = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [Serializable]
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }

        [SerializeField] int selected;
        [SerializeField] List<OptionData> optionList = new List<OptionData>();

        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        public List<OptionData> options { get => optionList; set => optionList = value; }

        public int value
        {
            get => selected;
            set
            {
                int v = optionList.Count == 0 ? 0 : Math.Max(0, Math.Min(value, optionList.Count - 1));
                if (selected == v) return;
                selected = v;
                onValueChanged.Invoke(v);
            }
        }

        public void ClearOptions()
        {
            optionList.Clear();
            selected = 0;
        }

        public void AddOptions(List<string> newOptions) => optionList.AddRange(newOptions.Select(o => new OptionData(o)));
    }
}
