/*
 * Reflection dispatch for visitors: each closed CONCRETE_TYPE gets a static map from tagged type
 * to method, built once by its type initializer, and TryInvoke calls the mapped method with that
 * type as its argument.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Common.Patterns.Visitor
{
    /// <summary>
    /// Finds and invokes the method of a TypeVisitor that is tagged for a type; the look-up is
    /// made once per CONCRETE_TYPE.
    /// </summary>
    internal static class TypeVisitorUtil<CONCRETE_TYPE>
    {
        private static readonly Dictionary<Type, MethodInfo> sMethods = BuildMethodMap();

        private static Dictionary<Type, MethodInfo> BuildMethodMap()
        {
            Dictionary<Type, MethodInfo> lMethods = new Dictionary<Type, MethodInfo>();
            // Walks from the concrete type up through every base class; DeclaredOnly makes each
            // level report only its own methods, so the first one found for a type is the most
            // derived.
            for (Type lType = typeof(CONCRETE_TYPE); lType != null; lType = lType.BaseType)
            {
                foreach (MethodInfo lMethod in lType.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // One method can carry several attributes and so serve several types.
                    foreach (TypeVisitorMethodAttribute lAttribute in lMethod.GetCustomAttributes(typeof(TypeVisitorMethodAttribute), false))
                    {
                        // The most derived class's method wins.
                        if (lAttribute.Type != null && !lMethods.ContainsKey(lAttribute.Type))
                        {
                            lMethods.Add(lAttribute.Type, lMethod);
                        }
                    }
                }
            }
            return lMethods;
        }

        public static bool TryInvoke(CONCRETE_TYPE pVisitor, Type pType)
        {
            MethodInfo lMethod;
            if (pType == null || !sMethods.TryGetValue(pType, out lMethod))
            {
                return false;
            }
            try
            {
                lMethod.Invoke(pVisitor, new object[] { pType });
            }
            catch (TargetInvocationException e)
            {
                // Rethrows the method's own exception instead of the reflection wrapper around it.
                throw e.InnerException;
            }
            return true;
        }
    }
}
