using System;

namespace Common.Attributes
{
    /// <summary>
    /// Attribute that supports HandlerToTypeMapping,
    /// may be used to look up what "Handler" object (normally a 
    /// static class) is registered for the handling of objects
    /// of "MappedType"
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true, Inherited = false)]
    public class HandlerToTypeMappingAttribute : HandlerToTypeMappingBaseAttribute
    {
        /// <summary>
        /// The applicable form of the abstract base attribute. Several may be placed on one
        /// assembly, one for each handler and mapped type pair.
        /// </summary>
        public HandlerToTypeMappingAttribute()
        {
        }

        /// <summary>
        /// Create an instance of the attribute with "HandlerType"
        /// (usually a "class"), that handles "MappedType" objects
        /// </summary>
        /// <param name="pHandlerType"></param>
        /// <param name="pMappedType"></param>
        public HandlerToTypeMappingAttribute(Type pHandlerType, Type pMappedType)
            : base(pHandlerType, pMappedType)
        {
        }
    }

}
