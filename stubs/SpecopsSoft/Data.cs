// Stands in for the maker's SpecopsSoft.Data library (SQL Server helpers); PostgreSQL, through
// Npgsql, stands in for the inventory SQL Server.
using System;
using System.Data;
using System.Data.Common;
using Npgsql;

namespace SpecopsSoft.Data
{
	public static class SqlHelper
	{
		/// <summary>Doubles single quotes; with quote, wraps the value in single quotes.</summary>
		public static string FixSqlString(string value, bool quote)
		{
			string fixedValue = value.Replace("'", "''");
			return quote ? "'" + fixedValue + "'" : fixedValue;
		}

		/// <summary>
		/// Runs the SQL on the PostgreSQL server and database that a SQL Server connection string
		/// names (Data Source, Initial Catalog); returns the first column of the first row (DBNull.Value
		/// for NULL), or null when there is no row.
		/// Integrated Security signs in as PGUSER (else the current user) with PGPASSWORD, if set.
		/// </summary>
		public static object ExecuteScalar(string connectionString, CommandType commandType, string sql)
		{
			DbConnectionStringBuilder sqlServer = new DbConnectionStringBuilder();
			sqlServer.ConnectionString = connectionString;
			NpgsqlConnectionStringBuilder postgres = new NpgsqlConnectionStringBuilder();
			postgres.Host = Value(sqlServer, "Data Source", "Server");
			postgres.Database = Value(sqlServer, "Initial Catalog", "Database");
			postgres.Username = Environment.GetEnvironmentVariable("PGUSER") ?? Environment.UserName;
			postgres.Password = Environment.GetEnvironmentVariable("PGPASSWORD");
			using (NpgsqlConnection connection = new NpgsqlConnection(postgres.ConnectionString))
			using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
			{
				command.CommandType = commandType;
				connection.Open();
				return command.ExecuteScalar();
			}
		}

		private static string Value(DbConnectionStringBuilder builder, string key, string alias)
		{
			object value;
			if (builder.TryGetValue(key, out value) || builder.TryGetValue(alias, out value))
				return value.ToString();
			return null;
		}
	}
}
