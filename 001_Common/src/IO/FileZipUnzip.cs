using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Common.IO
{
    /// <summary>
    /// Handles GZip Compression and Decompression of Files...  
    /// Also handles ensuring the temporary resources created by this class are cleaned up using the 
    /// ZippedFileHolder class...
    /// </summary>
    public class FileZipUnzip
    {
        /// <summary>
        /// Determines how many bytes are read/written in at a time when compressing a file
        /// and decompressing a file. Setting too small incurs HUGE performance penalty.
        /// Setting too large or using the default incurs HUGE memory penalty.  1 MB is a good size...
        /// </summary>
        private int lChunkSize = (1024*1024);
        /// <summary>
        /// There is no check on the value. Zero or a negative size breaks the buffer allocation or
        /// the read loops in both compress and uncompress.
        /// </summary>
        public int ChunkSize { get { return lChunkSize; } set { lChunkSize = value; } }

        /// <summary>
        /// This property controls the allowable file size the Zip/UnZip class can accept
        /// before it starts splitting the file to handle the huge memory overhead...
        /// Defaults to (1.5 GB)
        /// </summary>
        private int lReadChunk = (1024*1024*1024)+(512*1024*1024);

        /// <summary>
        /// Compresses an original file into a directory named after the file, saving each piece as
        /// [FILE_NAME][DATE_TIME]_[FILE_COUNT]
        /// </summary>
        /// <param name="lFileLocation">Location of the file on the filesystem to compress.</param>
        /// <returns>ZippedFileHolder class representing the complete ownership of the files that are created in the operation</returns>
        public ZippedFileHolder CompressFile(string lFileLocation)
        {
            ZippedFileHolder lFileHolder = new ZippedFileHolder();

            //Ensure the file exists...
            if (File.Exists(lFileLocation) == false)
            {
                // A missing source file returns null rather than throwing, so callers must check
                // for null.
                return null;
            }

            using (FileStream originalFile = new FileStream(lFileLocation, FileMode.Open, FileAccess.Read))
            {
                string OriginalFileNameWithoutExtension = Path.GetFileNameWithoutExtension(lFileLocation);
                string DateAndTime,NumberType, lCompressedFileOutputName, lCompressedFileDirPath;
                DirectoryInfo dirInfo;
                
                //This is to check whether the file size is too large and it therefore crashed the
                //Compression Stream FileBuffer...
                int bytesRead = 0, CurrentFileLength = 0, writtenBytes = 0;

                //Set up time and date string...
                DateAndTime = (DateTime.Now).ToString();
                // The current-culture date text is made filename-safe. For example "1/2/2024
                // 3:04:05 PM" becomes "1_2_2024_3_04_05_PM".
                DateAndTime = DateAndTime.Replace(" ", "_");
                DateAndTime = DateAndTime.Replace("/", "_");
                DateAndTime = DateAndTime.Replace(":", "_");

                //initialize current chunk file...
                NumberType = "1";

                // The pieces go in a subfolder named after the file without its extension, beside
                // the source file. Create does nothing if the folder already exists.
                lCompressedFileDirPath = Path.Combine(Path.GetDirectoryName(lFileLocation), OriginalFileNameWithoutExtension);
                dirInfo = new DirectoryInfo(lCompressedFileDirPath);
                dirInfo.Create();

                //Save the DirectoryOfProcessedFile in the lFileHolder...
                //This is so that the 1 bit copy file is created in the correct file.
                lFileHolder.DirectoryOfProcessedFile = lCompressedFileDirPath;

                //Save the file name so that the operation can be reversed...
                lFileHolder.OriginalFileName = Path.GetFileName(lFileLocation);

                //Start at the first file piece...
                lCompressedFileOutputName = Path.Combine(lCompressedFileDirPath, OriginalFileNameWithoutExtension + DateAndTime + "_" + NumberType);

                //sets the allocated byte buffer size...
                byte[] FileBuffer = new byte[ChunkSize];
                bytesRead = 0;
                CurrentFileLength = 0;
                FileStream processedFile = File.Create(lCompressedFileOutputName);
                GZipStream compressionStream = new GZipStream(processedFile, CompressionMode.Compress);

                try
                {
                    while ((bytesRead = originalFile.Read(FileBuffer, 0, FileBuffer.Length)) != 0)
                    {
                        //Current FileSize is getting larger, GoTo the next section of the file...
                        if (CurrentFileLength > lReadChunk)
                        {
                            //advance current 1 bit file...
                            compressionStream.Dispose();
                            // The gzip stream must be disposed before the file stream so its
                            // trailer is flushed into the finished piece.
                            processedFile.Dispose();

                            //Add the file to the list...
                            lFileHolder.AddProccesedFileToList(lCompressedFileOutputName);
                            
                            //Advance to the next part of the file...
                            NumberType = Convert.ToString(Convert.ToInt32(NumberType) + 1);

                            //Increment to next pseudo file...
                            lCompressedFileOutputName = Path.Combine(lCompressedFileDirPath, OriginalFileNameWithoutExtension + DateAndTime + "_" + NumberType);
                            processedFile = File.Create(lCompressedFileOutputName);
                            compressionStream = new GZipStream(processedFile, CompressionMode.Compress);
                            CurrentFileLength = 0;
                        }
                        //write bytes to zipped file...
                        compressionStream.Write(FileBuffer, 0, bytesRead);
                        // This counts uncompressed bytes read, not the compressed bytes written to
                        // disk.
                        CurrentFileLength += bytesRead;
                    }

                    //Save the processed file to the list...
                    lFileHolder.AddProccesedFileToList(lCompressedFileOutputName);

                }
                catch (Exception)
                {
                    // A failed read or write reaches the caller, not a holder missing pieces.
                    throw;
                }
                finally
                {
                    //Cleanup...
                    if (compressionStream != null)
                        compressionStream.Dispose();
                    if (processedFile != null)
                        processedFile.Dispose();
                }
            }
            return lFileHolder;
        }


        public string UnCompressFile(ZippedFileHolder FileInfo)
        {
            List<string> FileList = FileInfo.GetProccesedFileList();

            //Create the file...
            string unZippedFileOutputPath = Path.Combine(FileInfo.DirectoryOfProcessedFile, FileInfo.OriginalFileName);
            // File.Create overwrites any existing file at that path.
            FileStream decompressedFileStream = File.Create(unZippedFileOutputPath);

            // set the size of byte array
            byte[] dataBuffer = new byte[ChunkSize];
            int bytesRead = 0;

            //Read through each file of the chunked ZippedFile...
            try
            {
                foreach (string str in FileList)
                {
                    using (FileStream fsIn = new FileStream(str, FileMode.Open, FileAccess.Read))
                    {
                        using (GZipStream gsComp = new GZipStream(fsIn, CompressionMode.Decompress))
                        {
                            while ((bytesRead = gsComp.Read(dataBuffer, 0, ChunkSize)) != 0)
                            {
                                //write the decompressed output...
                                decompressedFileStream.Write(dataBuffer, 0, bytesRead);
                            }
                        }
                    }
                }
            }
            finally
            {
                // Closed also when reading a piece fails.
                decompressedFileStream.Close();
            }

            //Return the path
            return unZippedFileOutputPath;
        }

        /// <summary>
        /// Must be called after the caller has finished using the files created. Deletes the temporary files.
        /// </summary>
        /// <param name="ZippedObj">The holder of the files to delete.</param>
        /// <returns>True once the files have been deleted.</returns>
        public bool CleanFileHolderResource(ZippedFileHolder ZippedObj)
        {
            if (ZippedObj == null)
                return true;

            List<string> FileList = ZippedObj.GetProccesedFileList();
            try
            {
                foreach (string TempNumberFile in FileList)
                {
                    // File.Delete does not throw for a file that is already gone. Other failures
                    // stop the loop, so later pieces stay on disk.
                    File.Delete(TempNumberFile);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("FileZipUnzip::CleanFileHolderResource, exception cleaning up resources: ", ex);
            }

            return true;
        }
    }
}
