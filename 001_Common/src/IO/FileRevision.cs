using System;
using System.Security.Cryptography;
using System.IO;
using System.Xml.Serialization;

namespace Common.IO
{
    [Serializable]
    public class FileRevision
    {
        private DateTime mTimestamp;
        private long mFileLength;

        protected internal FileRevision(string pFileName)
        {
            // A null name leaves the timestamp at default(DateTime) and the length at 0. For a
            // missing file, FileInfo.Length throws FileNotFoundException.
            if (pFileName != null)
            {
                mTimestamp = File.GetLastWriteTimeUtc(pFileName);
                // Marks the value as UTC, so revisions from machines in different time zones
                // compare on the same basis.
                mTimestamp = DateTime.SpecifyKind(mTimestamp, DateTimeKind.Utc);
                mFileLength = new FileInfo(pFileName).Length;
            }
        }

        protected internal FileRevision(Stream pStream)
        {
            if (pStream != null)
            {
                string aStreamName = GetStreamName(pStream);
                // Only a FileStream has a name to stamp. Other streams keep the default timestamp
                // and are compared on length alone.
                if (aStreamName != null)
                {
                    mTimestamp = File.GetLastWriteTimeUtc(aStreamName);
                    mTimestamp = DateTime.SpecifyKind(mTimestamp, DateTimeKind.Utc);
                }

                // Non-seekable streams throw NotSupportedException here.
                mFileLength = pStream.Length;
            }
        }

        protected internal FileRevision(DateTime pTimeStamp, long pFileLength)
        {
            mTimestamp = pTimeStamp;
            mFileLength = pFileLength;
        }

        protected static string GetStreamName(Stream pStream)
        {
            FileStream aStreamAsFS = pStream as FileStream;
            if (aStreamAsFS != null)
            {
                return aStreamAsFS.Name;
            }

            return null;
        }

        /// <summary>
        /// This is a virtual constructor--constructs an object of the FileRevision hierarchy.
        /// </summary>
        public virtual FileRevision ConstructSameKind(Stream pStream)
        {
            // The constructed type goes against the flyweight pattern, but is otherwise seems more correct to construct the 
            // file revision with the factory. Here we are forcing the TimeBased revision which is the default. 
            return FileRevisionFactory.Instance.ConstructRevision(pStream, FileRevisionFactory.RevisionTypeEnum.TimeBased);
        }

        /// <summary>
        /// Gets the timestamp of the cached item in GMT. This should be in the same time zone as the item being checked against
        /// assuming different machines are in different time zones.
        /// </summary>
        public virtual DateTime Timestamp
        {
            get
            {
                return mTimestamp;
            }
        }

        /// <summary>
        /// Gets the file length.
        /// </summary>
        public long FileLength
        {
            get
            {
                return mFileLength;
            }
        }

        /// <summary>
        /// XmlSerializer needs public read-write properties. Timestamp and FileLength are
        /// read-only, so these pairs exist for serialization only.
        /// </summary>
        [XmlAttribute("timestamp")]
        public DateTime _DO_NOT_USE_FOR_XML_SERIALIZATION_Timestamp
        {
            get
            {
                return mTimestamp;
            }
            set
            {
                mTimestamp = value;
            }
        }

        [XmlAttribute("file_length")]
        public long _DO_NOT_USE_FOR_XML_SERIALIZATION_FileLength
        {
            get
            {
                return mFileLength;
            }
            set
            {
                mFileLength = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether a depp compare of this revision and another should
        /// be performed (this should account for the actual underlying data being checked).
        /// </summary>
        public virtual bool DeepCompare(FileRevision pRhs)
        {
            return Compare(pRhs);
        }

        /// <summary>
        /// Gets a value indicating whether a shallow compare of this revision and another should
        /// be performed (this should account for the meta-data only, time stamps for instance).
        /// </summary>
        public virtual bool ShallowCompare(FileRevision pRhs)
        {
            return Compare(pRhs);
        }

        private bool Compare(FileRevision pRhs)
        {
            if (pRhs == null)
            {
                return false;
            }

            // Length is checked first because it is the cheaper mismatch.
            if (!FileLength.Equals(pRhs.FileLength))
            {
                return false;
            }

            // DateTime.Equals compares ticks only and ignores Kind.
            return Timestamp.Equals(pRhs.Timestamp);
        }

        /// <summary>
        /// Overrides Object.Equals.  Performs a shallow compare.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Compare(obj as FileRevision);
        }

        #region Implementation
        public override int GetHashCode()
        {
            // Built from the same two fields that Compare uses, so revisions that compare equal
            // hash alike.
            return Timestamp.GetHashCode() ^ FileLength.GetHashCode();
        }
        #endregion
    }

    [Serializable]
    public class DBRowRevision : FileRevision
    {
        public DBRowRevision()
            : base((string)null)
        {
        }

        public DBRowRevision(Stream pStream)
            : base((Stream)pStream)
        {
        }

        /// <summary>
        /// A row revision never matches another revision, so it always counts as changed.
        /// </summary>
        public override bool DeepCompare(FileRevision pRhs)
        {
            return false;
        }

        public override bool ShallowCompare(FileRevision pRhs)
        {
            return false;
        }

        public override DateTime Timestamp
        {
        	get
        	{ 
                // Returns the current local time on each read. No stored timestamp is involved.
                return DateTime.Now;
	        }
        }
    }
}
