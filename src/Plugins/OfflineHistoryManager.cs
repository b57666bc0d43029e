/*
 * Reads the first entry of a zip archive into memory as text and records the outcome in
 * ExtractionResult. Callers read that result together with ExtractedJsonString once the job ends.
 * Any exception, whether from the zip library or elsewhere, is reported as FileCorrupt.
 */
using System;
using System.IO;
using Briteto.ContentLibrary;
using System.IO.Compression;
using Ionic.Zip;

namespace Briteto.VELNETIX
{
    public class ThreadedJobExtractJsonString : ThreadedJob

    {

        private string zipFilePath;

        public string ExtractedJsonString { get; private set; }

        public ZipExtractionResult ExtractionResult { get; private set; }

        public enum ZipExtractionResult

        {

            None,

            Success,

            Failed,

            FileCorrupt

        }


        public ThreadedJobExtractJsonString(string zipFilePath)
            
        {

            this.zipFilePath = zipFilePath;

            // None marks a job that has not finished. ThreadFunction resets it at the start of
            // each run.
            ExtractionResult = ZipExtractionResult.None;
            
        }


        protected override void ThreadFunction()

        {
            try

            {

                ExtractionResult = ZipExtractionResult.None;

                ExtractedJsonString = null;

                using (Ionic.Zip.ZipFile zipFile = new Ionic.Zip.ZipFile(zipFilePath))

                {
                    using (System.IO.MemoryStream memoryStreamOfUnzippedFile = new System.IO.MemoryStream())

                    {
                        // Only the first entry is read; any other entries are ignored.
                        zipFile[0].Extract(memoryStreamOfUnzippedFile);

                        memoryStreamOfUnzippedFile.Flush();

                        // Extraction leaves the stream positioned at its end, so it is rewound for
                        // the reader to start at the first byte.
                        memoryStreamOfUnzippedFile.Position = 0;

                        using (System.IO.StreamReader streamReader = new System.IO.StreamReader(memoryStreamOfUnzippedFile))

                        {
                            ExtractedJsonString = streamReader.ReadToEnd();

                            ExtractionResult = ZipExtractionResult.Success;
                        }
                    }
                }

            }
            catch (Ionic.Zip.ZipException)

            {
                ExtractionResult = ZipExtractionResult.FileCorrupt;

            }
            catch (Exception)

            {
                ExtractionResult = ZipExtractionResult.FileCorrupt;

            }

            finally

            {
                // After a run, ExtractionResult is never left at None. A path that neither
                // succeeds nor throws is reported as Failed.
                if (ExtractionResult == ZipExtractionResult.None)

                {
                    ExtractionResult = ZipExtractionResult.Failed;

                }
            }

        }
    }
}
