/*
 * Creates FileRevision objects for streams, choosing the revision kind from the stream's type or
 * from an explicit RevisionTypeEnum. One shared factory is reached through Instance. A derived
 * factory can install itself with Construct and override the virtual ConstructRevision to change
 * what each kind produces.
 */
using System.Data.SqlClient;
using System.Threading;

namespace Common.IO
{
    //--------------------------------------------------------------------------------
    public class FileRevisionFactory
    {
        //--------------------------------------------------------------------------------
        public enum RevisionTypeEnum
        {
            TimeBased,
            DigestBased,
            DBRowRevision
        }
        
        /// <summary>
        /// Process-wide factory; it stays a plain FileRevisionFactory until a subclass replaces it.
        /// </summary>
        private static FileRevisionFactory sFactory = new FileRevisionFactory(); 

        //--------------------------------------------------------------------------------
        protected static void Construct(FileRevisionFactory pFactory)
        {
            // The swap is a single atomic exchange; callers that already fetched Instance keep the
            // factory they got.
            Interlocked.Exchange<FileRevisionFactory>(ref sFactory, pFactory);
        }

        //--------------------------------------------------------------------------------
        public static FileRevisionFactory Instance
        {
            get
            {
                return sFactory;
            }
        }

        //--------------------------------------------------------------------------------
        public FileRevision ConstructRevision(System.IO.Stream pStream)
        {
            // Streams from the SQL legacy store get a database row revision; every other stream
            // gets a digest-based one.
            if (pStream is Common.Data.Sql.SqlLegacyFileStream.SqlLegacyFileStream)
            {
                return this.ConstructRevision(pStream, RevisionTypeEnum.DBRowRevision);
            }
            return this.ConstructRevision(pStream, RevisionTypeEnum.DigestBased);
        }

        //--------------------------------------------------------------------------------
        public virtual FileRevision ConstructRevision(System.IO.Stream pStream, FileRevisionFactory.RevisionTypeEnum pType)
        {
            FileRevision retval = null;
            switch (pType)
            {
                case RevisionTypeEnum.TimeBased:
                    retval = new FileRevision(pStream);
                    break;
                case RevisionTypeEnum.DBRowRevision:
                    retval = new DBRowRevision(pStream);
                    break;
                case RevisionTypeEnum.DigestBased:
                // Any value outside the three named members also falls through to the digest-based
                // revision.
                default:
                    retval = new FileDigestRevision(pStream);
                    break;
            }
            
            return retval;
        }
    }
}
