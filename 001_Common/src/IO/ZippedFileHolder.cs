#region using
using System;
using System.Collections.Generic;

#endregion //using

namespace Common.IO
{
    /// <summary>
    /// Marked serializable, so the file name, the directory and the path list are all serialized.
    /// </summary>
    [Serializable]
    public class ZippedFileHolder
    {

        #region Member Variables
        private System.Collections.Generic.List<string> compressedFiles = new System.Collections.Generic.List<string>();
        private string lFileName;
        private string processedFilesDir;
        #endregion
        #region Public Methods
        /// <summary>
        /// A place for the compressed file's name
        /// </summary>
        public string OriginalFileName
        {
            get
            {
                return lFileName;
            }
            set
            {
                lFileName = value;
            }
        }

        /// <summary>
        /// A place to hold the directory where the skeleton file was stored
        /// </summary>
        public string DirectoryOfProcessedFile
        {
            get
            {
                return processedFilesDir;
            }
            set
            {
                processedFilesDir = value;
            }
        }

        /// <summary>
        /// Adds a file location to the list of files that were proccessed
        /// </summary>
        /// <param name="lFileLocation"></param>
        public void AddProccesedFileToList(string lFileLocation)
        {
            // Paths are kept in the order added, with no check for null or duplicates.
            compressedFiles.Add(lFileLocation);
        }

        /// <summary>
        /// Gets the list of proccessed file names.
        /// </summary>
        /// <returns></returns>
        public System.Collections.Generic.List<string> GetProccesedFileList()
        {
            // Returns the internal list itself, so a caller's changes alter this holder's
            // contents.
            return compressedFiles;
        }

        #endregion
    }
}
