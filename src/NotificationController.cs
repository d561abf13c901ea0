using System;
using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// Shows a message panel for three seconds; static calls reach every instance whose Awake has run.
/// </summary>
public class NotificationController: MonoBehaviour
{
    [SerializeField] private GameObject _messagePanel;
    [SerializeField] private TextMeshProUGUI _messageTextMeshPro;
    
    private static Action<string> _setMessage;

    void Awake()
    {
        // Each instance adds a handler that is never removed, so destroyed instances stay
        // subscribed.
        _setMessage += (text) => StartCoroutine(Showing(text));
    }

    public static void ShowMessage(string message)
    {
        _setMessage?.Invoke(message);
    }

    IEnumerator Showing(string text)
    {
        _messagePanel.SetActive(true);
        _messageTextMeshPro.text = text;
        // Messages overlap: an earlier coroutine can hide the panel while a later message is still
        // showing.
        yield return new WaitForSeconds(3);
        _messagePanel.SetActive(false);
    }
}
