/*
 * Opens a multi-select file dialog from the import button and hands each chosen path to a parser
 * picked by its extension. Each parser does all its work in its constructor, so creating one is
 * the whole call. Results reach listeners through the parsers' static events.
 */
using System;
using System.IO;
using SFB;
using UnityEngine;
using UnityEngine.UI;

public class FileManager : MonoBehaviour
{
    [SerializeField] private Button importButton;
    
    public const int ModeCount = 4;
    /// <summary>
    /// Raised once per dialog that returns at least one path, before any of those paths is parsed.
    /// </summary>
    public static Action FileIsLoaded { get; set; }
    
    private void Awake()
    {
        importButton.onClick.AddListener(() => OpenFiles());
    }

    public void OpenFiles(KMLDataMode mode = KMLDataMode.None)
    {
        var extensions = new[] {
            new ExtensionFilter("GPS Files", "gpx", "kml", "kmz"),
            new ExtensionFilter("GPX Files", "gpx"),
            new ExtensionFilter("KML/KMZ Files", "kml", "kmz"),
            new ExtensionFilter("All Files", "*")
        };

        string[] paths = StandaloneFileBrowser.OpenFilePanel("Open files", "", extensions, true);

        if (paths.Length > 0)
        {
            FileIsLoaded?.Invoke();
            foreach (var path in paths)
            {
                // Empty entries in the returned array are skipped.
                if (!string.IsNullOrEmpty(path))
                {
                    ParseFileByExtension(path);
                }
            }
        }
    }
    
    private void ParseFileByExtension(string filePath)
    {
        // Lowercased so that ".GPX" and ".gpx" select the same case.
        string extension = Path.GetExtension(filePath).ToLower();

        switch (extension)
        {
            case ".gpx":
                new GPXParser(filePath);
                break;
            case ".kml":
                new KMLParser(filePath);
                break;
            case ".kmz":
                new KMZParser(filePath);
                break;
            // Any other extension, including files picked through the "All Files" filter, is only
            // logged.
            default:
                Debug.LogError("Unsupported file format: " + extension);
                break;
        }
    }
}
