using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Common.Reflection
{
    //--------------------------------------------------------------------------------
    /// <summary>
    /// Provides a lambda-based way to access information from classes.
    /// Eg.
    ///  MemberInfoGetter.GetMethod(() => System.Console.Write("")).Name;
    /// </summary>
    public static class MemberInfoGetter
    {
        //--------------------------------------------------------------------------------
        /// <summary>
        /// Gets a PropertyInfo
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="pExpr"></param>
        /// <returns></returns>
        public static PropertyInfo GetProperty<T>(Expression<Func<T>> pExpr)
        {
            // The lambda body must be a plain member access. Anything else makes the cast null and
            // the next line throws NullReferenceException. The expression is never compiled or
            // run.
            MemberExpression mParExp = pExpr.Body as MemberExpression;
            System.Reflection.MemberInfo mInfo = mParExp.Member;
            // A field access gives null here, not a FieldInfo.
            return mInfo as System.Reflection.PropertyInfo;
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// Gets a PropertyInfo with a fake expression.
        /// </summary>
        /// <param name="pExpr"></param>
        /// <returns></returns>
        public static PropertyInfo GetProperty(Expression<Action> pExpr)
        {
            // Same rule as the overload above, for a lambda with no return value.
            MemberExpression mParExp = pExpr.Body as MemberExpression;
            System.Reflection.MemberInfo mInfo = mParExp.Member;
            return mInfo as System.Reflection.PropertyInfo;
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// A hacky method to get the name of the property using a lamba instead of a hardcoded string.
        /// </summary>
        /// <param name="pExpr"></param>
        /// <returns></returns>
        public static PropertyInfo GetProperty<TClass, TProperty>(Expression<Func<TClass, TProperty>> pExr)
        {
            // (string s) => s.Length gives String.Length. When TProperty is object and the
            // property is a value type, boxing wraps the access in a Convert node, so the cast
            // gives null.
            MemberExpression me = pExr.Body as MemberExpression;
            return me.Member as PropertyInfo;
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// A hacky method to get the name of the method using a lamba instead of a hardcoded string.
        /// </summary>
        /// <param name="pExpr"></param>
        /// <returns></returns>
        public static MethodInfo GetMethod(Expression<Action> pExpr)
        {
            // The body must be the call itself. Its arguments are never evaluated, so
            // Console.Write("") in the example writes nothing.
            MethodCallExpression mParExp = pExpr.Body as MethodCallExpression;
            System.Reflection.MethodInfo mInfo = mParExp.Method;
            return mInfo;
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// A hacky method to get the name of the field using a lamba instead of a hardcoded string.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="pExpr"></param>
        /// <returns></returns>
        public static FieldInfo GetField<T>(Expression<Func<T>> pExpr)
        {
            MemberExpression mParExp = pExpr.Body as MemberExpression;
            System.Reflection.MemberInfo mInfo = mParExp.Member;
            // A property access gives null here.
            return mInfo as System.Reflection.FieldInfo;
        }
    }
}
