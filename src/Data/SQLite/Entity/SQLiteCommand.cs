/*
 * Entity command for SQLite that wraps a store command and adds a batch size, a DML generator and
 * a provider context. Execution first prepares batching when the size is positive, then runs the
 * store command and wraps its reader with the expected result types. Clone copies only the store
 * command and passes the other settings along.
 */
using Devart.Common;
using Devart.Common.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Devart.Data.SQLite.Entity
{
  internal partial class SQLiteCommand : EntityCommandBase, ICloneable
  {
    public SQLiteCommand(
      DbCommandBase command,
      EntityCommandInfo commandInfo,
      List<ITypeDescriptor> resultTypes,
      int batchSize,
      DmlGeneratorBase dmlGenerator,
      SQLiteProviderContext entityContext)
      : base(command, commandInfo, resultTypes)
    {
      this.SetBatchSize(batchSize);
      this.SetDmlGenerator(dmlGenerator);
      this.entityContext = entityContext;
    }

    internal int BatchSize() => this.batchSize;

    internal void SetBatchSize(int value) => this.batchSize = value;

    protected override EntityDataReaderBase ExecuteDbDataReader(CommandBehavior behavior)
    {
      // A batch size of zero or less skips the preparation step entirely.
      if (this.BatchSize() > 0)
        SQLiteBatchHelper.Prepare((SQLiteConnection) this.GetConnection(), this.BatchSize(), this.CommandText);
      // The store command does the execution, not this wrapper; its reader is wrapped with the
      // result types from GetResultTypes.
      return new SQLiteEntityDataReader(((DbCommand) this.GetStoreCommand()).ExecuteReader(behavior), this.GetResultTypes());
    }

    public override object Clone()
    {
      // Cloning needs a store command that implements ICloneable; otherwise the method throws
      // InvalidOperationException.
      ICloneable cloneable = this.GetStoreCommand() as ICloneable;
      if (cloneable == null)
        throw new InvalidOperationException("Clonable command waiting.");
      // Only the store command is copied; the command info, result types, batch size, generator
      // and context are handed over from this instance as they are.
      return new SQLiteCommand((DbCommandBase) cloneable.Clone(), this.GetCommandInfo(), this.GetResultTypes(), this.BatchSize(), this.GetDmlGenerator(), this.entityContext);
    }

    object ICloneable.Clone() => this.Clone();

    protected override DbParameter CreateDbParameter()
    {
      return ((DbCommand) this.GetStoreCommand()).CreateParameter();
    }

    protected override EntityCommandSettings GetCommandSettings() => SQLiteEntityCommandSettings.Default;

    public override EntityProviderContext GetEntityContext() => this.entityContext;
  }
}
