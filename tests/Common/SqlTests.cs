/*
 * Exercises the SQL helper layer through xUnit facts: factories that build a fresh SqlParameter
 * from a template parameter and a value, the attribute that accepts a factory type, and
 * connection-string masking and connection checks. The private Template class supplies only the
 * SqlParameter that the factories copy from. The last fact briefly opens a loopback listener to
 * obtain a port with nothing listening on it. It then captures log output to check the warning
 * that a failed connection writes.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Common.Data.Sql;
using EntityModelProvider_SqlServer2005;
using log4net.Appender;
using log4net.Core;
using Xunit;

namespace Tests.Common
{
    public class SqlTests
    {
        /// <summary>
        /// Only RealParamTemplate carries data, which is all the factories in these tests read, so
        /// Param and ParamAttribute can return null.
        /// </summary>
        private class Template : IParamTemplateInfo
        {
            public ParameterInfo Param { get { return null; } }
            public SqlParamAttribute ParamAttribute { get { return null; } }
            public SqlParameter RealParamTemplate { get; set; }
        }

        [Fact]
        public void DefaultParamFactoryClonesTheTemplateAndChecksTheSize()
        {
            // The size of 5 is the limit that "too long" breaks further down, at eight characters,
            // while "abc" fits.
            Template lTemplate = new Template { RealParamTemplate = new SqlParameter("@Name", SqlDbType.NVarChar, 5) };
            SqlParameter lParam = DefaultParamFactory.Instance.Make(lTemplate, "abc");
            Assert.NotSame(lTemplate.RealParamTemplate, lParam);
            Assert.Equal("@Name", lParam.ParameterName);
            Assert.Equal("abc", lParam.Value);
            // A null value is expected to become DBNull.Value, the form ADO.NET uses for SQL NULL.
            Assert.Equal(DBNull.Value, DefaultParamFactory.Instance.Make(lTemplate, null).Value);
            Assert.Null(lTemplate.RealParamTemplate.Value);
            // The size check runs inside Make, so eight characters against the template's size of
            // 5 throws ArgumentException; NullParamFactory refuses every Make call.
            Assert.Throws<ArgumentException>(() => DefaultParamFactory.Instance.Make(lTemplate, "too long"));
            Assert.Throws<InvalidOperationException>(() => NullParamFactory.Instance.Make(lTemplate, "abc"));
        }

        [Fact]
        public void StreamParamFactoryMakesImageParameters()
        {
            // The template is declared VarBinary, yet the stream factory is expected to return an
            // Image parameter whose Size is the stream's byte count, here 3.
            Template lTemplate = new Template { RealParamTemplate = new SqlParameter("@Data", SqlDbType.VarBinary) };
            StreamParamFactory lFactory = new StreamParamFactory();
            MemoryStream lMemory = new MemoryStream();
            lMemory.Write(new byte[] { 1, 2, 3 }, 0, 3);
            SqlParameter lParam = lFactory.Make(lTemplate, lMemory);
            Assert.Equal(SqlDbType.Image, lParam.SqlDbType);
            Assert.Equal(3, lParam.Size);
            Assert.Equal(new byte[] { 7, 8 }, (byte[])lFactory.Make(lTemplate, new MemoryStream(new byte[] { 7, 8 })).Value);

            // The temporary file is deleted in finally, so a failing assert inside still removes
            // it.
            string lPath = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(lPath, new byte[] { 4, 5 });
                using (FileStream lFile = File.OpenRead(lPath))
                {
                    // Reading one byte moves the position to 1, yet the expected value still holds
                    // both bytes, so the factory must take the whole content regardless of the
                    // current position.
                    lFile.ReadByte();
                    lParam = lFactory.Make(lTemplate, lFile);
                }
                // This check runs after the using block has closed the file, so the bytes must
                // already have been copied into the parameter during Make.
                Assert.Equal(new byte[] { 4, 5 }, (byte[])lParam.Value);
            }
            finally
            {
                File.Delete(lPath);
            }
            // Null becomes DBNull.Value, while a value that is not a Stream is rejected with
            // ArgumentException.
            Assert.Equal(DBNull.Value, lFactory.Make(lTemplate, null).Value);
            Assert.Throws<ArgumentException>(() => lFactory.Make(lTemplate, "not a stream"));
        }

        /// <summary>
        /// An IParamFactory with no parameterless constructor, used to show that the attribute
        /// rejects such a type.
        /// </summary>
        private class NoDefaultConstructor : IParamFactory
        {
            public NoDefaultConstructor(int pUnused) { }
            public SqlParameter Make(IParamTemplateInfo pTemplate, object pValue) { return null; }
        }

        [Fact]
        public void SqlParamAttributeChecksItsFactoryType()
        {
            SqlParamAttribute lAttribute = new SqlParamAttribute("@Id");
            lAttribute.ParamFactory = typeof(StreamParamFactory);
            // A type that is not an IParamFactory, a type without a parameterless constructor, and
            // null each fail inside the setter, so a bad factory surfaces when the attribute is
            // configured.
            Assert.Throws<ArgumentException>(() => lAttribute.ParamFactory = typeof(string));
            Assert.Throws<ArgumentException>(() => lAttribute.ParamFactory = typeof(NoDefaultConstructor));
            Assert.Throws<ArgumentNullException>(() => lAttribute.ParamFactory = null);
        }

        [Fact]
        public void SqlHelperMasksPasswordsAndReportsAClosedServer()
        {
            Assert.Contains("Password=********", SqlHelper.GetPublicConnectionString("Data Source=db;User ID=sa;Password=secret"));
            Assert.DoesNotContain("secret", SqlHelper.GetPublicConnectionString("Data Source=db;User ID=sa;Password=secret"));
            Assert.Equal("Data Source=db;Integrated Security=True", SqlHelper.GetPublicConnectionString("Data Source=db;Integrated Security=True"));

            // Port 0 lets the OS choose a free port, and stopping the listener straight away
            // leaves a port that refuses connections; the two-second timeout and Pooling=false
            // keep the attempt short and unpooled.
            TcpListener lListener = new TcpListener(IPAddress.Loopback, 0);
            lListener.Start();
            int lPort = ((IPEndPoint)lListener.LocalEndpoint).Port;
            lListener.Stop();
            // Log capture starts here so that the warning written by TryConnection can be read
            // back.
            MemoryAppender lAppender = LogCapture.Start();
            SqlHelper lHelper = new SqlHelper("Data Source=127.0.0.1," + lPort + ";User ID=sa;Password=x;Connect Timeout=2;Pooling=false");
            Assert.False(lHelper.TryConnection());
            Assert.Contains("Could not open SQL connection in TryConnection()", lAppender.Messages(Level.Warn));
            // With the port closed, WaitTestConnection(0, 10) must also report false.
            Assert.False(lHelper.WaitTestConnection(0, 10));
            // A command created without a connection is expected to make ExecuteReaderLog throw
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => new SqlCommand("select 1").ExecuteReaderLog());
        }
    }
}
