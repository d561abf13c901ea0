// Stand-in for TextMeshPro's TMPro namespace (text UI; draws nothing): TMP_Text, TextMeshProUGUI, TMP_InputField.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public abstract partial class TMP_Text : MaskableGraphic
    {
        [NonSerialized] Material _fontMaterial;

        public virtual string text { get; set; }
        public Material fontMaterial { get => _fontMaterial ??= new Material((Shader)null); set => _fontMaterial = value; }
        public bool enableWordWrapping { get; set; } = true;
    }

    public partial class TextMeshProUGUI : TMP_Text { }

    public partial class TMP_InputField : Selectable
    {
        public partial class SubmitEvent : UnityEvent<string> { }

        public partial class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] string _text = "";

        public SubmitEvent onEndEdit { get; set; } = new();
        public OnChangeEvent onValueChanged { get; set; } = new();
        public bool isFocused { get; private set; }

        public string text
        {
            get => _text;
            set
            {
                if (_text == (value ??= "")) return;
                _text = value;
                onValueChanged.Invoke(value);
            }
        }

        public void ActivateInputField() => isFocused = true;

        /// <summary>Ends the edit, as pressing Enter or losing focus does: onEndEdit is raised.</summary>
        public void DeactivateInputField()
        {
            isFocused = false;
            onEndEdit.Invoke(_text);
        }

        /// <summary>A press over another object ends the edit, as the event system's deselect does.</summary>
        private void Update()
        {
            if (isFocused && (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1)) && UnityEngine.EventSystems.EventSystem.PointerTarget != gameObject)
                DeactivateInputField();
        }

        private void OnDisable()
        {
            if (isFocused) DeactivateInputField();
        }
    }
}
