/*
 * Method attributes that carry the SQL command text for a method. The base attribute marks the
 * command as a stored procedure by default, and the derived one marks it as plain text.
 */
using System;

namespace Common.Data.Sql
{
  [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
  public class SqlCommandAttribute : Attribute
  {
    public SqlCommandAttribute(string pCommandText)
    {
      this.CommandText = pCommandText;
      this.IsStoredProcedure = true;
    }

    public string CommandText
    {
      get;
      set;
    }

    public bool IsStoredProcedure
    {
      get;
      set;
    }
  }

  [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
  public class SqlTextCommandAttribute : SqlCommandAttribute
  {
    public SqlTextCommandAttribute(string pCommandText)
      : base(pCommandText)
    {
      // Runs after the base constructor has set the flag to true, so a text command ends up false;
      // the property stays settable afterwards.
      this.IsStoredProcedure = false;
    }
  }
}
