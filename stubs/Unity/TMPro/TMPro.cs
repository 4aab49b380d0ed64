// Stand-in for TextMeshPro (TMPro): text, input field and dropdown components with their state as plain data.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        public string text = "";
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        public UnityEvent<string> onValueChanged = new UnityEvent<string>();
        public UnityEvent<string> onEndEdit = new UnityEvent<string>();
        [SerializeField] private string current = "";
        private Graphic placeholderGraphic;

        public string text
        {
            get { return current; }
            set
            {
                string next = value ?? "";
                if (next == current)
                {
                    return;
                }
                current = next;
                onValueChanged.Invoke(current);
            }
        }

        // The placeholder text object, made on first use as a child when the scene gave none.
        public Graphic placeholder
        {
            // Real TMP_InputField returns null here when no placeholder is assigned.
            get
            {
                if (placeholderGraphic == null)
                {
                    GameObject child = new GameObject("Placeholder");
                    child.transform.SetParent(transform, false);
                    placeholderGraphic = child.AddComponent<TextMeshProUGUI>();
                }
                return placeholderGraphic;
            }
            set { placeholderGraphic = value; }
        }

        public void ActivateInputField()
        {
            Select();
        }
    }

    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;

            public OptionData(string text)
            {
                this.text = text;
            }
        }

        public List<OptionData> options = new List<OptionData>();
        /// <summary>
        /// This is a plain field here, so assigning it neither clamps it nor raises a change event.
        /// In TMP, value is a property that clamps to the options and invokes onValueChanged.
        /// </summary>
        public int value;

        public void ClearOptions()
        {
            options.Clear();
            value = 0;
        }

        public void RefreshShownValue()
        {
            value = Mathf.Clamp(value, 0, Mathf.Max(0, options.Count - 1));
        }
    }
}
