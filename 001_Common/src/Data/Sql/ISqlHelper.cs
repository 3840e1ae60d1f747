/*
 * Contract for creating SQL commands and connections and running a command in different result
 * shapes. These are a caller-typed DataTable, a filled caller collection, a data reader, a new or
 * caller-supplied DataTable with an optional row cap, a non-query count, a typed scalar, or a
 * scalar function typed by its return parameter. It also exposes a public connection string.
 */
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using System.Collections.Generic;

namespace Common.Data.Sql
{
    public interface ISqlHelper
    {
        SqlCommand CreateCommand();
        SqlConnection CreateConnection();

        T ExecuteAsCustomDataTable<T>(SqlCommand pCommand) where T : DataTable, new();
        T ExecuteAsCustomDataTable<T>(SqlCommand pCommand, int pMaxRows) where T : DataTable, new();
        int ExecuteAsCustomObject<T>(SqlCommand pCommand, ICollection<T> pCustomObjects);
        DbDataReader ExecuteAsDataReader(SqlCommand pCommand);
        int ExecuteAsDataTable(SqlCommand pCommand, DataTable pDataTable, int? pMaxRows);
        int ExecuteAsDataTable(SqlCommand pCommand, DataTable pDataTable);
        DataTable ExecuteAsDataTable(SqlCommand pCommand, int pMaxRows);
        DataTable ExecuteAsDataTable(SqlCommand pCommand);
        int ExecuteAsNonQuery(SqlCommand pCommand);
        T ExecuteAsScalar<T>(SqlCommand pCommand);
        T ExecuteAsScalarFunction<T>(SqlCommand pCommand, SqlDbType pReturnParmType);
        string GetPublicConnectionString();
    }
}
