using System;
using System.Security.Principal;

namespace Common.Security
{
    /// <summary>
    /// Account names behind well-known SIDs vary with the language of Windows. Comparing against
    /// these translated names avoids hard-coding them.
    /// </summary>
    public static class WindowsSecurityIdentifierTranslator
    {
        /// <summary>
        /// Translate a well known windows security id into a string.  This can then be used in service processing logic to compare against 
        /// the windows user that should be executing a particular method call.
        /// </summary>
        /// <param name="pSIDType">Well Known SID (typically will be WellKnownSidType.LocalSystemSid or WellKnownSidType.BuiltinAdministratorsSid)</param>
        /// <param name="pDomainSid">Base Domain SID.  Pass in null for local machine SIDs.
        /// Call DomainUtilities.GetCurrent().DomainSecurityId() to access the current machines base domain Security ID <see cref="Common.Security.DomainUtil"/></param>
        /// <returns>translated valua as a string</returns>
        public static string TranslateSecurityIdentifier(WellKnownSidType pSIDType, SecurityIdentifier pDomainSid)
        {
            // Domain-relative SID types need pDomainSid. The built-in types used by the properties
            // below accept null.
            SecurityIdentifier sidAccount = new SecurityIdentifier(pSIDType, pDomainSid);
            if (sidAccount == null)
                throw new ApplicationException(string.Format("Unable to access SIDType {0}, DomainSID {1}", pSIDType, pDomainSid));
            // Translate throws IdentityNotMappedException when the SID has no account on this
            // machine, rather than returning null.
            NTAccount ntAccountDesc = sidAccount.Translate(typeof(NTAccount)) as NTAccount;
            if (ntAccountDesc == null)
                throw new ApplicationException(string.Format("Unable to Translate SIDType {0}, DomainSID {1}", pSIDType, pDomainSid));
            // Value has the form "DOMAIN\Name", e.g. "NT AUTHORITY\SYSTEM". Each property read
            // translates again, because nothing is cached.
            return ntAccountDesc.Value;
        }

        /// <summary>
        /// Local Administrators Group SID
        /// </summary>
        public static string LocalAdministratorsGroup { get { return TranslateSecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null); } }

        /// <summary>
        /// Local SYSTEM account SID
        /// </summary>
        public static string LocalSystemAccount { get { return TranslateSecurityIdentifier(WellKnownSidType.LocalSystemSid, null); } }

        /// <summary>
        /// Everyone
        /// </summary>
        public static string Everyone { get { return TranslateSecurityIdentifier(WellKnownSidType.WorldSid, null); } }
    }
}
