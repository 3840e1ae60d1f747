/*
 * A file revision that adds an MD5 digest of the file contents to the base revision data. Equality
 * and hashing take both the base fields and the digest into account. The digest is also exposed as
 * an XML attribute so that it survives XML serialization.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace Common.IO
{
    [Serializable]
    public class FileDigestRevision : FileRevision
    {
        private byte[] mFileDigest;

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor. It is hidden from editors,
        /// and the digest arrives later through the XML property.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public FileDigestRevision() : base((String)null) { }

        /// <summary>
        /// Hashes pStream with MD5 from its current position to its end, after the base constructor
        /// has run.
        /// </summary>
        protected internal FileDigestRevision (Stream pStream)
            : base(pStream)
        {
            using( HashAlgorithm lHashAlgorithm = new MD5CryptoServiceProvider() )
            {
                this.mFileDigest = lHashAlgorithm.ComputeHash(pStream);
            }
        }

        /// <summary>
        /// The base receives the timestamp and pStream.Length. The hash starts at the current
        /// position, so for a whole-file digest the stream must be at its start.
        /// </summary>
        protected internal FileDigestRevision (Stream pStream, DateTime pTimeStamp)
            : base(pTimeStamp, pStream.Length)
        {
            using( HashAlgorithm lHashAlgorithm = new MD5CryptoServiceProvider() )
            {
                this.mFileDigest = lHashAlgorithm.ComputeHash(pStream);
            }
        }

        /// <summary>
        /// Builds a digest-based revision of pStream through the factory, so the old and new
        /// revisions are of the same kind.
        /// </summary>
        public override FileRevision ConstructSameKind(Stream pStream)
        {
            return FileRevisionFactory.Instance.ConstructRevision(pStream, FileRevisionFactory.RevisionTypeEnum.DigestBased);
        }


        public virtual Byte[] Digest
        {
            get
            {
                return this.mFileDigest;
            }
        }
		
        /// <summary>
        /// Exposes the same array to XmlSerializer as the attribute digest; setting it replaces
        /// Digest.
        /// </summary>
        [XmlAttribute("digest")]
        public Byte[] _DO_NOT_USE_FOR_XML_SERIALIZATION_Digest
        {
            get
            {
                return this.mFileDigest;
            }
            set
            {
                this.mFileDigest = value;
            }
        }

    
		/// <summary>
		/// The base fields must match first. Against a revision with no digest, only the base
		/// comparison counts.
		/// </summary>
		public override bool DeepCompare(FileRevision pRhs)
		{
			if(base.DeepCompare(pRhs))
			{
				FileDigestRevision lRhsDigest = pRhs as FileDigestRevision;
				if(lRhsDigest != null)
				{
					return this.CompareToDigest(lRhsDigest);
				}
				else
				{
					return true;
				}
			}
			else
			{
				return false;
			}
		}
		
		/// <summary>
		/// Compares digests byte by byte. Two null digests are equal; one null digest or different
		/// lengths are not. Example: {1,2} against {1,3} fails at index 1.
		/// </summary>
		public bool CompareToDigest(FileDigestRevision pRhs)
		{
			if(pRhs == null)
			{
				return false;
			}
			else
			{
				Byte[] lRhsDigest = pRhs.Digest;
				Byte[] lLhsDigest = this.Digest;
		
				// if both null
				if(lLhsDigest == null && lRhsDigest == null)
				{
					return true;
				}
        
				// if Lhs null but not Rhs (note above test assures bigher both not null)
				if(lLhsDigest == null && lRhsDigest != null)
				{
					return false;
				}
        
				// if Rhs null but not Lhs (note above test assures bigher both not null)
				if(lLhsDigest != null && lRhsDigest == null)
				{
					return false;
				}
        
				// if lengths different
				if(lLhsDigest.Length != lRhsDigest.Length)
				{
					return false;
				}
        
				int lRhsLength = lRhsDigest.Length;
				for(int x = 0; x < lRhsLength; x++)
				{
					if(!lLhsDigest[x].Equals(lRhsDigest[x]))
					{
						return false;
					}
				}
        
				return true;
			}
		}


        public override bool Equals(object obj)
        {
            FileRevision lRhs = obj as FileRevision;
            if(lRhs == null)
            {
                return false;
            }
            else
            {
                return this.DeepCompare(lRhs);
            }
        }

        /// <summary>
        /// XORs all digest bytes together, then XORs in the base hash. For example, {0x0F, 0xF0}
        /// gives 0xFF before the base XOR. A null digest gives 0, with no base hash.
        /// </summary>
        public override int GetHashCode()
        {
            Byte[] lMyDigest = this.Digest;
            if(lMyDigest == null)
            {
                return 0;
            }
            else
            {
                int lLength = lMyDigest.Length;
                int lMyResult = 0;
                for(int x = 0; x < lLength; x++)
                {
                    lMyResult ^= lMyDigest[x];
                }

                return lMyResult ^ base.GetHashCode();
            }
        }
    }
}
