using System;

namespace Common.Security
{
    /// <summary>
    /// Provides an object wrapper for string session keys to ensure
    /// that sessionkeys are not displayed via log messages or
    /// emergency logging to the console or to Event logs.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class SessionKey<T>
    {
        private T mSessionKey;

        public SessionKey( T pSessionKey )
        {
            mSessionKey = pSessionKey;
        }

        /// <summary>
        /// Compares the wrapped key with another SessionKey's key, or else with obj.ToString(), so
        /// a plain string equal to the key matches.
        /// </summary>
        public override bool Equals(object obj)
        {
            if ((obj == null) || (mSessionKey == null))
                return false;

            SessionKey<T> aOther = obj as SessionKey<T>;
            if (aOther != null)
                return mSessionKey.Equals(aOther.mSessionKey);

            string aString = obj.ToString();

            return mSessionKey.Equals(aString);
        }

        public virtual T Value
        {
            get { return mSessionKey; }
        }

        public override int GetHashCode()
        {
 	        return mSessionKey.GetHashCode();
        }

        public override string  ToString()
        {
            // Masked, so a key that reaches a log message stays hidden; Value holds the real key.
            return ToPublicString();
        }

        /// <summary>
        /// ToString method that will turn sessionkey into a masked value
        /// </summary>
        /// <returns></returns>
        public virtual string ToPublicString()
        {
            // Always "*", whatever the key, so even the key's length stays hidden.
            return "*";
        }
    }
}
