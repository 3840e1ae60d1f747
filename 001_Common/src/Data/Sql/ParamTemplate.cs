#region using
using System;
using System.Reflection;
using System.Data;
using System.Data.SqlClient;

#endregion //using

namespace Common.Data.Sql
{
    #region class ParamTemplate
    /// <summary>
    /// Pairs a parameter of an interface method with its SqlParamAttribute and with the factory
    /// that turns a call argument into a SqlParameter.
    /// </summary>
    internal class ParamTemplate : IParamTemplateInfo
    {
        /// <summary>
        /// Points to ParameterInfo for the parameter the from the Interface 
        /// that contains this method
        /// </summary>
        public ParameterInfo Param { get; protected set; }

        /// <summary>
        /// Points to SqlParamAttribute that decorates the parameters of the 
        /// Interface's InvokeXXX methods
        /// </summary>
        public SqlParamAttribute ParamAttribute { get; protected set; }

        /// <summary>
        /// Points to the Parameter Factory's Interface implmentation (initialized
        /// either by the DataAccessProvider or defaulted to DefaultParamFactory).
        /// The IParamFactory interface transforms the parameters from the InvokeXXX
        /// methods into the specific database (e.g. MS SQL Server) parameters of
        /// the query.
        /// </summary>
        public IParamFactory ParamFactory { get; protected set; }

        /// <summary>
        /// Template for an actual SqlParameter for the query, could be null
        /// </summary>
        public SqlParameter RealParamTemplate { get; protected set; }

        /// <summary>
        /// ParamTemplate object initialized from the SqlParameter that was initialized
        /// from calling method CreateStandardParamDataItemReader to get the SqlParameter.
        /// This object has additional (compared to SqlParameter) metadata to hold
        /// the setting of "specified" type SqlDbType/Size/Scale/Precision field values.
        /// </summary>
        /// <param name="pRealParamTemplate"></param>
        /// <param name="pParam"></param>
        /// <param name="pParamAttribute"></param>

        public ParamTemplate(SqlParameter pRealParamTemplate, ParameterInfo pParam, SqlParamAttribute pParamAttribute)
        {
            RealParamTemplate = pRealParamTemplate;

            Param = pParam;

            // The name check runs only when a template SqlParameter exists. Names are compared
            // ignoring case, so "@Id" and "@ID" pass, but "@Id" and "@Key" throw.
            if ((RealParamTemplate != null) && 
                (!string.Equals(pParamAttribute.ParameterName, RealParamTemplate.ParameterName, StringComparison.OrdinalIgnoreCase)))
            {
                throw new ArgumentException(string.Format("Inconsistent Parameter names, RealParamTemplate:={0}, ParamAttribute:={1}",
                                                          pRealParamTemplate.ParameterName, pParamAttribute.ParameterName));
            }

            ParamAttribute = pParamAttribute;

            // optimization - avoid dynamic instantiation for default ParamFactory
            if (ParamAttribute.ParamFactory == typeof(DefaultParamFactory))
            {
                // The default and null factories are shared instances, so these two cases return
                // here and skip the reflection call below.
                ParamFactory = DefaultParamFactory.Instance;
                return;
            }

            // optimization - avoid dynamic instantiation for null ParamFactory
            if (ParamAttribute.ParamFactory == typeof(NullParamFactory))
            {
                ParamFactory = NullParamFactory.Instance;
                return;
            }

            // Any other factory type is created through its public parameterless constructor, once
            // per template. If the type does not implement IParamFactory, the 'as' cast leaves
            // ParamFactory null.
            ParamFactory = Activator.CreateInstance(ParamAttribute.ParamFactory) as IParamFactory;
        }

        /// <summary>
        /// Create the SqlParameter for the query
        /// </summary>
        /// <param name="pValue">Value of the item (input/output) for the parameter being made</param>
        /// <returns></returns>
        public SqlParameter Make(object pValue)
        {
            // The factory does all the building. It gets this template so it can read the
            // attribute, the ParameterInfo and RealParamTemplate.
            return ParamFactory.Make(this, pValue);
        }

    }

    #endregion //class ParamTemplate}
}
