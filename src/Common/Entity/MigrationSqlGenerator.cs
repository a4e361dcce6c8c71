/*
 * Turns migration actions into SQL statements by visiting each action in order. A visit appends
 * text to the shared Writer, and EndStatement stores that text as one statement and drops the
 * writer, so the next access starts a fresh one. The statement list is never cleared, so a second
 * Generate call on one instance returns the first call's statements as well. Subclasses supply the
 * keywords and the constraint, key, move, foreign-key and index forms. Data, option and
 * simple-name actions throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Devart.Common.Entity
{
  internal abstract class SqlScript
  {
    private List<string> statements = new List<string>();

    public List<string> GetStatements()
    {
      return statements;
    }
  }

  /// <summary>
  /// Writes the actions as DDL statements, one statement for each action but the rejected ones.
  /// </summary>
  internal abstract class MigrationSqlGenerator : SqlScript, IActionVisitor
  {
    private EntityProviderContext providerServices;
    private StatementWriter writer;

    protected MigrationSqlGenerator(EntityProviderContext services)
    {
      providerServices = services;
    }

    protected EntityProviderContext ProviderServices
    {
      get { return providerServices; }
    }

    protected StatementWriter Writer
    {
      // Created on first use; EndStatement sets this back to null, so each statement starts from
      // an empty writer.
      get { return writer ?? (writer = CreateStatementWriter()); }
    }

    public List<string> Generate(IEnumerable<ActionBase> actions)
    {
      foreach (ActionBase action in actions)
      {
        action.AcceptVisitor(this);
      }
      return GetStatements();
    }

    protected abstract StatementWriter CreateStatementWriter();

    protected void EndStatement()
    {
      // Must run once after each statement's text is written, or the next action's text joins the
      // same statement.
      GetStatements().Add(Writer.ToString());
      writer = null;
    }

    protected string JoinNames(IEnumerable<string> names)
    {
      // Quotes each name through the writer and joins them with ", ": names A and B become the
      // quoted A, then ", ", then the quoted B.
      return string.Join(", ", names.Select(name => Writer.QuoteIdentifier(name)));
    }

    protected string GetReferentialAction(bool cascade)
    {
      return cascade ? "CASCADE" : "NO ACTION";
    }

    protected virtual string GetCreateTableKeyword()
    {
      return "CREATE TABLE";
    }

    protected virtual string GetDropTableKeyword(DbTableAction action)
    {
      return "DROP TABLE";
    }

    protected abstract string GetAddKeyword();

    protected abstract string GetDropKeyword();

    protected abstract string GetAlterColumnKeyword();

    /// <summary>
    /// Columns, the table's primary key and its foreign keys, which are written inline.
    /// </summary>
    public virtual void GenerateCreateTable(DbCreateTableAction action)
    {
      TableDefinition table = action.Table;
      // For a table T with columns Id and Name keyed on Id, this builds CREATE TABLE T (Id …, Name
      // …, PRIMARY KEY (Id)), with every name quoted by the writer.
      Writer.Append(GetCreateTableKeyword() + " " + Writer.QuoteIdentifier(table.TableName()) + " (");
      for (int i = 0; i < table.ColumnDefinitions().Count; i++)
      {
        if (i > 0)
          Writer.Append(", ");
        GenerateColumnDefinition(table.ColumnDefinitions()[i]);
      }
      // The key clause is written only when at least one key column exists; foreign keys follow
      // it, each written with isInline set to true.
      if (table.PrimaryKeyColumns().Any())
        Writer.Append(", PRIMARY KEY (" + JoinNames(table.PrimaryKeyColumns().Select(column => column.Name)) + ")");
      foreach (ForeignKeyDefinition foreignKey in action.ForeignKeys)
      {
        Writer.Append(", ");
        GenerateAddForeignKey(foreignKey, true);
      }
      Writer.Append(")");
      EndStatement();
    }

    protected virtual void GenerateColumnDefinition(ColumnDefinition column)
    {
      WriteColumnDefinition(column);
    }

    /// <summary>
    /// An identity column is an INTEGER, the type that SQLite's row id takes.
    /// </summary>
    protected void WriteColumnDefinition(ColumnDefinition column)
    {
      Writer.Append(Writer.QuoteIdentifier(column.Name) + " ");
      // An identity column is always written as INTEGER whatever its PrimitiveTypeKind; other
      // columns map through the provider's data types. DefaultValue is appended as it stands, so
      // it must already be SQL text.
      Writer.Append(column.IsIdentity ? "INTEGER" : ProviderServices.GetDataTypes().GetStoreTypeName(column.PrimitiveTypeKind));
      if (!column.IsNullable)
        Writer.Append(" NOT NULL");
      if (column.DefaultValue != null)
        Writer.Append(" DEFAULT " + column.DefaultValue);
    }

    protected void AddGeneratorClause(string generator)
    {
      Writer.Append(" " + generator);
    }

    public virtual void GenerateAddColumn(DbAddColumnAction action)
    {
      WriteAddColumn(action);
    }

    protected void WriteAddColumn(DbAddColumnAction action)
    {
      // The add keyword sits directly before "COLUMN " with no space between them, so a non-empty
      // keyword must end with its own space.
      Writer.Append("ALTER TABLE " + Writer.QuoteIdentifier(action.TableName) + " " + GetAddKeyword() + "COLUMN ");
      GenerateColumnDefinition(action.Column);
      EndStatement();
    }

    public virtual void GenerateAlterColumn(DbAlterColumnAction action)
    {
      // The column definition follows the keyword with no separator, so GetAlterColumnKeyword must
      // end with whatever space it needs.
      Writer.Append("ALTER TABLE " + Writer.QuoteIdentifier(action.TableName) + " " + GetAlterColumnKeyword());
      GenerateColumnDefinition(action.Column);
      EndStatement();
    }

    public virtual void GenerateRenameColumn(DbRenameColumnAction action)
    {
      WriteRenameColumn(action);
    }

    protected void WriteRenameColumn(DbRenameColumnAction action)
    {
      Writer.Append("ALTER TABLE " + Writer.QuoteIdentifier(action.TableName) + " RENAME COLUMN " + Writer.QuoteIdentifier(action.Name) + " TO " + Writer.QuoteIdentifier(action.NewName));
      EndStatement();
    }

    public virtual void GenerateDropColumn(DbDropColumnAction action)
    {
      WriteDropColumn(action);
    }

    protected void WriteDropColumn(DbDropColumnAction action)
    {
      // As with adding, the drop keyword is placed straight before "COLUMN ", so a non-empty
      // keyword must end with a space.
      Writer.Append("ALTER TABLE " + Writer.QuoteIdentifier(action.TableName) + " " + GetDropKeyword() + "COLUMN " + Writer.QuoteIdentifier(action.ColumnName));
      EndStatement();
    }

    public abstract void GenerateMoveTable(DbMoveTableAction action);

    public abstract void GenerateAddConstraint(DbAddConstraintAction action);

    public abstract void GenerateDropConstraint(DbDropConstraintAction action);

    public abstract void GenerateAddKey(DbAddKeyAction action);

    public abstract void GenerateDropKey(DbDropKeyConstraintAction action);

    protected abstract void GenerateAddForeignKey(ForeignKeyDefinition foreignKey, bool isInline);

    protected abstract void GenerateDropIndex(DbDropIndexAction action);

    protected abstract void GenerateRenameIndex(DbRenameIndexAction action);

    public void VisitDropTable(DbTableAction action)
    {
      Writer.Append(GetDropTableKeyword(action) + " " + Writer.QuoteIdentifier(action.TableName));
      EndStatement();
    }

    public void VisitDrop(DbDropIndexAction action)
    {
      // The subclass writes the index drop, but this method ends the statement; the constraint,
      // key and index-rename visits below leave ending to the subclass.
      GenerateDropIndex(action);
      EndStatement();
    }

    public void VisitDrop(DbDropConstraintAction action)
    {
      // There is no EndStatement here, so GenerateDropConstraint must end the statements it
      // writes.
      GenerateDropConstraint(action);
    }

    public void VisitDropKey(DbDropKeyConstraintAction action)
    {
      GenerateDropKey(action);
    }

    public void Visit(DbCreateIndexAction action)
    {
      // IF NOT EXISTS makes creating an index that already exists a no-op in SQLite rather than an
      // error.
      Writer.Append(action.IsUnique ? "CREATE UNIQUE INDEX IF NOT EXISTS " : "CREATE INDEX IF NOT EXISTS ");
      Writer.Append(Writer.QuoteIdentifier(action.GetObjectName()) + " ON " + Writer.QuoteIdentifier(action.TableName) + " (" + JoinNames(action.Columns) + ")");
      EndStatement();
    }

    public void Visit(DbRenameIndexAction action)
    {
      GenerateRenameIndex(action);
    }

    public void Visit(DbScriptAction action)
    {
      // The script's SQL goes into the list unchanged, as one statement.
      Writer.Append(action.Sql);
      EndStatement();
    }

    public void Visit(DbSimpleNameAction action)
    {
      // No DDL is written for this kind; reaching it stops Generate, and statements already added
      // stay in the list.
      throw new NotSupportedException(action.Kind.ToString());
    }

    public void Visit(DbOptionAction action)
    {
      throw new NotSupportedException(action.Kind.ToString());
    }

    public void Visit(DbInsertDataAction action)
    {
      throw new NotSupportedException(action.Kind.ToString());
    }

    public void Visit(DbUpdateDataAction action)
    {
      throw new NotSupportedException(action.Kind.ToString());
    }

    public void Visit(DbDeleteDataAction action)
    {
      throw new NotSupportedException(action.Kind.ToString());
    }
  }
}
