/*
 * Lets a FileInfo be checked for a lock by delegating to UtilityFile.IsFileLocked.
 */
using System.IO;
using Briteto.ContentLibrary;

namespace Briteto
{
    public static class FileInfoExtensions
    {
        public static bool IsFileLocked(this FileInfo file)
        {
            return UtilityFile.IsFileLocked(file);
        }
    }
}
