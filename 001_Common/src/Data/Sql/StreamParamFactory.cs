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

      // GetBuffer can return an array longer than the data. Size, taken from Length, bounds what
      // is sent.
      MemoryStream lMemoryStream = lStream as MemoryStream;
      if (lMemoryStream != null)
      {
        // if we got a memory stream, then get the buffer directly
        lStreamData = lMemoryStream.GetBuffer();
      }
      else
      {
        // otherwise, read the stream into a buffer
        lStreamData = new byte[lStreamSize];
        // Size becomes the count this single Read returns, which can be less than Length.
        lStreamSize = lStream.Read(lStreamData, 0, lStreamSize);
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
