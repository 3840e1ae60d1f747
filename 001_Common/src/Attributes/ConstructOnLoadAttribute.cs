using System;
using System.Reflection;

namespace Common.Attributes
{
    /// <summary>
    /// Custom Attribute that tells the system to create an instance of 
    /// an object of "Type" Type when an Assembly is loaded.  This is 
    /// useful for objects to be registered with the runtime environment
    /// for callback or injection, defines a simple means of registering
    /// an object via a mechanism other than simply creating instances 
    /// of an object in static initialziers.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true, Inherited = false)]
    public class ConstructOnLoadAttribute : Attribute
    {
        /// <summary>
        /// The instance cache lives in this attribute object. GetCustomAttributes returns new
        /// attribute objects on each call, so the cache holds only across calls on the same object.
        /// </summary>
        private Type mType;
        private object mInstance;
        private bool mSingleton = true;

        public ConstructOnLoadAttribute()
        {
        }

        public ConstructOnLoadAttribute(Type pType)
        {
            mType = pType;
        }

        public Type Type
        {
            get { return mType; }
            set { mType = value; }
        }

        public bool Singleton
        {
            get { return mSingleton; }
            set { mSingleton = value; }
        }

        /// <summary>
        /// Calls a constructor of Type, public or not, that matches pParms. With Singleton true
        /// (the default), later calls return the first instance and ignore pParms.
        /// </summary>
        public object CreateInstance( object[] pParms )
        {
            const BindingFlags cCreateFlags =
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.CreateInstance;

            // When Singleton is false, every call creates a new instance and nothing is cached.
            if (!Singleton)
                return Type.InvokeMember(null, cCreateFlags, null, null, pParms);

            //
            // Only invoke the constructor one time, if Singleton is true
            //
            if (mInstance == null)
            {
                mInstance = Type.InvokeMember(null,
                                              cCreateFlags, 
                                              null,
                                              null, 
                                              pParms);
            }

            return mInstance;
        }

    }
}
