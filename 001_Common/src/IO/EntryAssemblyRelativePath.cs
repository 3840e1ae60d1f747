/*
 * Holds a path expanded relative to the entry assembly and, when asked, makes sure that directory
 * exists each time the path is set.
 */
namespace Common.IO
{
    public class EntryAssemblyRelativePath
    {
        private string mPath;
        bool mCreateIfNotExist;

        public EntryAssemblyRelativePath(string pRelativePath, bool pCreateIfNotExist)
        {
            // The flag must be set before Path, because the setter reads it.
            this.mCreateIfNotExist = pCreateIfNotExist;
            Path = pRelativePath;
        }

        /// <summary>
        /// Leaves Path null until it is assigned.
        /// </summary>
        public EntryAssemblyRelativePath(bool pCreateIfNotExist)
        {
            this.mCreateIfNotExist = pCreateIfNotExist;
        }

        public string Path
        {
            get { return mPath; }
            set 
            {
                mPath = PathExpander.ExpandRelativePathToEntryAssemblyPath(value);
                if (mCreateIfNotExist)
                {
                    if (!System.IO.Directory.Exists(mPath))
                    {
                        System.IO.Directory.CreateDirectory(mPath);
                    }
                }
            }
        }
    }
}
