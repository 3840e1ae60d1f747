/*
 * Holds where a binary column lives (table, data column, key column, key value), plus a connection
 * string and source options. The flat Table, DataColumn, KeyColumn and Key properties store
 * nothing themselves. They read and write the nested SourceDetails object, so both views show the
 * same values. ConnectionString is marked XmlIgnore and is left out of XML output.
 */
using System;
using System.Xml.Serialization;

namespace Common.Data.Sql
{
	[Serializable]
	public class Sql2005VarBinarySource_ConnectionDetails
	{
		[Serializable]
		public class Sql2005VarBinarySource_SourceDetails
		{
			public string Table { get; set; }
			public string DataColumn { get; set; }
			public string KeyColumn { get; set; }
			public string Key { get; set; }
		}

		public Sql2005VarBinarySource_SourceDetails SourceDetails { get; set; }

		public string Table
		{
			get { return SourceDetails.Table; }
			set { SourceDetails.Table = value; }
		}

		public string DataColumn
		{
			get { return SourceDetails.DataColumn; }
			set { SourceDetails.DataColumn = value; }
		}

		public string KeyColumn
		{
			get { return SourceDetails.KeyColumn; }
			set { SourceDetails.KeyColumn = value; }
		}

		public string Key
		{
			get { return SourceDetails.Key; }
			set { SourceDetails.Key = value; }
		}

		[XmlIgnore]
		public string ConnectionString { get; set; }

		public Common.Data.Sql.SqlLegacyFileStream.Sql2005VarBinarySource_MaxImpl.SourceOptions SourceOptions { get; set; }

		public Sql2005VarBinarySource_ConnectionDetails(string pTable,
	string pDataColumn,
	string pKeyColumn,
	string pKey,
	string pConnectionString, Common.Data.Sql.SqlLegacyFileStream.Sql2005VarBinarySource_MaxImpl.SourceOptions pOptions)
		{
			// SourceDetails must exist before the flat setters below run, since they write into
			// it.
			SourceDetails = new Sql2005VarBinarySource_SourceDetails();
			Table = pTable;
			DataColumn = pDataColumn;
			KeyColumn = pKeyColumn;
			Key = pKey;
			ConnectionString = pConnectionString;
			this.SourceOptions = pOptions;
		}
		public Sql2005VarBinarySource_ConnectionDetails()
		{
			// Also needed here because XmlSerializer uses this constructor and then sets the flat
			// properties, which would otherwise hit a null SourceDetails.
			SourceDetails = new Sql2005VarBinarySource_SourceDetails();
		}
	}
}
