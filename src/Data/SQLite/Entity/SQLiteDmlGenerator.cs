/*
 * Supplies the SQLite choices for the base DML generator: identifier quoting, how returned values
 * are written, an extra change-count column, DEFAULT VALUES inserts and the identity function. It
 * reports multi-row inserts as unsupported and default-value inserts and identity returning as
 * supported. Parameters are SQLiteParameter objects, and statement contexts are
 * SQLiteDmlStatementContext objects tied to this generator's provider context.
 */
using Devart.Common;
using Devart.Common.Entity;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;

namespace Devart.Data.SQLite.Entity
{
  internal class SQLiteDmlGenerator : DmlGeneratorBase
  {
    public SQLiteDmlGenerator(SQLiteProviderContext context)
      : base(context)
    {
    }

    internal override string QuoteIdentifier(string name) => SQLiteQuoting.Quote(name);

    protected override void WriteStatement(
      StringBuilder builder,
      ModificationCommandTree tree,
      DmlStatementContext context,
      DbExpression returning)
    {
      // The base WriteReturningSelect writes the returning part of every statement, whatever the
      // tree type.
      this.WriteReturningSelect(builder, tree, context, returning);
    }

    protected override List<KeyValuePair<string, string>> GetChangeCountColumns(
      ModificationCommandTree tree,
      DmlStatementContext context)
    {
      List<KeyValuePair<string, string>> keyValuePairList = base.GetChangeCountColumns(tree, context);
      // Adds CHANGES(), SQLite's count of rows changed by the most recent statement, after the
      // columns the base supplies.
      keyValuePairList.Add(new KeyValuePair<string, string>("CHANGES()", "1"));
      return keyValuePairList;
    }

    protected override bool WriteDefaultValuesInsert(InsertCommandTree tree, DbCommand command, DmlStatementContext context, StringBuilder builder)
    {
      // Appends DEFAULT VALUES to the text already in the builder and adds the returning part only
      // when the tree has one; it then sets the command text itself and returns true.
      builder.Append(" DEFAULT VALUES");
      if (tree.HasReturning())
        this.WriteStatement(builder, tree, context, tree.Returning());
      command.CommandText = builder.ToString();
      return true;
    }

    protected override bool SupportsMultiRowInsert() => false;

    protected override bool SupportsDefaultValues() => true;

    protected override bool SupportsReturningIdentity() => true;

    internal override DbParameterBase CreateParameter() => new SQLiteParameter();

    protected override TableExpressionBase CreateTableDefinition() => new TableDefinition();

    protected override DmlStatementContext CreateStatementContext(StringBuilder builder, ModificationCommandTree tree, bool useParameters)
    {
      return new SQLiteDmlStatementContext(builder, tree, useParameters, this.GetProviderContext());
    }

    /// <summary>
    /// The type kind is ignored, so every identity type uses the same function.
    /// </summary>
    protected override string GetIdentityFunction(PrimitiveTypeKind typeKind) => "LAST_INSERT_ROWID()";

    internal SQLiteProviderContext GetProviderContext() => (SQLiteProviderContext) this.GetContext();
  }
}
