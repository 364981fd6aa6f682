using System;
using System.IO;

namespace Utils
{
    public class FileUtils
    {
        public static void DeleteDirectoryIfExists(String directoryPath)
        {
            if (Directory.Exists(directoryPath))
            {
                Directory.Delete(directoryPath, true);
            }
        }

        // Copies srcPath into dstPath recursively, merging with what is there (files are overwritten).
        public static void CopyDirectory(String srcPath, String dstPath)
        {
            Directory.CreateDirectory(dstPath);
            foreach (String file in Directory.GetFiles(srcPath))
            {
                File.Copy(file, Path.Combine(dstPath, Path.GetFileName(file)), true);
            }
            foreach (String directory in Directory.GetDirectories(srcPath))
            {
                CopyDirectory(directory, Path.Combine(dstPath, Path.GetFileName(directory)));
            }
        }
    }
}
