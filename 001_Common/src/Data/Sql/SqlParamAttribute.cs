/*
 * Attribute for a method parameter that carries an optional SQL parameter name, an ignore flag and
 * the type of IParamFactory to use for it. The ParamFactory setter checks every type it is given,
 * including the ones the constructors set.
 */
using System;

namespace Common.Data.Sql
{
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)]
    public class SqlParamAttribute : Attribute
    {
        private Type mParamFactory;

        protected SqlParamAttribute(bool pIgnore)
        {
            Ignore = true;
            ParameterName = null;
            ParamFactory = typeof(NullParamFactory);
        }

        public SqlParamAttribute(string pParam)
        {
            Ignore = false;
            ParameterName = pParam;
            ParamFactory = typeof(DefaultParamFactory);
        }

        public SqlParamAttribute()
        {
            Ignore = false;
            ParameterName = null;
            ParamFactory = typeof(DefaultParamFactory);
        }

        public string ParameterName
        {
            get;
            set;
        }

        public Type ParamFactory
        {
            get
            {
                return mParamFactory;
            }
            set
            {
                // Three checks run in order. Null gives ArgumentNullException. A type not
                // assignable to IParamFactory, and then a type with no public parameterless
                // constructor, give ArgumentException. GetConstructor(Type.EmptyTypes) finds only
                // public instance constructors, so a type whose parameterless constructor is
                // private or protected fails the check.
                if (value == null)
                {
                    throw new ArgumentNullException("ParamFactory");
                }
                if (!typeof(IParamFactory).IsAssignableFrom(value))
                {
                    throw new ArgumentException(
                        string.Format("The type {0} does not implement {1}",
                            value.AssemblyQualifiedName, typeof(IParamFactory).AssemblyQualifiedName));
                }
                if (value.GetConstructor(Type.EmptyTypes) == null)
                {
                    throw new ArgumentException(
                        string.Format("The type {0} does not expose a public default constructor",
                            value.AssemblyQualifiedName));
                }
                mParamFactory = value;
            }
        }

        public bool Ignore
        {
            get;
            set;
        }
    }
}
