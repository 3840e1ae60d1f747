/*
 * Builds a SqlParameter from a parameter template and a value.
 */
using System.Data.SqlClient;

namespace Common.Data.Sql
{
	public interface IParamFactory
	{
		SqlParameter Make(IParamTemplateInfo pTemplate, object pValue);
	}
}
