using System;

namespace Common.Attributes
{
    /// <summary>
    /// Base Attribute to support HandlerToTypeMapping,
    /// may be used to look up what "Handler" object (normally a 
    /// static class) is registered for the handling of objects
    /// of "MappedType"
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true, Inherited = false)]
    public abstract class HandlerToTypeMappingBaseAttribute : Attribute
    {
        /// <summary>
        /// Both types stay null when the parameterless constructor is used and the named properties
        /// are not set where the attribute is applied.
        /// </summary>
        private Type mHandlerType = null;
        private Type mMappedType = null;

        /// <summary>
        /// Lets derived attributes be applied with named arguments only, such as HandlerType = ...,
        /// MappedType = ....
        /// </summary>
        public HandlerToTypeMappingBaseAttribute()
        {
        }

        /// <summary>
        /// Create an instance of the attribute with "HandlerType"
        /// (usually a "class"), that handles "MappedType" objects
        /// </summary>
        /// <param name="pHandlerType"></param>
        /// <param name="pMappedType"></param>
        public HandlerToTypeMappingBaseAttribute(Type pHandlerType, Type pMappedType)
        {
            // The pair is stored as given; nothing checks that the handler type can actually
            // handle the mapped type.
            mHandlerType = pHandlerType;
            mMappedType = pMappedType;
        }

        /// <summary>
        /// "Handler Class" that handles "MappedType" Objects
        /// </summary>
        public Type HandlerType
        {
            get { return mHandlerType; }
            set { mHandlerType = value; }
        }

        /// <summary>
        /// The Type that is handled by "HandlerType"
        /// </summary>
        public Type MappedType
        {
            get { return mMappedType; }
            set { mMappedType = value; }
        }
    }
}
