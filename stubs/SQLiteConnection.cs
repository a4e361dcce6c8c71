// Stand-in for the ADO.NET provider's connection: a Microsoft.Data.Sqlite connection whose provider factory is the
// stand-in factory and which defines, when it opens, the SQL functions that the provider's query translator emits.
using System;
using System.Data.Common;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace Devart.Data.SQLite
{
  public class SQLiteConnection : SqliteConnection
  {
    public SQLiteConnection()
    {
    }

    public SQLiteConnection(string connectionString)
      : base(connectionString)
    {
    }

    protected override DbProviderFactory DbProviderFactory
    {
      get { return SQLiteProviderFactory.Instance; }
    }

    public override SqliteCommand CreateCommand()
    {
      SQLiteCommand command = new SQLiteCommand();
      command.Connection = this;
      command.Transaction = base.CreateCommand().Transaction;
      return command;
    }

    public override void Open()
    {
      base.Open();
      CreateFunction("StartsWith", (string prefix, string value) => value == null || prefix == null ? (bool?)null : value.StartsWith(prefix, StringComparison.Ordinal));
      CreateFunction("EndsWith", (string suffix, string value) => value == null || suffix == null ? (bool?)null : value.EndsWith(suffix, StringComparison.Ordinal));
      CreateFunction("Contains", (string part, string value) => value == null || part == null ? (bool?)null : value.Contains(part, StringComparison.Ordinal));
      CreateFunction("IndexOf", (string part, string value) => value == null || part == null ? (int?)null : value.IndexOf(part, StringComparison.Ordinal) + 1);
      CreateFunction("Reverse", (string value) => value == null ? null : string.Concat(value.Reverse()));
      CreateFunction("ToLower", (string value) => value?.ToLowerInvariant());
      CreateFunction("ToUpper", (string value) => value?.ToUpperInvariant());
      CreateFunction("Truncate", (double? value, int? digits) => value == null || digits == null ? (double?)null : Math.Truncate(value.Value * Math.Pow(10, digits.Value)) / Math.Pow(10, digits.Value));
    }
  }

  public sealed class SQLiteProviderFactory : DbProviderFactory
  {
    public static readonly SQLiteProviderFactory Instance = new SQLiteProviderFactory();

    public override DbConnection CreateConnection()
    {
      return new SQLiteConnection();
    }

    public override DbCommand CreateCommand()
    {
      return new SQLiteCommand();
    }

    public override DbParameter CreateParameter()
    {
      return new SQLiteParameter();
    }

    public override DbConnectionStringBuilder CreateConnectionStringBuilder()
    {
      return new SqliteConnectionStringBuilder();
    }
  }
}
