using System.Collections.Generic;

/// <summary>
/// Loaded files and searched routes by name.
/// </summary>
public static class RoutesInfo
{
    public static Dictionary<string, FileData> FileData = new();
}
