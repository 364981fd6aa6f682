/*
 * File-system path helpers that log failures through LogUtils: the existence check turns errors
 * into false, while directory creation logs and rethrows.
 */
using System;
using System.IO;

namespace Utils
{
    public class PathUtils
    {
        /// <summary>
        /// Folds Path.Combine over the parts, so ("a", "b", "c") gives a\b\c on Windows; a rooted
        /// later part discards everything before it.
        /// </summary>
        public static String JoinPaths(params String[] paths)
        {
            if (paths.Length == 0)
            {
                return "";
            }
            if (paths.Length == 1)
            {
                return paths[0];
            }
            String path = paths[0];
            for (Int32 i = 1; i < paths.Length; i++)
            {
                path = Path.Combine(path, paths[i]);
            }
            return path;
        }

        public static Boolean DoesDirectoryExist(String directoryPath)
        {
            try
            {
                return new DirectoryInfo(directoryPath).Exists;
            }
            catch (Exception error)
            {
                LogUtils.LogException(error);
                return false;
            }
        }

        /// <summary>
        /// Creates every missing parent directory of filePath and does nothing if it already
        /// exists; a path with no directory part makes DirectoryInfo throw, which is logged and
        /// rethrown.
        /// </summary>
        public static void MaybeCreateDirectoryForFile(String filePath)
        {
            try
            {
                DirectoryInfo parentDirectory = new DirectoryInfo(Path.GetDirectoryName(filePath));
                parentDirectory.Create();
            }
            catch (Exception error)
            {
                LogUtils.LogError($"Failed to create directory for file: {filePath}", error);
                throw;
            }
        }
    }
}
