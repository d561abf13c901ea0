/*
 * Unpacks a KMZ archive into a fresh folder under the temporary cache, finds its main KML file and
 * parses it with KMLParser, then deletes the folder. KMLParser runs inside this constructor, so
 * the FileData it raises is keyed by the inner KML file's name, not the archive's.
 */
using System;
using System.IO;
using System.IO.Compression;
using UnityEngine;

public class KMZParser
{
    private readonly string _fileName;
    private readonly string _tempDir;
    
    public KMZParser(string path)
    {
        _fileName = Path.GetFileName(path);
        // A new GUID for each archive keeps repeated or concurrent extractions in separate
        // folders.
        _tempDir = Path.Combine(Application.temporaryCachePath, Guid.NewGuid().ToString());

        Directory.CreateDirectory(_tempDir);

        // Any failure during extraction or parsing is logged with the archive name. The finally
        // block removes the folder in every case.
        try
        {
            ZipFile.ExtractToDirectory(path, _tempDir);

            var kmlFile = FindMainKmlFile(_tempDir);

            if (!string.IsNullOrEmpty(kmlFile))
            {
                new KMLParser(kmlFile);
            }
            else
            {
                Debug.LogError($"Main KML file not found in KMZ archive: {_fileName}");
            }
        }
        catch (Exception ex)
        {
            Debug.LogError($"Failed to parse KMZ file {_fileName}: {ex.Message}");
        }
        finally
        {
            CleanupTempFiles();
        }
    }

    private string FindMainKmlFile(string directory)
    {
        // doc.kml at the archive root is preferred. Otherwise the first .kml file anywhere below,
        // in the order Directory.GetFiles returns, is used, and null is returned if there is none.
        string mainKml = Path.Combine(directory, "doc.kml");

        if (File.Exists(mainKml))
        {
            return mainKml;
        }

        var foundKmls = Directory.GetFiles(directory, "*.kml", SearchOption.AllDirectories);

        if (foundKmls.Length == 0)
        {
            return null;
        }
        
        return foundKmls[0];
    }

    /// <summary>
    /// Deletes the folder recursively. A failure here is only logged as a warning, so it cannot
    /// replace the outcome of the parse.
    /// </summary>
    private void CleanupTempFiles()
    {
        try
        {
            if (Directory.Exists(_tempDir))
            {
                Directory.Delete(_tempDir, true);
            }
        }
        catch (Exception ex)
        {
            Debug.LogWarning($"Failed to clean up temp files: {ex.Message}");
        }
    }
}
