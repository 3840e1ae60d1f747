/*
 * Links a reflected method parameter, its SqlParamAttribute and a template SqlParameter.
 */
using System.Data.SqlClient;
using System.Reflection;

namespace Common.Data.Sql
{
	public interface IParamTemplateInfo
	{
		ParameterInfo Param { get; }
		SqlParamAttribute ParamAttribute { get; }
		SqlParameter RealParamTemplate { get; }
	}
}
