/*
 * Deletes a directory tree depth-first, resetting each file's attributes to Normal so read-only
 * files can be removed.
 */
using System.IO;

namespace xCapture.Core
{
    public static class DirectoryExtensions
    {
        public static void DeleteDirectory(this string target_dir)
        {
            // Directory.Delete does not delete read only files.
            // This method is a workaround.
            
            string[] files = Directory.GetFiles(target_dir);
            string[] dirs = Directory.GetDirectories(target_dir);

            foreach (string file in files)
            {
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
            }

            foreach (string dir in dirs)
            {
                DeleteDirectory(dir);
            }

            // A non-recursive delete works here because the loops above have already emptied this
            // directory; a missing path throws earlier, from GetFiles.
            Directory.Delete(target_dir, false);
        }
    }
}
