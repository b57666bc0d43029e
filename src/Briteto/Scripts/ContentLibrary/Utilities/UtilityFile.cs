/*
 * Reports whether an existing file cannot be opened exclusively for reading and writing. A file
 * that does not exist counts as not locked.
 */
using System.IO;

namespace Briteto.ContentLibrary
{
    public class UtilityFile
    {
        public static bool IsFileLocked(string filePath)
        {
			return IsFileLocked(new FileInfo(filePath));
        }

		public static bool IsFileLocked(FileInfo file)
		{
			if (file.Exists == true)
			{
				FileStream stream = null;
				try	
				{
					// FileShare.None fails with an IOException while another handle is open. Other
					// exceptions, such as access being denied, propagate to the caller.
					stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
				}
				catch (IOException)
				{
					return true;
				}
				finally
				{
					stream?.Close();
				}
			}
			return false;
		}
	}
}
