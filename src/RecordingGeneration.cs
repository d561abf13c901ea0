/*
 * Shows and hides a single loading panel on request, and keeps no state of its own.
 */
using UnityEngine;

public class RecordingGeneration:MonoBehaviour
{
    [SerializeField] private GameObject _viewLoadingPanel;

    public void OpenRecordingPanel()
    {
        _viewLoadingPanel.SetActive(true);
    }

    public void CloseRecordingPanel()
    {
        _viewLoadingPanel.SetActive(false);
    }
}
