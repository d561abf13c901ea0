/*
 * Record starts playback with recording on, unless recording or playback is already running or no
 * computed path exists, in which case it shows a notice. When the player raises OnPlaybackEnabled
 * with true during recording, recording stops. Each switch toggles capture, opens or closes the
 * panel and raises OnRecordingEnable.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The record button plays the current version with frame capture on and the recording panel
/// open, until the playback ends.
/// </summary>
public class RecorderController : MonoBehaviour
{
    [SerializeField] private Button _recordButton;
    [SerializeField] private VideoPlayer _videoPlayer;
    [SerializeField] private VideoRecorder _videoRecorder;
    [SerializeField] private RecordingGeneration _recordingGeneration;

    public static bool IsRecording { get; internal set; }

    public event Action<bool> OnRecordingEnable;

    private void Awake()
    {
        _recordButton.onClick.AddListener(Record);
        _videoPlayer.OnPlaybackEnabled += ended =>
        {
            // Only a true argument during a recording ends it; other calls leave recording as it
            // is.
            if (ended && IsRecording)
                SetRecording(false);
        };
    }

    private void Record()
    {
        if (IsRecording || _videoPlayer.IsPlaying)
            return;
        if (!_videoPlayer.HasPath)
        {
            NotificationController.ShowMessage("There is no computed version to record");
            return;
        }
        // Switched on before Play, so capture is ready when playback starts.
        SetRecording(true);
        _videoPlayer.Play();
    }

    private void SetRecording(bool enable)
    {
        _videoRecorder.SwitchRecorder(enable);
        if (enable)
            _recordingGeneration.OpenRecordingPanel();
        else
            _recordingGeneration.CloseRecordingPanel();
        OnRecordingEnable?.Invoke(enable);
    }
}
