// Stand-in for Crosstales File Browser: the dialog is a device; it answers with the path the Player was given (`file PATH`).
using System;

namespace Crosstales.FB
{
    public partial struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public partial class FileBrowser
    {
        static FileBrowser instance;
        static readonly object gate = new object();

        public static string PlayerGivenPath { get; set; }

        public static FileBrowser Instance { get { lock (gate) return instance ?? (instance = new FileBrowser()); } }

        static string TakeGivenPath()
        {
            lock (gate)
            {
                string p = PlayerGivenPath;
                PlayerGivenPath = null;
                return string.IsNullOrEmpty(p) ? "" : p;
            }
        }

        /// <summary>
        /// No dialog is shown here, unlike in Crosstales' file browser: PlayerGivenPath is returned
        /// once and then cleared, and an empty string is returned when none is set.
        /// </summary>
        public string OpenSingleFile(string title, string directory, string defaultName, params ExtensionFilter[] extensions)
        {
            return TakeGivenPath();
        }
    }
}

namespace Crosstales.FB.Wrapper
{
    public abstract partial class BaseFileBrowser
    {
        public abstract bool canOpenFile { get; }
        public abstract bool canOpenFolder { get; }
        public abstract bool canSaveFile { get; }
        public abstract bool canOpenMultipleFiles { get; }
    }
}
