using System.IO;

namespace Common.Utility.IO
{
    /// <summary>
    /// Creates the missing directories above a file path, parents first, and returns how many it
    /// created.
    /// </summary>
    public class PathUtil
    {
        /// <summary>
        /// Ensures that the directory for the path passed in, 
        /// actually exists.
        /// </summary>
        /// <param name="lTargetPath">File path/full file name for which 
        /// the directory has to be created if not existing</param>
        /// <param name="lCreateDepth">Sets the level up to which the path
        /// has to be created.</param>
        /// <returns>The number of Directories created.</returns>
        public static int EnsurePathExists(string lTargetPath, int? lCreateDepth)
        {
            // A negative depth returns 0 without touching the disk.
            if (lCreateDepth != null && lCreateDepth < 0)
            {
                return 0;
            }
            
            int lCreated = 0;

            // GetDirectoryName returns null at a root, which ends the recursion.
            string lDir = Path.GetDirectoryName(lTargetPath);
            if (lDir != null && !Directory.Exists(lDir))
            {
                // Parents are handled first. Example: for C:\a\b\f.txt with only C:\ present, this
                // returns 1 and the total is 2.
                lCreated += EnsurePathExists(lDir, lCreateDepth == null ? null : (int?)lCreateDepth - 1);
                // CreateDirectory would also build the parents left out by the depth, so lDir is
                // made only once its parent is there.
                string lParent = Path.GetDirectoryName(lDir);
                if (string.IsNullOrEmpty(lParent) || Directory.Exists(lParent))
                {
                    Directory.CreateDirectory(lDir);
                    lCreated++;
                }
            }

            return lCreated;
        }

        /// <summary>
        /// No depth limit.
        /// </summary>
        public static int EnsurePathExists(string lTargetPath)
        {
			return EnsurePathExists(lTargetPath, null);
        }
    }
}
