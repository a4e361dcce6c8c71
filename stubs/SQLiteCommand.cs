// Stand-in for the ADO.NET provider's command, parameter, batch helper and data table, over Microsoft.Data.Sqlite.
using System;
using System.Data;
using Microsoft.Data.Sqlite;

namespace Devart.Common
{
  public abstract class DbCommandBase : SqliteCommand
  {
  }

  public abstract class DbParameterBase : SqliteParameter
  {
  }
}

namespace Devart.Data.SQLite
{
  public class SQLiteCommand : Devart.Common.DbCommandBase, ICloneable
  {
    public override SqliteParameter CreateParameter()
    {
      return new SQLiteParameter();
    }

    public object Clone()
    {
      SQLiteCommand clone = new SQLiteCommand();
      clone.CommandText = CommandText;
      clone.CommandTimeout = CommandTimeout;
      clone.Connection = Connection;
      foreach (SqliteParameter parameter in Parameters)
      {
        SQLiteParameter copy = new SQLiteParameter();
        copy.ParameterName = parameter.ParameterName;
        copy.DbType = parameter.DbType;
        copy.Value = parameter.Value;
        clone.Parameters.Add(copy);
      }
      return clone;
    }
  }

  public class SQLiteParameter : Devart.Common.DbParameterBase
  {
  }

  /// <summary>
  /// Readies the connection for a batch of statements: the plainest real work is opening it.
  /// </summary>
  public static class SQLiteBatchHelper
  {
    public static void Prepare(SQLiteConnection connection, int batchSize, string commandText)
    {
      if (connection.State != ConnectionState.Open)
        connection.Open();
    }
  }
}

namespace Devart.Common
{
  public class DbDataTable : System.Data.DataTable
  {
  }
}

namespace Devart.Data.SQLite
{
  public class SQLiteDataTable : Devart.Common.DbDataTable
  {
  }
}
