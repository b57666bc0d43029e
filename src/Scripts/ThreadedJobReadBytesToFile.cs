/*
 * Writes a byte array to a file path on a ThreadedJob worker, first waiting in 100 ms steps while
 * a file already at that path reports itself locked.
 */
using System.IO;
using System.Threading;

using Briteto.ContentLibrary;

namespace Briteto.VELNETIX
{
    public class ThreadedJobReadBytesToFile : ThreadedJob
    {
        byte[] byteArray;
        string  zipFilePath;

        public ThreadedJobReadBytesToFile(byte[] byteArray, string zipFilePath)
        {
            this.byteArray = byteArray;
            this.zipFilePath = zipFilePath;
        }

        protected override void ThreadFunction()
        {
            FileInfo file = new FileInfo(zipFilePath);
            // A missing file skips the wait, and WriteAllBytes then creates it.
            while (file.Exists && file.IsFileLocked())
            {
                Thread.Sleep(100);
            }

            File.WriteAllBytes(file.FullName, byteArray);
        }
    }
}
