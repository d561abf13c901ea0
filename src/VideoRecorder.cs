using System;
using System.IO;
using UnityEngine;

/// <summary>
/// While recording, captures one frame per update, except while tiles load, into a new folder
/// under Recordings in the data path.
/// </summary>
public class VideoRecorder : MonoBehaviour
{
    private string _folder;
    private int _frame;

    public void SwitchRecorder(bool enable)
    {
        RecorderController.IsRecording = enable;
        if (!enable)
            return;
        _folder = Path.Combine(Application.persistentDataPath, "Recordings", DateTime.Now.ToString("yyyyMMdd_HHmmss_fff"));
        Directory.CreateDirectory(_folder);
        _frame = 0;
    }

    private void Update()
    {
        if (RecorderController.IsRecording && !MonitorState.IsTilesLoading)
            ScreenCapture.CaptureScreenshot(Path.Combine(_folder, $"frame_{++_frame:D5}.png"));
    }
}
