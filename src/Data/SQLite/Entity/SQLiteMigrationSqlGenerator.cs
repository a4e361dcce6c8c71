/*
 * Turns migration actions into SQLite DDL text, written through a SQLiteSqlWriter. Operations
 * SQLite lacks throw NotSupportedException: altering columns, moving tables, adding or dropping
 * constraints and keys, and renaming indexes. Renaming and dropping columns are allowed only when
 * the provider services report support. Column definitions get an optional COLLATE clause and
 * generator clause after the base definition. Tables whose type is set are written as CREATE
 * VIRTUAL TABLE statements, and plain table creation and removal use the IF NOT EXISTS and IF
 * EXISTS forms.
 */
using System;
using System.Collections.Generic;
using Devart.Common.Entity;

namespace Devart.Data.SQLite.Entity
{
  internal class SQLiteMigrationSqlGenerator : MigrationSqlGenerator
  {
    private Dictionary<string, int> columnIndexMap;

    internal SQLiteMigrationSqlGenerator(SQLiteProviderServices services)
      : base(services)
    {
      columnIndexMap = new Dictionary<string, int>();
    }

    /// <summary>
    /// A nullable column, or a NOT NULL column with a default, passes. A NOT NULL column whose
    /// DefaultValue is null throws before any text is written.
    /// </summary>
    public override void GenerateAddColumn(DbAddColumnAction action)
    {
      if (!action.Column.IsNullable && action.Column.DefaultValue == null)
        throw new NotSupportedException(string.Format("SQLite does not support adding a NOT NULL column ({0}.{1}) with the default value NULL.", action.TableName, action.Column.Name));

      base.WriteAddColumn(action);
    }

    public override void GenerateAlterColumn(DbAlterColumnAction action)
    {
      throw new NotSupportedException(
        string.Format("SQLite does not support altering a column ({0}.{1}).", action.TableName, action.Column.Name) +
        " Entity Framework Core 3 or higher is required to run this Code-First Migration operation correctly.");
    }

    public override void GenerateRenameColumn(DbRenameColumnAction action)
    {
      // Support is read from the provider services for the connected server, so the same migration
      // can succeed on one SQLite build and throw on another.
      if (!SQLiteServices.SupportsColumnRename)
        throw new NotSupportedException(
          string.Format("SQLite {0} does not support renaming a column ({1}.{2}).", SQLiteServices.ServerVersion, action.TableName, action.Name) +
          " SQLite 3.25 or higher is required to run this DDL statement correctly.");

      base.WriteRenameColumn(action);
    }

    public override void GenerateDropColumn(DbDropColumnAction action)
    {
      if (!SQLiteServices.SupportsColumnDrop)
        throw new NotSupportedException(
          string.Format("SQLite {0} does not support dropping a column ({1}.{2}).", SQLiteServices.ServerVersion, action.TableName, action.ColumnName) +
          " SQLite 3.35 or higher is required to run this  DDL statement correctly.");

      base.WriteDropColumn(action);
    }

    protected override string GetAddKeyword()
    {
      return "ADD ";
    }

    protected override string GetAlterColumnKeyword()
    {
      throw new NotSupportedException();
    }

    protected override string GetDropKeyword()
    {
      return "DROP ";
    }

    /// <summary>
    /// A custom collation name wins over the enum value, and the enum's default value writes no
    /// clause. Example: with no custom name and a collation value named Binary, the text gains
    /// COLLATE BINARY through ToUpperInvariant.
    /// </summary>
    protected override void GenerateColumnDefinition(ColumnDefinition column)
    {
      base.WriteColumnDefinition(column);
      SQLiteColumnCollation sqliteColumn = (SQLiteColumnCollation)column;

      if (!string.IsNullOrEmpty(sqliteColumn.GetCustomCollation()))
      {
        Writer.Append(" COLLATE ");
        Writer.Append(sqliteColumn.GetCustomCollation());
      }
      else if (sqliteColumn.GetCollation() != default(SQLiteCollationSequence))
      {
        Writer.Append(" COLLATE ");
        Writer.Append(sqliteColumn.GetCollation().ToString().ToUpperInvariant());
      }

      if (sqliteColumn.GetGenerator() != null)
        AddGeneratorClause(sqliteColumn.GetGenerator());
    }

    public override void GenerateCreateTable(DbCreateTableAction action)
    {
      // Every table is cast to SQLiteVirtualTable; the default table type means an ordinary table,
      // which goes to the base generator.
      SQLiteVirtualTable table = (SQLiteVirtualTable)action.Table;
      if (table.GetTableType() == default(SQLiteTableType))
      {
        base.GenerateCreateTable(action);
        return;
      }

      GenerateCreateVirtualTable(table);
    }

