/*
 * Turns a list of EF6 Code-First migration operations into SQL statements in two passes. The first
 * pass maps every operation, in order, to a list of provider actions. While doing so it tracks the
 * tables created so far and the set of all tables dropped. The second pass hands each operation's
 * actions to a generator and wraps every SQL string in a MigrationStatement. Because all actions
 * exist before any SQL is written, a foreign key added after its CREATE TABLE can still be folded
 * into that table's action. An unsupported operation anywhere throws before any statement is
 * returned.
 */
global using MigrationOperation = System.Data.Entity.Migrations.Model.MigrationOperation;
using System;
using System.Collections.Generic;
using System.Data.Common.CommandTrees;
using System.Data.Entity.Migrations.Model;
using System.Data.Entity.Migrations.Sql;
using System.Linq;
using Devart.Data.SQLite.Entity;
using Ef = System.Data.Entity.Core.Common.CommandTrees;

namespace Devart.Common.Entity.Migrations
{
  /// <summary>
  /// EF6's entry for Code-First Migrations: turns each operation into an action and has the
  /// generator that CreateGenerator gives (CreateTableGenerator for a new table) write it. A foreign
  /// key of a table that the same migration creates is written inside its CREATE TABLE, and one of
  /// a table that it drops goes with the table.
  /// </summary>
  internal abstract class MigrationBuilderBase : System.Data.Entity.Migrations.Sql.MigrationSqlGenerator
  {
    /// <summary>
    /// Provider services bound to the manifest token of the current Generate call. Null until
    /// Generate first runs, and replaced on every call.
    /// </summary>
    private EntityProviderContext services;

    protected MigrationBuilderBase(DateTime now)
    {
    }

    /// <summary>
    /// Must be set before Generate, which dereferences it to derive the per-call services.
    /// </summary>
    internal EntityProviderContext ProviderServices { get; set; }

    /// <summary>
    /// Returns the services of the latest Generate call, not ProviderServices itself, so it is null
    /// before Generate.
    /// </summary>
    protected EntityProviderContext GetProviderServices()
    {
      return services;
    }

    protected abstract MigrationSqlGenerator CreateGenerator(MigrationOperation operation);

    protected abstract SqlScript CreateTableGenerator(MigrationOperation operation);

    public override IEnumerable<MigrationStatement> Generate(IEnumerable<MigrationOperation> migrationOperations, string providerManifestToken)
    {
      // Bound first, because the history branch of CreateActions reads these services while the
      // actions are still being built.
      services = ProviderServices.WithManifestToken(providerManifestToken);
      List<KeyValuePair<MigrationOperation, List<ActionBase>>> steps = new List<KeyValuePair<MigrationOperation, List<ActionBase>>>();
      // Maps a created table's name to its action. It is filled as operations are visited, so only
      // tables created earlier in the list can receive later foreign keys.
      Dictionary<string, DbCreateTableAction> created = new Dictionary<string, DbCreateTableAction>();
      // Collected from the whole list up front, so a DropForeignKeyOperation listed before its
      // table's DropTableOperation is still recognised. Names pass through Name, the same form
      // CreateActions compares with.
      HashSet<string> dropped = new HashSet<string>(migrationOperations.OfType<DropTableOperation>().Select(operation => Name(operation.Name)));
      foreach (MigrationOperation operation in migrationOperations)
      {
        // Building every action before writing any SQL lets a later AddForeignKeyOperation append
        // to a CREATE TABLE action produced by an earlier operation.
        steps.Add(new KeyValuePair<MigrationOperation, List<ActionBase>>(operation, CreateActions(operation, created, dropped)));
      }
      List<MigrationStatement> statements = new List<MigrationStatement>();
      foreach (KeyValuePair<MigrationOperation, List<ActionBase>> step in steps)
      {
        // One generator per operation, each fed only that operation's actions.
        MigrationSqlGenerator generator = step.Key is CreateTableOperation ? (MigrationSqlGenerator)CreateTableGenerator(step.Key) : CreateGenerator(step.Key);
        // Each SQL string returned becomes its own statement, kept in operation order.
        statements.AddRange(generator.Generate(step.Value).Select(sql => new MigrationStatement { Sql = sql }));
      }
      return statements;
    }

    /// <summary>
    /// Table names are compared and stored in the form UnquoteCompositeName returns, so the created
    /// and dropped keys and the action names agree.
    /// </summary>
    private static string Name(string name)
    {
      return SQLiteQuoting.UnquoteCompositeName(name);
    }

