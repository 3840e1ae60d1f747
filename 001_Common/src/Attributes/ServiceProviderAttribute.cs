using System;

namespace Common.Attributes
{
    /// <summary>
    /// Attribute that decorates a class which provides IO Services.
    /// </summary>
    [AttributeUsage( AttributeTargets.Class, AllowMultiple=false, Inherited=false)]
    public class ServiceProviderAttribute : Attribute
    {
        private string mName;

        /// <summary>
        /// At most one per class, and not inherited, so a derived class needs its own. The name is
        /// stored without checks.
        /// </summary>
        public ServiceProviderAttribute( string pName )
        {
            mName = pName;
        }

        public string Name
        {
            get { return mName; }
            set { mName = value; }
        }
    }

}
