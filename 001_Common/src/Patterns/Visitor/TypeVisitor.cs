using System;
using System.Reflection;


namespace Common.Patterns.Visitor
{
    /// <summary>
    /// Attribute used to associate methods in the implementation of the TypeVisitor abstract
    /// class. When the TypeVisitor.Visit(Type type) virtual method is called it will search
    /// for a method in the implementing class that has this attribute applied <b>and</b>
    /// has the same Type in its property as the parameter passed.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = true)]
    public class TypeVisitorMethodAttribute : Attribute
    {
        /// <summary>
        /// Returns the Type that this visitor method gets invoked for.
        /// </summary>
        public TypeVisitorMethodAttribute(Type pType)
        {
            // AllowMultiple lets one method carry several attributes and so handle several types.
            this.Type = pType;
        }

        public Type Type
        {
            get;
            set;
        }
    }


    /// <summary>
    /// Base class for reflection based implementation of TypeVisitor design pattern. Methods inside of a concrete
    /// implementation of this class should be tagged with the TypeVisitorMethodAttribute with the appropriate type
    /// that they should accept.
    /// </summary>
    /// <typeparam name="CONCRETE_TYPE">The class that is a subclass from TypeVisitor that will be applying the TypeVisitor pattern.</typeparam>
    public abstract class TypeVisitor<CONCRETE_TYPE> where CONCRETE_TYPE: TypeVisitor<CONCRETE_TYPE>
    {
        /// <summary>
        /// Empty constructor with check for valid class setup
        /// </summary>
        protected TypeVisitor()
        {
            // Visit passes `this as CONCRETE_TYPE`, which would be null otherwise. Example: class
            // A : TypeVisitor<B>, where A is not a B, throws here.
            if (typeof(CONCRETE_TYPE).IsAssignableFrom(this.GetType()) == false)
            {
                throw new ArgumentException(
                    string.Format("The type {0} must be a subclass of the CONCRETE_TYPE {1} and TypeVisitor<{1}>",
                    GetType().AssemblyQualifiedName,
                    typeof(CONCRETE_TYPE).AssemblyQualifiedName));
            }
        }


        /// <summary>
        /// Virtual visit function that invokes the method associated with the given type
        /// through the TypeVisitorMethod attribute.
        /// </summary>
        /// <param name="pType"></param>
        protected virtual void Visit(Type pType)
        {
            // If TryInvoke finds no tagged method for pType, control falls through to
            // InvocationNotFound.
            if(TypeVisitorUtil<CONCRETE_TYPE>.TryInvoke(this as CONCRETE_TYPE, pType) == true)
            {
                return;
            }
            else
            {
                InvocationNotFound(pType);
            }
        }


        /// <summary>
        /// Throws by default. Override it to ignore or log types that have no handler.
        /// </summary>
        protected virtual void InvocationNotFound(Type pType)
        {
            throw new ArgumentException(
                string.Format("The type {0} has not been associated with an appropriate method via the TypeVisitorMethod attribute on class {1}",
                    pType == null ? "null" : pType.AssemblyQualifiedName,
                    typeof(CONCRETE_TYPE).AssemblyQualifiedName));
        }
    }
}
