/*
 * Reads attributes of type ATTR_TYPE from types, properties and other reflection members. The
 * Type- and property-based methods return arrays and pass pInherit through. The
 * ICustomAttributeProvider methods look only at attributes declared directly on the member,
 * because they pass inherit as false. The generic overloads supply typeof(TYPE) to the Type-based
 * versions.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Common.Attributes
{
    // Helper class for Attribute declaration

    public static class AttributeHelper<ATTR_TYPE> where ATTR_TYPE : Attribute
    {
        public static ATTR_TYPE[] GetCustomAttributes(Type pType, Boolean pInherit)
        {
            return pType.GetCustomAttributes(typeof(ATTR_TYPE), pInherit) as ATTR_TYPE[];
        }

        public static ATTR_TYPE[] GetCustomAttributes<TYPE>(Boolean pInherit)
        {
            return AttributeHelper<ATTR_TYPE>.GetCustomAttributes(typeof(TYPE), pInherit);
        }

        public static ATTR_TYPE[] GetPropertyCustomAttributes(Type pType, String pPropertyName, Boolean pInherit)
        {
            // GetProperty by name finds only public properties, so a missing or non-public name
            // ends in ArgumentException rather than an empty array.
            PropertyInfo prop = pType.GetProperty(pPropertyName);
            if (prop == null)
            {
                throw new ArgumentException(
                    string.Format("Property {0} of Type {1} does not exist",pPropertyName,pType.AssemblyQualifiedName));
            }
            return prop.GetCustomAttributes(typeof(ATTR_TYPE), pInherit) as ATTR_TYPE[];
        }

        public static ATTR_TYPE[] GetPropertyCustomAttributes<TYPE>(String pPropertyName, Boolean pInherit)
        {
            return AttributeHelper<ATTR_TYPE>.GetPropertyCustomAttributes(typeof(TYPE), pPropertyName, pInherit);
        }

        public static Boolean IsDeclared(ICustomAttributeProvider pProp)
        {
            return pProp.GetCustomAttributes(typeof(ATTR_TYPE), false).Count() > 0;
        }

        public static Boolean IsDeclared(ICustomAttributeProvider pProp, Func<ATTR_TYPE, Boolean> pPredicate)
        {
            // True when at least one declared ATTR_TYPE attribute satisfies pPredicate; false when
            // none is declared.
            return pProp.GetCustomAttributes(typeof(ATTR_TYPE), false).Cast<ATTR_TYPE>().Count(pPredicate) > 0;
        }

        public static ATTR_TYPE GetAttribute(ICustomAttributeProvider pProp)
        {
            // Single throws InvalidOperationException when the member has no ATTR_TYPE attribute
            // or has more than one.
            return (ATTR_TYPE) pProp.GetCustomAttributes(typeof(ATTR_TYPE), false).Single();
        }

        public static Boolean TryGetAttribute(ICustomAttributeProvider pProp, out ATTR_TYPE pAttribute)
        {
            Object[] attrsDecl = pProp.GetCustomAttributes(typeof(ATTR_TYPE), false);
            // SingleOrDefault yields null when none is declared, which makes the method return
            // false, but it still throws if the attribute is declared more than once.
            pAttribute = (ATTR_TYPE) attrsDecl.SingleOrDefault();
            return (pAttribute != null);
        }
    }
}