    /// <summary>
    /// Stores the table name in that form and returns the same action, so it can be built and added
    /// in one expression.
    /// </summary>
    private static T With<T>(T action, string tableName) where T : ActionBase
    {
      action.TableName = Name(tableName);
      return action;
    }

    /// <summary>
    /// Maps one operation to its actions and may record a created table. It can return an empty
    /// list, for a foreign key folded into a created table or one dropped with its table. Any
    /// operation type without a branch throws NotSupportedException, which stops the whole Generate
    /// call.
    /// </summary>
    private List<ActionBase> CreateActions(MigrationOperation operation, Dictionary<string, DbCreateTableAction> created, HashSet<string> dropped)
    {
      List<ActionBase> actions = new List<ActionBase>();
      if (operation is CreateTableOperation)
      {
        CreateTableOperation createTable = (CreateTableOperation)operation;
        SQLiteVirtualTable table = (SQLiteVirtualTable)DbActionFactory.Instance.CreateTableDefinition(Name(createTable.Name));
        object value;
        // Optional anonymous arguments choose the table type and tokenizer. Both are parsed
        // case-insensitively, and Enum.Parse throws ArgumentException when the value names no
        // member.
        if (createTable.AnonymousArguments.TryGetValue("TableType", out value))
          table.SetTableType(Enum.Parse<SQLiteTableType>(value.ToString(), true));
        if (createTable.AnonymousArguments.TryGetValue("Tokenizer", out value))
          table.Tokenizer = Enum.Parse<SQLiteFtsTokenizer>(value.ToString(), true);
        List<string> keys = createTable.PrimaryKey == null ? new List<string>() : createTable.PrimaryKey.Columns.ToList();
        // The key becomes an identity column only when it has exactly one column and that column
        // is identity. Key (Id) with Id identity gives Id IsIdentity true and IsPrimaryKey false.
        // Key (A, B) gives both IsPrimaryKey true and neither identity. With no primary key, no
        // column gets either flag.
        bool identityKey = keys.Count == 1 && createTable.Columns.Any(column => column.Name == keys[0] && column.IsIdentity);
        foreach (ColumnModel model in createTable.Columns)
        {
          ColumnDefinition column = AddColumn(table, model);
          column.IsIdentity = identityKey && keys.Contains(model.Name);
          column.IsPrimaryKey = !identityKey && keys.Contains(model.Name);
        }
        DbCreateTableAction action = new DbCreateTableAction(table);
        // Keyed by the definition's table name; a second creation of the same name replaces the
        // entry.
        created[table.TableName()] = action;
        actions.Add(action);
      }
      else if (operation is AddForeignKeyOperation)
      {
        AddForeignKeyOperation addForeignKey = (AddForeignKeyOperation)operation;
        ForeignKeyDefinition foreignKey = new ForeignKeyDefinition
        {
          Columns = addForeignKey.DependentColumns.ToList(),
          ReferencedTableName = Name(addForeignKey.PrincipalTable),
          ReferencedColumns = addForeignKey.PrincipalColumns.ToList(),
          OnDeleteAction = addForeignKey.CascadeDelete
        };
        DbCreateTableAction createTable;
        // If this migration created the dependent table earlier, the key joins that CREATE TABLE
        // and this operation yields no action. Otherwise an add-constraint action on the dependent
        // table is emitted.
        if (created.TryGetValue(Name(addForeignKey.DependentTable), out createTable))
          createTable.ForeignKeys.Add(foreignKey);
        else
          actions.Add(With(new DbAddConstraintAction(), addForeignKey.DependentTable));
      }
      else if (operation is AddColumnOperation)
      {
        AddColumnOperation addColumn = (AddColumnOperation)operation;
        DbAddColumnAction action = With(new DbAddColumnAction(), addColumn.Table);
        // A table definition named after the target table is made only to build the column; the
        // action keeps just the column.
        action.Column = AddColumn(DbActionFactory.Instance.CreateTableDefinition(action.TableName), addColumn.Column);
        actions.Add(action);
      }
      else if (operation is AlterColumnOperation)
      {
        AlterColumnOperation alterColumn = (AlterColumnOperation)operation;
        DbAlterColumnAction action = With(new DbAlterColumnAction(), alterColumn.Table);
        action.Column = AddColumn(DbActionFactory.Instance.CreateTableDefinition(action.TableName), alterColumn.Column);
        actions.Add(action);
      }
      else if (operation is RenameColumnOperation)
      {
        RenameColumnOperation renameColumn = (RenameColumnOperation)operation;
        DbRenameColumnAction action = With(new DbRenameColumnAction(), renameColumn.Table);
        action.Name = renameColumn.Name;
        action.NewName = renameColumn.NewName;
        actions.Add(action);
      }
      else if (operation is DropColumnOperation)
      {
        DbDropColumnAction action = With(new DbDropColumnAction(), ((DropColumnOperation)operation).Table);
        action.ColumnName = ((DropColumnOperation)operation).Name;
        actions.Add(action);
      }
      else if (operation is DropTableOperation)
        actions.Add(With(DbActionFactory.Instance.CreateDropTableAction(), ((DropTableOperation)operation).Name));
      else if (operation is MoveTableOperation)
        actions.Add(With(new DbMoveTableAction(), ((MoveTableOperation)operation).Name));
      else if (operation is AddPrimaryKeyOperation)
        actions.Add(With(new DbAddKeyAction(), ((AddPrimaryKeyOperation)operation).Table));
      else if (operation is DropPrimaryKeyOperation)
        actions.Add(With(DbActionFactory.Instance.CreateDropKeyAction(), ((DropPrimaryKeyOperation)operation).Table));
      else if (operation is DropForeignKeyOperation)
      {
        // A foreign key whose dependent table this migration drops yields nothing, because the key
        // goes with the table.
        if (!dropped.Contains(Name(((DropForeignKeyOperation)operation).DependentTable)))
          actions.Add(With(DbActionFactory.Instance.CreateDropConstraintAction(), ((DropForeignKeyOperation)operation).DependentTable));
      }
      else if (operation is CreateIndexOperation)
      {
        CreateIndexOperation createIndex = (CreateIndexOperation)operation;
        DbCreateIndexAction action = With(new DbCreateIndexAction(), createIndex.Table);
        action.SetObjectName(createIndex.Name);
        action.Columns = createIndex.Columns.ToList();
        action.IsUnique = createIndex.IsUnique;
        actions.Add(action);
      }
      else if (operation is DropIndexOperation)
      {
        DropIndexOperation dropIndex = (DropIndexOperation)operation;
        DbDropIndexAction action = With(DbActionFactory.Instance.CreateDropIndexAction(), dropIndex.Table);
        object ifExists;
        action.SetObjectName(dropIndex.Name);
        // IfExists is set only when the argument is present and is the boolean true; a string such
        // as "true" leaves it false.
        action.SetIfExists(dropIndex.AnonymousArguments.TryGetValue("IfExists", out ifExists) && true.Equals(ifExists));
        actions.Add(action);
      }
      else if (operation is RenameIndexOperation)
        actions.Add(With(new DbRenameIndexAction(), ((RenameIndexOperation)operation).Table));
      else if (operation is HistoryOperation)
      {
        // Each command tree is adapted to the provider's modification tree and written as DML by
        // the services bound in Generate, giving one script action per tree.
        foreach (Ef.DbModificationCommandTree tree in ((HistoryOperation)operation).CommandTrees)
        {
          ModificationCommandTree modification = ((AdaptedCommandTree)new DbCommandTreeAdapter(new CommandTreeSource(tree)).GetCommandTree()).GetModificationTree();
          actions.Add(new DbScriptAction(services.CreateDmlGenerator().Generate(modification, null)));
        }
      }
      else if (operation is SqlOperation)
        actions.Add(new DbScriptAction(((SqlOperation)operation).Sql));
      else
        throw new NotSupportedException(string.Format("The migration operation '{0}' is not supported by SQLite.", operation.GetType().Name));
      return actions;
    }

    /// <summary>
    /// Adds the column to the given definition and copies its type, nullability and default. An
    /// unspecified IsNullable counts as nullable; only an explicit false makes the column NOT NULL.
    /// Default SQL takes precedence over a default value, which is formatted as a literal. With
    /// neither, the default is null.
    /// </summary>
    private static ColumnDefinition AddColumn(TableDefinition table, ColumnModel model)
    {
      ColumnDefinition column = (ColumnDefinition)table.AddColumn(model.Name);
      column.PrimitiveTypeKind = (PrimitiveTypeKind)model.Type;
      column.IsNullable = model.IsNullable != false;
      column.DefaultValue = model.DefaultValueSql ?? (model.DefaultValue == null ? null : TranslationContext.FormatLiteral(model.DefaultValue));
      return column;
    }
  }
}
