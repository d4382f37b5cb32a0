/*
 * Overrides the base capability flags with constant true, so open-file, open-folder, save-file and
 * multiple-file selection are all reported as supported for standalone platforms.
 */
using UnityEngine;

namespace Crosstales.FB.Wrapper
{
    public abstract class BaseFileBrowserStandalone : Crosstales.FB.Wrapper.BaseFileBrowser
    {
        public override bool canOpenFile
        {
            get
            {
                return true;
            }
        }
        public override bool canOpenFolder
        {
            get
            {
                return true;
            }
        }
        public override bool canSaveFile
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Because this is constant, every class deriving from this one reports multiple-file
        /// selection as available unless it overrides the property again.
        /// </summary>
        public override bool canOpenMultipleFiles
        {
            get
            {
                return true;
            }
        }
    }
}
