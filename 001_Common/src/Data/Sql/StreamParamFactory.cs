using System;
using System.Data;
using System.IO;
using System.Data.SqlClient;


namespace Common.Data.Sql
{

  public class StreamParamFactory : IParamFactory
  {
    #region IParamFactory Members

    public SqlParameter Make(IParamTemplateInfo pTemplate, object pValue)
    {
      // Null is handed to DefaultParamFactory, so no Stream handling or Image type is applied.
      if (pValue == null)
      {
        // if we were passed a null value, us DefaultParamFactory to create the generic param
        return DefaultParamFactory.Instance.Make(pTemplate, pValue);
      }

      Stream lStream = pValue as Stream;
      if (lStream == null)
      {
        throw new ArgumentException(string.Format("The type {0} does inherit from {1}", pValue.GetType().AssemblyQualifiedName, typeof(Stream).AssemblyQualifiedName));
      }

      int lStreamSize = (int)lStream.Length;

      byte[] lStreamData = null;

      MemoryStream lMemoryStream = lStream as MemoryStream;
      if (lMemoryStream != null)
      {
        // if we got a memory stream, then copy its data directly, which works for one built over
        // an array whose buffer is not exposed
        lStreamData = lMemoryStream.ToArray();
      }
      else
      {
        // otherwise, read the whole stream into a buffer, as many Reads as it takes
        lStreamData = new byte[lStreamSize];
        lStream.Position = 0;
        lStreamSize = 0;
        int lRead;
        while (lStreamSize < lStreamData.Length
          && (lRead = lStream.Read(lStreamData, lStreamSize, lStreamData.Length - lStreamSize)) > 0)
        {
          lStreamSize += lRead;
        }
      }

      // The template is cloned so the shared template keeps its own settings when Size, Value and
      // type are set.
      SqlParameter lParam = (pTemplate.RealParamTemplate as ICloneable).Clone() as SqlParameter;

      lParam.Size = lStreamSize;
      lParam.Value = lStreamData;
      lParam.SqlDbType = SqlDbType.Image;

      return lParam;
    }
    #endregion
  }
}
