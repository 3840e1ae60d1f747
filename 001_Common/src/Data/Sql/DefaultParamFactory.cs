/*
 * Builds a SqlParameter for one call by cloning a prepared template parameter and giving the clone
 * a value, refusing values larger than the template's declared size.
 */
using System;
using System.Data.SqlClient;

namespace Common.Data.Sql
{
    //-------------------------------------------------------------------------------
    public class DefaultParamFactory : IParamFactory
    {
        //-------------------------------------------------------------------------------
        public static readonly DefaultParamFactory Instance = new DefaultParamFactory();

        //-------------------------------------------------------------------------------
        public SqlParameter Make(IParamTemplateInfo pTemplate, object pValue)
        {
            SqlParameter retval = ((System.ICloneable)pTemplate.RealParamTemplate).Clone() as SqlParameter;
            // Size is cleared on the clone so the value is not cut to the template's size; the
            // template's own Size is kept only for the check below.
            retval.Size = 0; //prevent strings from truncation
            // A null value becomes DBNull.Value, which is how ADO.NET sends SQL NULL.
            retval.Value = pValue ?? System.DBNull.Value;
            if (pTemplate.RealParamTemplate.Size > 0 && retval.Size > pTemplate.RealParamTemplate.Size)
            {
                throw new System.ArgumentException(
                    string.Format("The size of the parameter {0}/{1} from method {2} is too large! Declared size {1}, Actual size {2}",
                    retval.ParameterName, pTemplate.RealParamTemplate.Size, retval.Size));
            }
            return retval;
        }
    }
}
