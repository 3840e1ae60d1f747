/*
 * Marks a parameter as skipped: the base gets this type's name as the parameter name, then Ignore
 * is set true.
 */
using System;

namespace Common.Data.Sql
{
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)]
    public class SqlIgnoreAttribute : SqlParamAttribute
    {
        public SqlIgnoreAttribute() : base(typeof(SqlIgnoreAttribute).ToString())
        {
            Ignore = true;
        }
    }
}
