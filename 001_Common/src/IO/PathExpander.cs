using System;
using System.IO;
using System.Reflection;

namespace Common.IO
{
    /// <summary>
    /// A helper class to expander a relative path into an absolute path
    /// </summary>
    public static class PathExpander
    {
        /// <summary>
        /// Replaces a leading dot of the path with the given absolute path.
        /// </summary>
        /// <param name="pPathToExpand"></param>
        /// <param name="pAbsolutePathToInsertForDot"></param>
        /// <exception cref="System.ArgumentNullException">Thrown when pPathToExpand is null or empty</exception>
        /// <returns>the expanded absolute path</returns>
        public static string ExpandRelativePath(string pPathToExpand,
            string pAbsolutePathToInsertForDot)
        {
            if ((pPathToExpand == null) || (pPathToExpand.Length <= 0))
            {
                throw new ArgumentNullException("pPathToExpand",
                    "Specified path to expand is null or empty");
            }

            string expandedPath;
            // Only the first character is replaced and no separator is added. With "C:\app",
            // "./conf" gives "C:\app/conf", ".conf" gives "C:\appconf" and "..\x" gives
            // "C:\app.\x".
            if (pPathToExpand[0].Equals('.'))
            {
                // A null base counts as empty in the concatenation, so ".\x" becomes "\x".
                expandedPath = pAbsolutePathToInsertForDot;
                expandedPath += pPathToExpand.Substring(1,
                                                    (pPathToExpand.Length - 1));
            }
            else
            {
                // Paths not starting with a dot, including absolute ones, are returned unchanged.
                expandedPath = pPathToExpand;
            }

            return expandedPath;
        }


        /// <summary>
        /// Expander that operates relative to the entry assembly.
        /// Please also consider ExpandRelativePath.
        /// </summary>
        /// <param name="pPathToExpand"></param>
        /// <returns></returns>
        public static string ExpandRelativePathToEntryAssemblyPath(string pPathToExpand)
        {
            // The base is the folder of the entry assembly file, not the current working
            // directory.
            FileInfo fileInfo = new FileInfo(Assembly.GetEntryAssembly().Location);
            return ExpandRelativePath(pPathToExpand, fileInfo.DirectoryName);
        }
    }
}
