/*
 * Runs SqlCommand objects against one stored connection string. Every call opens a fresh
 * SqlConnection, attaches it to the caller's command, executes and closes it again. Results come
 * back as scalars, row counts, filled DataTables, typed DataTable subclasses, objects built
 * through a matching constructor, or an open data reader that the caller must dispose. The
 * DataTable overloads all funnel into the three-argument ExecuteAsDataTable. TryConnection and
 * WaitTestConnection check reachability, logging failures as warnings rather than throwing.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using System.Threading;
using Common.Logging;

namespace EntityModelProvider_SqlServer2005
{
    public class SqlHelper : Common.Data.Sql.ISqlHelper
    {
        #region Constants
        private static readonly ILog cLog = LogFactory.GetLogger(typeof(SqlHelper));
        #endregion

        private string mConnectionString;

        public SqlHelper(string pConnectionString)
        {
            mConnectionString = pConnectionString;
        }

        public string GetPublicConnectionString()
        {
            return SqlHelper.GetPublicConnectionString(mConnectionString);
        }

        /// <summary>
        /// Masks the password for display: a string containing Password=abc comes back with the
        /// password set to eight asterisks. Keys are in the builder's normalized form. Without a
        /// password the string is only rebuilt by the builder.
        /// </summary>
        public static string GetPublicConnectionString(string pConnectionString)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(pConnectionString);
            if(!String.IsNullOrEmpty(builder.Password))
            {
                builder.Password = "********";
            }
            return builder.ToString();
        }

        public T ExecuteAsScalar<T>(SqlCommand pCommand)
        {
            //Setting Connection String
            T retval;
            using (SqlConnection conn = this.CreateConnection())
            {
                conn.Open();

                pCommand.Connection = conn;

                // The (T) cast unboxes, so T must match the result's CLR type exactly; an int
                // column needs Int32, not Int64. A null result fails for value types, and DBNull
                // fails for any T other than Object or DBNull.
                retval = (T)pCommand.ExecuteScalar();

                conn.Close();
            }
            return retval;
        }

        /// <summary>
        /// Executes a SQL statement and places the results into a DataTable object.
        /// </summary>
        public Int32 ExecuteAsDataTable(SqlCommand pCommand, DataTable pDataTable)
        {
            return this.ExecuteAsDataTable(pCommand, pDataTable, null);
        }

        /// <summary>
        /// Executes a SQL statement and places the results into a DataTable object.
        /// </summary>
        public Int32 ExecuteAsDataTable(SqlCommand pCommand, DataTable pDataTable, Int32? pMaxRows)
        {
            Int32 rowCount = 0;

            using (SqlConnection conn = this.CreateConnection())
            {
                using (SqlDataAdapter da = new SqlDataAdapter(pCommand))
                {
                    conn.Open();

                    pCommand.Connection = conn;

                    if (!pMaxRows.HasValue)
                    {
                        // Fill returns the number of rows added to pDataTable, and that count is
                        // what every DataTable overload reports.
                        rowCount = da.Fill(pDataTable);
                    }
                    else
                    {
                        // Starts at record 0 and takes at most pMaxRows rows; for example,
                        // pMaxRows 50 on a 200-row result fills 50 rows and returns 50.
                        rowCount = da.Fill(0, pMaxRows.Value, pDataTable);
                    }

                    conn.Close();
                }
            }

            return rowCount;
        }

        /// <summary>
        /// Executes a SQL statement and returns a DataTable object.
        /// </summary>
        public DataTable ExecuteAsDataTable(SqlCommand pCommand)
        {
            DataTable dtRet = new DataTable();

            this.ExecuteAsDataTable(pCommand, dtRet);

            return dtRet;
        }

        /// <summary>
        /// Executes a SQL statement and returns a DataTable object.
        /// </summary>
        public DataTable ExecuteAsDataTable(SqlCommand pCommand, Int32 pMaxRows)
        {
            DataTable dtRet = new DataTable();

            this.ExecuteAsDataTable(pCommand, dtRet, pMaxRows);

            return dtRet;
        }

        /// <summary>
        /// Executes a SQL statement and returns a SqlDataReader Object
        /// </summary>
        /// <remarks>
        /// Programmer is responsible for closing and disposing resources
        /// </remarks>
        public DbDataReader ExecuteAsDataReader(SqlCommand pCommand)
        {
            SqlDataReader dr = null;
            SqlConnection conn = null;

            try
            {
                conn = this.CreateConnection();
                conn.Open();

                pCommand.Connection = conn;

                // With CloseConnection, disposing the returned reader closes the connection. The
                // connection therefore has to stay open after this method returns and is not
                // disposed here on success.
                dr = pCommand.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                // On failure nothing has been handed to the caller yet, so the connection is
                // disposed here before the exception is rethrown.
                if (conn != null)
                {
                    conn.Dispose();
                }
                if (dr != null)
                {
                    dr.Dispose();
                }

                throw;
            }

            return dr;
        }

        public Int32 ExecuteAsCustomObject<T>(SqlCommand pCommand, System.Collections.Generic.ICollection<T> pCustomObjects)
        {
            Int32 rowCount = 0;

            using (SqlConnection conn = this.CreateConnection())
            {
                using (SqlDataAdapter da = new SqlDataAdapter(pCommand))
                {
                    conn.Open();

                    pCommand.Connection = conn;

                    using (SqlDataReader dr = pCommand.ExecuteReader())
                    {
                        if (!dr.HasRows)
                        {
                            // With no rows the method returns 0 before any constructor lookup, and
                            // pCustomObjects is left unchanged.
                            return 0;
                        }

                        System.Reflection.ConstructorInfo constructor;

                        object[] Params = null;

                        Params = new object[dr.FieldCount];

                        Type[] Types = new Type[dr.FieldCount];

                        for (Int32 i = 0; i < Types.Length; i++)
                        {
                            Types[i] = dr.GetFieldType(i);
                        }
                        // Looks for a public constructor whose parameter types equal the column
                        // types in column order; for example, columns of int and nvarchar need a
                        // T(Int32, String) constructor.
                        constructor = typeof(T).GetConstructor(Types);

                        if (constructor == null)
                            throw new System.ApplicationException(
                                string.Format("Could not Find an Appropriate Constructor for {0}",typeof(T).ToString()));
                        

                        while (dr.Read())
                        {
                            // Params is reused for every row; GetValues fills it with the row's
                            // values, using DBNull for SQL NULLs, and these are passed as the
                            // constructor arguments.
                            dr.GetValues(Params);

                            T CustomObject = (T)constructor.Invoke(Params);

                            pCustomObjects.Add(CustomObject);

                            rowCount++;

                        }
                    }

                    conn.Close();
                }
            }

            return rowCount;
        }

        public T ExecuteAsCustomDataTable<T>(SqlCommand pCommand) where T : DataTable, new()
        {
            T ct = new T();

            this.ExecuteAsDataTable(pCommand, ct);

            return ct;
        }

        public T ExecuteAsCustomDataTable<T>(SqlCommand pCommand, Int32 pMaxRows) where T : DataTable, new()
        {
            T ct = new T();

            this.ExecuteAsDataTable(pCommand, ct, pMaxRows);

            return ct;
        }

        #region Scalar Function
        public T ExecuteAsScalarFunction<T>(SqlCommand pCommand, SqlDbType pReturnParmType)
        {
            // The return parameter's name is built from the command text; for example, CommandText
            // dbo.CountUsers gives @pdbo.CountUsers_Result. The result is read back from this
            // parameter after execution.
            SqlParameter returnParameter = new SqlParameter("@p" + pCommand.CommandText + "_Result", pReturnParmType);
            returnParameter.Direction = ParameterDirection.ReturnValue;

            // The added parameter stays in pCommand.Parameters after the call returns.
            pCommand.Parameters.Add(returnParameter);

            //Setting Connection String
            using (SqlConnection conn = this.CreateConnection())
            {
                conn.Open();

                pCommand.Connection = conn;

                pCommand.ExecuteNonQuery();

                conn.Close();
            }

            // Same unboxing rule as ExecuteAsScalar: T must match the returned value's type
            // exactly.
            return (T)returnParameter.Value;
        }
        #endregion

        public Int32 ExecuteAsNonQuery(SqlCommand pCommand)
        {
            // Holds the rows affected as reported by ExecuteNonQuery, which is -1 for statements
            // other than UPDATE, INSERT and DELETE.
            Int32 rowCount = 0;

            //Setting Connection String
            using (SqlConnection conn = this.CreateConnection())
            {
                conn.Open();

                pCommand.Connection = conn;

                //Execute the Non Query
                rowCount = pCommand.ExecuteNonQuery();

                conn.Close();
            }

            return rowCount;
        }

        /// <summary>
        /// Each caller gets a new, unopened connection; unless the connection string disables
        /// pooling, repeated opens reuse pooled physical connections.
        /// </summary>
        public SqlConnection CreateConnection()
        {
            return new SqlConnection(mConnectionString);
        }

        public SqlCommand CreateCommand()
        {
            return new SqlCommand();
        }

        public Boolean TryConnection()
        {
            using (SqlConnection conn = this.CreateConnection())
            {
                try
                {
                    conn.Open();
                    return true;
                }
                catch (Exception)
                {
                    // Any exception from Open, such as a bad server name or login, is logged and
                    // turned into false; the using block disposes the connection on both paths.
                    cLog.Warn("Could not open SQL connection in TryConnection()");
                    return false;
                }
            }
        }

        public Boolean WaitTestConnection(int pRetries, int pSecondsWait)
        {
            // Makes up to pRetries attempts and sleeps after every failure, including the last.
            // For example, pRetries 3 and pSecondsWait 5 give at most 3 attempts and 15 seconds of
            // sleep before returning false. Zero or negative pRetries returns false without
            // trying.
            for (int i = 0; i < pRetries; i++)
            {
                if (this.TryConnection())
                {
                    return true;
                }

                Thread.Sleep(pSecondsWait * 1000);
            }

            return false;
        }
    }
}
