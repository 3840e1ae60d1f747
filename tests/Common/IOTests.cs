/*
 * Tests stream types and file utilities inside a temporary folder that is made in the constructor
 * and deleted in Dispose. xUnit builds a new instance for each test, so each test gets its own
 * folder. The tests cover a COM stream over a stream wrapper, the Mifare and Desfire smart card
 * layouts, digest and time revisions, a legacy SQL file stream over a binary source, chunked zip
 * and unzip, and path expansion and creation.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Common.Data.Sql.SqlLegacyFileStream;
using Common.IO;
using Common.Utility.IO;
using Xunit;

namespace Tests.Common
{
    public class IOTests : IDisposable
    {
        /// <summary>
        /// The random suffix keeps the folders of separate tests apart.
        /// </summary>
        private readonly string mDir = Path.Combine(Path.GetTempPath(), "IOTests" + Guid.NewGuid().ToString("N"));

        public IOTests()
        {
            Directory.CreateDirectory(mDir);
        }

        public void Dispose()
        {
            Directory.Delete(mDir, true);
        }

        [Fact]
        public void ComStreamReadsAndWritesThroughStreamWrapper()
        {
            using (ComStream lStream = new ComStream(new StreamWrapper(new MemoryStream())))
            {
                lStream.Write(new byte[] { 1, 2, 3, 4, 5 }, 0, 5);
                Assert.Equal(5, lStream.Length);
                Assert.Equal(5, lStream.Position);
                lStream.Seek(1, SeekOrigin.Begin);
                byte[] lBuffer = new byte[10];
                // After seeking to 1, the read returns the 4 remaining bytes 2 to 5 and places
                // them from buffer offset 2.
                Assert.Equal(4, lStream.Read(lBuffer, 2, 10));
                Assert.Equal(new byte[] { 0, 0, 2, 3, 4, 5 }, lBuffer.Take(6));
                // This write, starting at buffer offset 1, is refused, while the earlier write
                // from offset 0 succeeded.
                Assert.Throws<NotSupportedException>(() => lStream.Write(lBuffer, 1, 2));
            }
        }

        [Fact]
        public void MifareStreamLayoutsBlocksAndPermissions()
        {
            MifareStream lStream = new MifareStream();
            // A 1K card gives a length of 16 sectors, and sector 15 holds 3 data blocks.
            lStream.SetSmartCardType(MifareCardType.Mifare1KCard);
            Assert.Equal(MifareCardType.Mifare1KCard, lStream.GetSmartCardType());
            Assert.Equal(16, lStream.Length);
            Assert.Equal(3, lStream.ReadSector(15).Blocks.Length);

            // Here the offset argument picks the sector and the count picks the block within it,
            // so the read returns the 2 bytes written to sector 2, block 1.
            lStream.Write(new byte[] { 7, 7 }, 2, 1);
            byte[] lRead = new byte[2];
            Assert.Equal(2, lStream.Read(lRead, 2, 1));
            Assert.Equal(new byte[] { 7, 7 }, lRead);
            lStream.WriteBlock(new byte[] { 9 }, 5, 0);
            Assert.Equal(new byte[] { 9 }, lStream.ReadBlock(5, 0).Data);
            // Sectors that have been written, here 2 and 5, are listed as available in sector
            // order.
            Assert.Equal(new[] { 2, 5 }, lStream.GetAvailableSectors().Select(s => s.No));

            // The negative entry is dropped and only 3 and 8 are kept.
            lStream.WritePermission(new[] { -1, 3, 8 }, true);
            Assert.Equal(new[] { 3, 8 }, lStream.GetPermission());

            // Switching to 4K rebuilds the layout with 40 sectors: the first 32 hold 3 data blocks
            // and the rest hold 15. The written data is gone, so no sector is available.
            lStream.SetSmartCardType(MifareCardType.Mifare4KCard);
            Assert.Equal(MifareCardType.Mifare4KCard, lStream.GetSmartCardType());
            Assert.Equal(40, lStream.Length);
            Assert.Equal(3, lStream.ReadSector(31).Blocks.Length);
            Assert.Equal(15, lStream.ReadSector(32).Blocks.Length);
            Assert.Empty(lStream.GetAvailableSectors());
        }

        [Fact]
        public void DesfireStreamDefaultAndBioscryptLayouts()
        {
            DesfireStream lStream = new DesfireStream();
            // The default layout has 3 applications numbered from 16027377 by index, so
            // application 2 is 16027379. File 0 has ID 1, and file 1 is 1024 bytes.
            lStream.SetSmartCardType(DesfireCardType.Desfire4KCard);
            Assert.Equal(DesfireCardType.Desfire4KCard, lStream.GetSmartCardType());
            Assert.Equal(3, lStream.Length);
            Assert.Equal(16027377 + 2, lStream.ReadDesfireApplication(2).No);
            Assert.Equal(1, lStream.GetFileID(0));
            Assert.Equal(1024, lStream.GetFileSize(1));

            // The offset argument picks the application, so writing at 2 makes application
            // 16027379 available.
            lStream.Write(new byte[] { 1, 2, 3 }, 2, 0);
            byte[] lRead = new byte[3];
            Assert.Equal(3, lStream.Read(lRead, 2, 0));
            Assert.Equal(new byte[] { 1, 2, 3 }, lRead);
            Assert.Equal(new[] { 16027379 }, lStream.GetAvailableDesfireAIDs().Select(a => a.No));
            // As with Mifare, the negative permission entry is dropped.
            lStream.WritePermission(new[] { 0, -1 }, true);
            Assert.Equal(new[] { 0 }, lStream.GetPermission());

            // The Bioscrypt layout replaces the default: a single application whose file 0 has ID
            // 4 and size 64. The permission is kept, and nothing is available.
            lStream.SetBioscryptApplications(0x5A, 4, 64);
            Assert.Equal(1, lStream.Length);
            Assert.Equal(new[] { 0 }, lStream.GetPermission());
            Assert.Equal(4, lStream.GetFileID(0));
            Assert.Equal(64, lStream.GetFileSize(0));
            Assert.Equal(64, lStream.ReadDesfireFile(0, 0).Data.Length);
            Assert.Empty(lStream.GetAvailableDesfireAIDs());
        }

        /// <summary>
        /// Writes the text into the test's folder and returns the full path.
        /// </summary>
        private string WriteFile(string pName, string pText)
        {
            string lPath = Path.Combine(mDir, pName);
            File.WriteAllText(lPath, pText);
            return lPath;
        }

        [Fact]
        public void FileRevisionFactoryMakesComparableRevisions()
        {
            FileRevision lFirst, lSame, lChanged;
            using (FileStream lStream = File.OpenRead(WriteFile("a.txt", "same bytes")))
            {
                lFirst = FileRevisionFactory.Instance.ConstructRevision(lStream);
                lStream.Position = 0;
                // The stream is rewound first so that both revisions read the same bytes from the
                // start.
                lSame = lFirst.ConstructSameKind(lStream);
            }
            using (FileStream lStream = File.OpenRead(WriteFile("b.txt", "other byte")))
            {
                lChanged = FileRevisionFactory.Instance.ConstructRevision(lStream);
            }
            Assert.IsType<FileDigestRevision>(lFirst);
            Assert.IsType<FileDigestRevision>(lSame);
            Assert.True(lFirst.DeepCompare(lSame));
            // Both files are 10 bytes long but differ in content, so a deep compare looks at more
            // than the length.
            Assert.False(lFirst.DeepCompare(lChanged));
            // FileLength follows the stream it was made from, here a 13-byte memory stream.
            Assert.Equal(13, FileRevisionFactory.Instance.ConstructRevision(new MemoryStream(new byte[13])).FileLength);

            FileRevision lTimed;
            using (FileStream lStream = File.OpenRead(WriteFile("c.txt", "timed")))
            {
                // A time-based revision takes its timestamp from the file's last write time in
                // UTC, and it does not shallow-compare equal to the digest revision of another
                // file.
                lTimed = FileRevisionFactory.Instance.ConstructRevision(lStream, FileRevisionFactory.RevisionTypeEnum.TimeBased);
            }
            Assert.Equal(File.GetLastWriteTimeUtc(Path.Combine(mDir, "c.txt")), lTimed.Timestamp);
            Assert.False(lTimed.ShallowCompare(lFirst));

            // Revisions travel as XML attributes; the digest kind has the constructor XmlSerializer needs.
            XmlSerializer lSerializer = new XmlSerializer(typeof(FileDigestRevision));
            StringWriter lXml = new StringWriter();
            lSerializer.Serialize(lXml, lFirst);
            FileDigestRevision lBack = (FileDigestRevision)lSerializer.Deserialize(new StringReader(lXml.ToString()));
            Assert.True(lBack.DeepCompare(lFirst));
            Assert.Equal(lFirst.Timestamp, lBack.Timestamp);
            // The length survives the round trip: 10, the byte count of "same bytes".
            Assert.Equal(10, lBack.FileLength);
        }

        // A binary source over a byte array, as a varbinary(max) column would be.
        private class ArraySource : IBinarySource
        {
            /// <summary>
            /// Write replaces mData with a new array, so the field always holds the current
            /// contents.
            /// </summary>
            public byte[] mData;
            public bool mClosed;
            public long Length { get { return mData.Length; } }
            public int Read(byte[] buffer, int offset, int count, long pStreamPosition)
            {
                // The count is clamped to the bytes left after the position and to zero past the
                // end; for example, 6 bytes at position 4 with count 4 gives 2.
                int lCount = (int)Math.Max(0, Math.Min(count, mData.Length - pStreamPosition));
                Array.Copy(mData, pStreamPosition, buffer, offset, lCount);
                return lCount;
            }
            public void Write(byte[] buffer, int offset, int count, long pStreamPosition)
            {
                // The new array is sized to cover position plus count, so writing 2 bytes at 6
                // into 6 bytes gives 8.
                byte[] lData = new byte[Math.Max(mData.Length, pStreamPosition + count)];
                mData.CopyTo(lData, 0);
                Array.Copy(buffer, offset, lData, pStreamPosition, count);
                mData = lData;
            }
            public void Close() { mClosed = true; }
            public bool Exists() { return true; }
        }

        [Fact]
        public void SqlLegacyFileStreamKeepsThePositionForTheSource()
        {
            ArraySource lSource = new ArraySource { mData = Encoding.ASCII.GetBytes("abcdef") };
            SqlLegacyFileStream lStream = new SqlLegacyFileStream(lSource);
            byte[] lBuffer = new byte[4];
            // The stream keeps the position and hands it to the source on each call: reads at 2
            // and 4 fill "cdef", and the read at 6 returns 0.
            lStream.Seek(2, SeekOrigin.Begin);
            Assert.Equal(2, lStream.Read(lBuffer, 0, 2));
            Assert.Equal(2, lStream.Read(lBuffer, 2, 2));
            Assert.Equal("cdef", Encoding.ASCII.GetString(lBuffer));
            Assert.Equal(0, lStream.Read(lBuffer, 0, 4));

            // Writing at the end appends through the source, so length and position become 8, and
            // seeking back 3 from 8 gives 5.
            lStream.Seek(0, SeekOrigin.End);
            lStream.Write(Encoding.ASCII.GetBytes("gh"), 0, 2);
            Assert.Equal(8, lStream.Length);
            Assert.Equal(8, lStream.Position);
            lStream.Seek(-3, SeekOrigin.Current);
            Assert.Equal(5, lStream.Position);
            Assert.Equal("abcdefgh", Encoding.ASCII.GetString(lSource.mData));
            Assert.Throws<NotSupportedException>(() => lStream.SetLength(1));

            // For this stream the factory makes a DBRowRevision, which is not deep-equal even to
            // itself.
            FileRevision lRevision = FileRevisionFactory.Instance.ConstructRevision(lStream);
            Assert.IsType<DBRowRevision>(lRevision);
            Assert.False(lRevision.DeepCompare(lRevision));
            // Closing the stream closes the source as well.
            lStream.Close();
            Assert.True(lSource.mClosed);
        }

        [Fact]
        public void FileZipUnzipRoundTripsAndCleansUp()
        {
            byte[] lBytes = Enumerable.Range(0, 5000).Select(i => (byte)(i % 251)).ToArray();
            string lPath = Path.Combine(mDir, "data.bin");
            File.WriteAllBytes(lPath, lBytes);
            FileZipUnzip lZip = new FileZipUnzip();
            // Even with a 128-byte chunk size, these 5000 bytes compress into a single piece file.
            lZip.ChunkSize = 128;
            ZippedFileHolder lHolder;
            // Compressing only reads the file, so a reader elsewhere that shares only reading
            // does not stop it.
            using (File.Open(lPath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                lHolder = lZip.CompressFile(lPath);
            }
            Assert.Equal("data.bin", lHolder.OriginalFileName);
            string lPiece = Assert.Single(lHolder.GetProccesedFileList());
            Assert.True(File.Exists(lPiece));
            // The pieces and the uncompressed copy lie in the folder named after the file, which
            // the test's folder holds and removes.
            string lFolder = Path.Combine(mDir, "data");
            Assert.Equal(lFolder, Path.GetDirectoryName(lPiece));

            // The source file is deleted first, so UnCompressFile must rebuild the data from the
            // holder's pieces alone.
            File.Delete(lPath);
            string lOut = lZip.UnCompressFile(lHolder);
            Assert.Equal(Path.Combine(lFolder, "data.bin"), lOut);
            Assert.Equal(lBytes, File.ReadAllBytes(lOut));
            // Cleaning deletes the pieces and reports true.
            Assert.True(lZip.CleanFileHolderResource(lHolder));
            Assert.False(File.Exists(lPiece));
            // A missing source file gives null instead of an exception.
            Assert.Null(lZip.CompressFile(Path.Combine(mDir, "missing.bin")));
        }

        // A program whose Main is: new EntryAssemblyRelativePath(args[0], true); run as the entry
        // assembly of an application domain of its own, beside the test's folder.
        private void RunEntryAssemblyRelativePathProgram(string pRelativePath)
        {
            // Save mode with mDir makes the assembly a file in the test's folder, so it can run as
            // an entry assembly.
            System.Reflection.Emit.AssemblyBuilder lBuilder = AppDomain.CurrentDomain.DefineDynamicAssembly(
                new System.Reflection.AssemblyName("MakesPath"), System.Reflection.Emit.AssemblyBuilderAccess.Save, mDir);
            System.Reflection.Emit.TypeBuilder lType = lBuilder.DefineDynamicModule("MakesPath", "MakesPath.exe").DefineType("Program");
            System.Reflection.Emit.MethodBuilder lMain = lType.DefineMethod("Main", System.Reflection.MethodAttributes.Static | System.Reflection.MethodAttributes.Public, typeof(void), new[] { typeof(string[]) });
            System.Reflection.Emit.ILGenerator lIL = lMain.GetILGenerator();
            // Loads args[0], pushes 1 for true, calls the constructor and discards the new object.
            lIL.Emit(System.Reflection.Emit.OpCodes.Ldarg_0);
            lIL.Emit(System.Reflection.Emit.OpCodes.Ldc_I4_0);
            lIL.Emit(System.Reflection.Emit.OpCodes.Ldelem_Ref);
            lIL.Emit(System.Reflection.Emit.OpCodes.Ldc_I4_1);
            lIL.Emit(System.Reflection.Emit.OpCodes.Newobj, typeof(EntryAssemblyRelativePath).GetConstructor(new[] { typeof(string), typeof(bool) }));
            lIL.Emit(System.Reflection.Emit.OpCodes.Pop);
            lIL.Emit(System.Reflection.Emit.OpCodes.Ret);
            lType.CreateType();
            lBuilder.SetEntryPoint(lMain);
            lBuilder.Save("MakesPath.exe");
            // The domain's base is the test's own folder so it can load the library, and it is
            // unloaded afterwards even if the program fails.
            AppDomain lDomain = AppDomain.CreateDomain("MakesPath", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            try
            {
                lDomain.ExecuteAssembly(Path.Combine(mDir, "MakesPath.exe"), new[] { pRelativePath });
            }
            finally
            {
                AppDomain.Unload(lDomain);
            }
        }

        [Fact]
        public void PathsExpandAndAreCreated()
        {
            // The folder "made" appears under mDir, the folder of the entry assembly, as checked
            // below.
            RunEntryAssemblyRelativePathProgram("./made");
            // A path starting with "./" is joined to the base with forward slashes, an absolute
            // path comes back unchanged, and an empty path throws ArgumentNullException.
            Assert.Equal("/base/x/y", PathExpander.ExpandRelativePath("./x/y", "/base"));
            Assert.Equal("/abs", PathExpander.ExpandRelativePath("/abs", "/base"));
            Assert.Throws<ArgumentNullException>(() => PathExpander.ExpandRelativePath("", "/base"));
            Assert.True(Directory.Exists(Path.Combine(mDir, "made")));

            string lTarget = Path.Combine(mDir, "a", "b", "c", "f.txt");
            // With -1 no folder is made and 0 is returned. With no second argument the three
            // missing folders a, b and c are made and counted, and a repeat returns 0 because they
            // already exist.
            Assert.Equal(0, PathUtil.EnsurePathExists(lTarget, -1));
            Assert.False(Directory.Exists(Path.Combine(mDir, "a")));
            Assert.Equal(3, PathUtil.EnsurePathExists(lTarget));
            Assert.True(Directory.Exists(Path.Combine(mDir, "a", "b", "c")));
            Assert.Equal(0, PathUtil.EnsurePathExists(lTarget));
            // For d/e, passing 0 makes nothing and returns 0, while passing 1 returns 2.
            Assert.Equal(0, PathUtil.EnsurePathExists(Path.Combine(mDir, "d", "e", "f.txt"), 0));
            Assert.False(Directory.Exists(Path.Combine(mDir, "d")));
            Assert.Equal(2, PathUtil.EnsurePathExists(Path.Combine(mDir, "d", "e", "f.txt"), 1));
        }
    }
}
