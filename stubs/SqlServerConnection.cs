// Stand-in for SQL Server: an ADO.NET connection that LINQ to SQL takes as its SQL Server connection,
// wrapping Mono.Data.Sqlite. It rewrites the T-SQL that LINQ to SQL sends for this project's queries
// into SQLite's dialect and runs it on the SQLite database that the connection string names.
using System;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;

using Mono.Data.Sqlite;

namespace LeagueManager.Stubs
{
	public class SqlServerConnection : DbConnection
	{
		readonly SqliteConnection connection;
		string connectionString;

		public SqlServerConnection(string connectionString)
		{
			this.connectionString = connectionString;
			// SQLite takes only the Data Source; LINQ to SQL reads MultipleActiveResultSets itself.
			var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
			connection = new SqliteConnection("Data Source=" + builder["Data Source"]);
		}

		public override string ConnectionString
		{
			get { return connectionString; }
			set { connectionString = value; }
		}

		// SQL Server 2008, whose dialect LINQ to SQL then writes.
		public override string ServerVersion { get { return "10.0"; } }
		public override string Database { get { return connection.Database; } }
		public override string DataSource { get { return connection.DataSource; } }
		public override ConnectionState State { get { return connection.State; } }

		public override void ChangeDatabase(string databaseName)
		{
			connection.ChangeDatabase(databaseName);
		}

		public override void Open()
		{
			connection.Open();
		}

		public override void Close()
		{
			connection.Close();
		}

		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
		{
			return new SqlServerTransaction(this, connection.BeginTransaction(isolationLevel));
		}

		protected override DbCommand CreateDbCommand()
		{
			return new SqlServerCommand(this, connection.CreateCommand());
		}

		// The T-SQL that SQLite refuses, in SQLite's words. Dates are stored as text such as
		// "2026-12-13 00:00:00", so a date's whole day compares as that text.
		internal static string Rewrite(string sql)
		{
			sql = Regex.Replace(sql, @"SELECT CONVERT\(\w+,\s*SCOPE_IDENTITY\(\)\)", "; SELECT last_insert_rowid()");
			sql = Regex.Replace(sql, @"CONVERT\(DATE,\s*([^()]+)\)", "strftime('%Y-%m-%d 00:00:00', $1)");
			sql = Regex.Replace(sql, @"DATEPART\((Year|Month),\s*([^()]+)\)",
				m => "CAST(strftime('" + (m.Groups[1].Value == "Year" ? "%Y" : "%m") + "', " + m.Groups[2].Value + ") AS INT)");
			var top = Regex.Match(sql, @"^SELECT TOP \(([^)]+)\) ");
			if (top.Success)
			{
				sql = "SELECT " + sql.Substring(top.Length) + " LIMIT " + top.Groups[1].Value;
			}
			return sql;
		}
	}

	public class SqlServerCommand : DbCommand
	{
		readonly SqlServerConnection owner;
		readonly SqliteCommand command;
		SqlServerTransaction transaction;

		public SqlServerCommand(SqlServerConnection owner, SqliteCommand command)
		{
			this.owner = owner;
			this.command = command;
		}

		public override string CommandText { get; set; }

		public override int CommandTimeout
		{
			get { return command.CommandTimeout; }
			set { command.CommandTimeout = value; }
		}

		public override CommandType CommandType
		{
			get { return command.CommandType; }
			set { command.CommandType = value; }
		}

		public override bool DesignTimeVisible { get; set; }

		public override UpdateRowSource UpdatedRowSource
		{
			get { return command.UpdatedRowSource; }
			set { command.UpdatedRowSource = value; }
		}

		protected override DbConnection DbConnection
		{
			get { return owner; }
			set { }
		}

		protected override DbParameterCollection DbParameterCollection { get { return command.Parameters; } }

		// The transaction must answer the wrapping connection, or LINQ to SQL refuses it.
		protected override DbTransaction DbTransaction
		{
			get { return transaction; }
			set
			{
				transaction = (SqlServerTransaction)value;
				command.Transaction = transaction == null ? null : transaction.Inner;
			}
		}

		public override void Cancel()
		{
			command.Cancel();
		}

		public override void Prepare()
		{
		}

		protected override DbParameter CreateDbParameter()
		{
			return command.CreateParameter();
		}

		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			command.CommandText = SqlServerConnection.Rewrite(CommandText);
			return command.ExecuteReader(behavior);
		}

		public override int ExecuteNonQuery()
		{
			command.CommandText = SqlServerConnection.Rewrite(CommandText);
			return command.ExecuteNonQuery();
		}

		public override object ExecuteScalar()
		{
			command.CommandText = SqlServerConnection.Rewrite(CommandText);
			return command.ExecuteScalar();
		}
	}

	public class SqlServerTransaction : DbTransaction
	{
		readonly SqlServerConnection owner;

		public SqlServerTransaction(SqlServerConnection owner, SqliteTransaction inner)
		{
			this.owner = owner;
			Inner = inner;
		}

		internal SqliteTransaction Inner { get; private set; }

		protected override DbConnection DbConnection { get { return owner; } }
		public override IsolationLevel IsolationLevel { get { return Inner.IsolationLevel; } }

		public override void Commit()
		{
			Inner.Commit();
		}

		public override void Rollback()
		{
			Inner.Rollback();
		}
	}
}
