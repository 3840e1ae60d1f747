/*
 * Shared parameter factory whose Make always throws InvalidOperationException, whatever template
 * or value it receives.
 */
using System.Data.SqlClient;

namespace Common.Data.Sql
{
    public class NullParamFactory : IParamFactory
    {
        public static readonly NullParamFactory Instance = new NullParamFactory();

        public SqlParameter Make(IParamTemplateInfo pTemplate, object pValue)
        {
            throw new System.InvalidOperationException(); 
        }
    }
}
