/*
 * Makes the entity layer work through a store command and a store reader. EntityCommandBase passes
 * text, timeout, command type, row source, connection, parameters and transaction to the store
 * command it was built with. It also passes on the non-query, scalar, cancel and prepare calls.
 * EntityDataReaderBase passes cursor moves and metadata to the store reader. Both indexers and
 * most typed getters go through GetValue, so a subclass that overrides GetValue changes what they
 * return. GetBytes, GetChars and IsDBNull read the store reader directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Devart.Common.Entity
{
  internal class EntityCommandInfo
  {
  }

  internal abstract class EntityCommandSettings
  {
  }

  /// <summary>
  /// The command that EF6 runs: it hands its text, parameters, connection and transaction to the
  /// store command, and reads the results through an entity data reader.
  /// </summary>
  internal abstract class EntityCommandBase : DbCommand
  {
    /// <summary>
    /// All the state that matters lives here, not in the wrapper: text, timeout, parameters,
    /// connection and transaction are read from and written to this command.
    /// </summary>
    private DbCommandBase storeCommand;
    private EntityCommandInfo commandInfo;
    private List<ITypeDescriptor> resultTypes;
    /// <summary>
    /// The constructor does not set this; it stays null until SetDmlGenerator is called.
    /// </summary>
    private DmlGeneratorBase dmlGenerator;

    protected EntityCommandBase(DbCommandBase command, EntityCommandInfo commandInfo, List<ITypeDescriptor> resultTypes)
    {
      storeCommand = command;
      this.commandInfo = commandInfo;
      this.resultTypes = resultTypes;
    }

    public DbCommandBase GetStoreCommand()
    {
      return storeCommand;
    }

    public EntityCommandInfo GetCommandInfo()
    {
      return commandInfo;
    }

    public List<ITypeDescriptor> GetResultTypes()
    {
      return resultTypes;
    }

    public DmlGeneratorBase GetDmlGenerator()
    {
      return dmlGenerator;
    }

    public void SetDmlGenerator(DmlGeneratorBase value)
    {
      dmlGenerator = value;
    }

    /// <summary>
    /// Goes through the DbConnection override below, so it returns the store command's connection.
    /// </summary>
    public DbConnection GetConnection()
    {
      return DbConnection;
    }

    public abstract object Clone();

    public abstract EntityProviderContext GetEntityContext();

    protected abstract EntityCommandSettings GetCommandSettings();

    public override string CommandText
    {
      get { return storeCommand.CommandText; }
      set { storeCommand.CommandText = value; }
    }

    public override int CommandTimeout
    {
      get { return storeCommand.CommandTimeout; }
      set { storeCommand.CommandTimeout = value; }
    }

    public override CommandType CommandType
    {
      get { return storeCommand.CommandType; }
      set { storeCommand.CommandType = value; }
    }

    /// <summary>
    /// Unlike the other properties, this one is kept on the wrapper and never reaches the store
    /// command.
    /// </summary>
    public override bool DesignTimeVisible { get; set; }

    public override UpdateRowSource UpdatedRowSource
    {
      get { return storeCommand.UpdatedRowSource; }
      set { storeCommand.UpdatedRowSource = value; }
    }

    protected override DbConnection DbConnection
    {
      // Read and written through the store command's DbCommand view, so setting a connection here
      // sets it on the store command.
      get { return ((DbCommand)storeCommand).Connection; }
      set { ((DbCommand)storeCommand).Connection = value; }
    }

    protected override DbParameterCollection DbParameterCollection
    {
      // There is no setter: parameters added through this command go into the store command's
      // collection.
      get { return ((DbCommand)storeCommand).Parameters; }
    }

    protected override DbTransaction DbTransaction
    {
      get { return ((DbCommand)storeCommand).Transaction; }
      set { ((DbCommand)storeCommand).Transaction = value; }
    }

    public override void Cancel()
    {
      storeCommand.Cancel();
    }

    public override int ExecuteNonQuery()
    {
      return storeCommand.ExecuteNonQuery();
    }

    public override object ExecuteScalar()
    {
      return storeCommand.ExecuteScalar();
    }

    public override void Prepare()
    {
      storeCommand.Prepare();
    }
  }

  /// <summary>
  /// Reads the store reader's rows; GetValue is where an engine's reader converts values.
  /// </summary>
  internal abstract class EntityDataReaderBase : DbDataReader
  {
    private DbDataReader reader;

    protected EntityDataReaderBase(DbDataReader reader)
    {
      this.reader = reader;
    }

    protected DbDataReader GetStoreReader()
    {
      return reader;
    }

    /// <summary>
    /// The name indexer first resolves the ordinal through the store reader, then reads through
    /// GetValue like the typed getters, so both indexers see any conversion a subclass applies.
    /// </summary>
    public override object this[int ordinal] => GetValue(ordinal);
    public override object this[string name] => GetValue(GetOrdinal(name));
    public override int Depth => reader.Depth;
    public override int FieldCount => reader.FieldCount;
    public override bool HasRows => reader.HasRows;
    public override bool IsClosed => reader.IsClosed;
    public override int RecordsAffected => reader.RecordsAffected;
    /// <summary>
    /// Convert accepts any value that converts: an Int64 1 read here gives true. A DBNull value
    /// makes Convert throw, so call IsDBNull first.
    /// </summary>
    public override bool GetBoolean(int ordinal) => Convert.ToBoolean(GetValue(ordinal));
    public override byte GetByte(int ordinal) => Convert.ToByte(GetValue(ordinal));
    /// <summary>
    /// Skips GetValue and reads raw bytes from the store reader, so a subclass's conversion has no
    /// effect here.
    /// </summary>
    public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => reader.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
    public override char GetChar(int ordinal) => Convert.ToChar(GetValue(ordinal));
    public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => reader.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
    public override string GetDataTypeName(int ordinal) => reader.GetDataTypeName(ordinal);
    /// <summary>
    /// A direct cast rather than Convert, so GetValue must already return a DateTime: a date held
    /// as a string throws InvalidCastException.
    /// </summary>
    public override DateTime GetDateTime(int ordinal) => (DateTime)GetValue(ordinal);
    public override decimal GetDecimal(int ordinal) => Convert.ToDecimal(GetValue(ordinal));
    public override double GetDouble(int ordinal) => Convert.ToDouble(GetValue(ordinal));
    public override Type GetFieldType(int ordinal) => reader.GetFieldType(ordinal);
    public override float GetFloat(int ordinal) => Convert.ToSingle(GetValue(ordinal));
    public override Guid GetGuid(int ordinal) => (Guid)GetValue(ordinal);
    public override short GetInt16(int ordinal) => Convert.ToInt16(GetValue(ordinal));
    public override int GetInt32(int ordinal) => Convert.ToInt32(GetValue(ordinal));
    public override long GetInt64(int ordinal) => Convert.ToInt64(GetValue(ordinal));
    public override string GetName(int ordinal) => reader.GetName(ordinal);
    public override int GetOrdinal(string name) => reader.GetOrdinal(name);
    public override string GetString(int ordinal) => (string)GetValue(ordinal);
    public override object GetValue(int ordinal) => reader.GetValue(ordinal);
    public override bool IsDBNull(int ordinal) => reader.IsDBNull(ordinal);
    public override bool NextResult() => reader.NextResult();
    public override bool Read() => reader.Read();
    public override IEnumerator GetEnumerator() => new DbEnumerator(this);
    public override void Close() => reader.Close();

    public override int GetValues(object[] values)
    {
      // Copies at most FieldCount values: a 2-slot array with 5 fields copies 2 and returns 2, and
      // a 10-slot array with 5 fields leaves slots 5 to 9 untouched.
      int count = Math.Min(values.Length, FieldCount);
      for (int i = 0; i < count; i++)
      {
        values[i] = GetValue(i);
      }
      return count;
    }

    protected override void Dispose(bool disposing)
    {
      // The wrapper owns the store reader: disposing this reader disposes that one too.
      if (disposing)
        reader.Dispose();
      base.Dispose(disposing);
    }
  }
}
