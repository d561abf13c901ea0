/*
 * Swaps a label for an input field on a double click or a StartEditing call, and swaps back when
 * editing ends, raising OnNameChanged only when the entered text differs from the label.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A label that turns into an input field for editing; a double click also starts editing.
/// </summary>
public class EditableText : MonoBehaviour, IPointerClickHandler
{
    [SerializeField] private TextMeshProUGUI label;
    [SerializeField] private TMP_InputField inputField;

    public event Action<string> OnNameChanged;

    private void Awake()
    {
        // The listener is added once, so every end of an edit, whatever ended it, goes through
        // OnEndEdit.
        inputField.onEndEdit.AddListener(OnEndEdit);
    }

    public void SetText(string text)
    {
        label.text = text;
        inputField.text = text;
    }

    public void StartEditing()
    {
        // Refills the field from the label, so text from an earlier edit does not carry over.
        inputField.text = label.text;
        label.gameObject.SetActive(false);
        inputField.gameObject.SetActive(true);
        inputField.ActivateInputField();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.clickCount == 2)
        {
            StartEditing();
        }
    }

    private void OnEndEdit(string text)
    {
        inputField.gameObject.SetActive(false);
        label.gameObject.SetActive(true);
        // Unchanged text only restores the label and raises no event.
        if (text == label.text)
        {
            return;
        }
        label.text = text;
        OnNameChanged?.Invoke(text);
    }
}