    /// <summary>
    /// Example: an Fts4 table Docs with columns Title and Body and the Porter tokenizer yields
    /// CREATE VIRTUAL TABLE Docs USING fts4(Title, Body, tokenize=porter). Only column names are
    /// written, with no types.
    /// </summary>
    private void GenerateCreateVirtualTable(SQLiteVirtualTable table)
    {
      Writer.Append("CREATE VIRTUAL TABLE ");
      Writer.Append(table.TableName());
      Writer.Append(" USING ");

      switch (table.GetTableType())
      {
        case SQLiteTableType.Fts3:
          Writer.Append("fts3");
          break;
        case SQLiteTableType.Fts4:
          Writer.Append("fts4");
          break;
        // Any table type other than Fts3 or Fts4 throws InvalidOperationException after part of
        // the statement has already been appended to Writer.
        default:
          throw new InvalidOperationException();
      }

      Writer.Append("(");
      for (int i = 0; i < table.ColumnDefinitions().Count; i++)
      {
        ColumnDefinition column = table.ColumnDefinitions()[i];
        Writer.Append(column.Name);
        if (i < table.ColumnDefinitions().Count - 1)
          Writer.Append(", ");
      }

      // The default tokenizer value omits the tokenize option entirely; an unknown value throws.
      if (table.Tokenizer != default(SQLiteFtsTokenizer))
      {
        Writer.Append(", tokenize=");
        switch (table.Tokenizer)
        {
          case SQLiteFtsTokenizer.Simple:
            Writer.Append("simple");
            break;
          case SQLiteFtsTokenizer.Porter:
            Writer.Append("porter");
            break;
          default:
            throw new InvalidOperationException();
        }
      }

      Writer.Append(")");
      EndStatement();
    }

    public override void GenerateMoveTable(DbMoveTableAction action)
    {
      throw new NotSupportedException(string.Format("SQLite does not support moving a table ({0}) between databases.", action.TableName));
    }

    /// <summary>
    /// The IF NOT EXISTS and IF EXISTS forms let a script rerun without failing on tables that
    /// already exist or are already gone.
    /// </summary>
    protected override string GetCreateTableKeyword()
    {
      return "CREATE TABLE IF NOT EXISTS";
    }

    protected override string GetDropTableKeyword(DbTableAction action)
    {
      return "DROP TABLE IF EXISTS";
    }

    public override void GenerateAddConstraint(DbAddConstraintAction action)
    {
      throw new NotSupportedException("SQLite does not support adding a constraint. Entity Framework Core 3 or higher is required to run this Code-First Migration operation correctly.");
    }

    public override void GenerateDropConstraint(DbDropConstraintAction action)
    {
      throw new NotSupportedException("SQLite does not support dropping a constraint. Entity Framework Core 3 or higher is required to run this Code-First Migration operation correctly.");
    }

    public override void GenerateAddKey(DbAddKeyAction action)
    {
      throw new NotSupportedException("SQLite does not support adding a constraint. Entity Framework Core 3 or higher is required to run this Code-First Migration operation correctly.");
    }

    public override void GenerateDropKey(DbDropKeyConstraintAction action)
    {
      throw new NotSupportedException("SQLite does not support dropping a constraint. Entity Framework Core 3 or higher is required to run this Code-First Migration operation correctly.");
    }

    /// <summary>
    /// The isInline flag is not read; the same FOREIGN KEY (...) REFERENCES text is written in both
    /// cases.
    /// </summary>
    protected override void GenerateAddForeignKey(ForeignKeyDefinition foreignKey, bool isInline)
    {
      Writer.Append("FOREIGN KEY (");
      Writer.Append(JoinNames(foreignKey.Columns));
      Writer.Append(")");
      WriteReferences(foreignKey);
    }

    /// <summary>
    /// Only an ON DELETE action is written, taken from GetReferentialAction; no ON UPDATE clause is
    /// produced.
    /// </summary>
    private void WriteReferences(ForeignKeyDefinition foreignKey)
    {
      Writer.Append(" REFERENCES ");
      Writer.Append(foreignKey.ReferencedTableName);
      Writer.Append(" (");
      Writer.Append(JoinNames(foreignKey.ReferencedColumns));
      Writer.Append(")");
      Writer.Append(" ON DELETE ");
      Writer.Append(GetReferentialAction(foreignKey.OnDeleteAction));
    }

    /// <summary>
    /// The index name comes from GetObjectName with no schema prefix, and IF EXISTS is added only
    /// when the action's flag is set.
    /// </summary>
    protected override void GenerateDropIndex(DbDropIndexAction action)
    {
      Writer.Append("DROP INDEX ");
      if (action.GetIfExists())
        Writer.Append("IF EXISTS ");
      Writer.Append(action.GetObjectName());
    }

    protected override void GenerateRenameIndex(DbRenameIndexAction action)
    {
      throw new NotSupportedException("Index renaming is not supported by SQLite. If you need to run this Code-First Migrations with SQLite, rewrite it so that there was deleting and creating of the necessary index instead of index renaming.");
    }

    protected override StatementWriter CreateStatementWriter()
    {
      return new SQLiteSqlWriter(SQLiteServices);
    }

    /// <summary>
    /// The cast assumes the services passed to the constructor are SQLiteProviderServices, which
    /// the constructor's parameter type guarantees.
    /// </summary>
    private SQLiteProviderServices SQLiteServices
    {
      get { return (SQLiteProviderServices)ProviderServices; }
    }
  }
}
