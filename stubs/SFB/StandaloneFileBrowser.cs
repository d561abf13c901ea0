// Stand-in for the StandaloneFileBrowser plugin: the chosen paths come from the host's next input line, not a native dialog.
using System;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public class StandaloneFileBrowser
    {
        /// <summary>Source of the answer line, set by the host.</summary>
        public static Func<string> ReadLine = () => Console.In.ReadLine();

        /// <summary>Paths separated by ';'; an empty line or the end of input cancels (empty array).</summary>
        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            string line = ReadLine();
            return string.IsNullOrEmpty(line) ? new string[0] : line.Split(';');
        }
    }
}
