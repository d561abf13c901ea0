using System;
using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// Shows a message panel for three seconds; static calls reach every instance from its Awake to its
/// OnDestroy.
/// </summary>
public class NotificationController: MonoBehaviour
{
    [SerializeField] private GameObject _messagePanel;
    [SerializeField] private TextMeshProUGUI _messageTextMeshPro;
    
    private static Action<string> _setMessage;
    private Coroutine _showing;

    void Awake()
    {
        _setMessage += Show;
    }

    private void OnDestroy()
    {
        _setMessage -= Show;
    }

    public static void ShowMessage(string message)
    {
        _setMessage?.Invoke(message);
    }

    private void Show(string text)
    {
        // A new message stops the earlier one's timer, so the panel stays for three seconds after
        // the latest message.
        if (_showing != null)
            StopCoroutine(_showing);
        _showing = StartCoroutine(Showing(text));
    }

    IEnumerator Showing(string text)
    {
        _messagePanel.SetActive(true);
        _messageTextMeshPro.text = text;
        yield return new WaitForSeconds(3);
        _messagePanel.SetActive(false);
    }
}
