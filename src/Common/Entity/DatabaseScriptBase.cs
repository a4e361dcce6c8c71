/*
 * Supplies the base for creating, probing and dropping a model's tables on a SQLite connection,
 * with a subclass filling in names, queries and generators. CreateDatabase turns every entity set
 * into a create-table action and attaches foreign keys from the association sets; Run then sends
 * the actions through a migration generator and executes the statements with foreign keys switched
 * off. DatabaseExists and DeleteDatabase rely on the subclass's IsDatabaseEmpty and DropTables.
 * Model and tables keep their contents for the object's lifetime, and Open leaves a connection in
 * the state it found it.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Metadata.Edm;
using System.Linq;
using Kind = Devart.Common.Entity.PrimitiveTypeKind;

namespace Devart.Common.Entity
{
  internal class ProviderSettings
  {
  }

  internal abstract class ProviderFunctions
  {
  }

  internal abstract class DatabaseInfoProvider
  {
  }

  internal class ExtraOptions
  {
  }

  internal static class EdmPropertyHelper
  {
    public static IEnumerable<EdmProperty> GetKeyProperties(EntityType entityType)
    {
      return entityType.KeyProperties;
    }

    public static StoreGeneratedPattern GetStoreGeneratedPattern(EdmProperty property)
    {
      return property.StoreGeneratedPattern;
    }
  }

  internal static class TypeUsageHelper
  {
    /// <summary>
    /// False when the type is not primitive, with typeKind left as Default.
    /// </summary>
    public static bool TryGetPrimitiveTypeKind(TypeUsage type, out Kind typeKind)
    {
      typeKind = AdaptedCommandTree.GetTypeKind(type);
      return typeKind != Kind.Default;
    }
  }

  /// <summary>
  /// Collects the names of tables for the object-count query; each name goes in as a quoted
  /// literal.
  /// </summary>
  internal abstract class NameBuilder
  {
    public const string NoSchema = "";

    private List<string> names = new List<string>();

    public virtual void AddCurrentSchema()
    {
    }

    public void AddObject(string schemaName, string objectName)
    {
      names.Add(objectName);
    }

    public virtual string GetObjectClause(string schemaColumn, string nameColumn)
    {
      // With names Items and Orders, the clause is the name column, IN, and the two names in
      // parentheses, each written as a literal by FormatLiteral and joined by commas.
      return nameColumn + " IN (" + string.Join(", ", names.Select(name => TranslationContext.FormatLiteral(name))) + ")";
    }
  }

  /// <summary>
  /// Creates the model's tables (columns, keys, inline foreign keys), tells whether they are
  /// there, and drops them, through the actions and the migration generator.
  /// </summary>
  internal abstract class DatabaseScriptBase
  {
    private StoreItemCollection storeItemCollection;
    private DbConnection connection;
    private int? commandTimeout;
    private ProviderSettings providerSettings;
    /// <summary>
    /// Actions in the order they were added; Run generates SQL in this order.
    /// </summary>
    private List<ActionBase> model = new List<ActionBase>();
    /// <summary>
    /// Lets the association pass find a dependent set's create-table action to attach foreign keys
    /// to.
    /// </summary>
    private Dictionary<EntitySet, DbCreateTableAction> tables = new Dictionary<EntitySet, DbCreateTableAction>();

    protected DatabaseScriptBase(StoreItemCollection storeItemCollection, DbConnection connection, int? commandTimeout, ProviderSettings providerSettings)
    {
      this.storeItemCollection = storeItemCollection;
      this.connection = connection;
      this.commandTimeout = commandTimeout;
      this.providerSettings = providerSettings;
    }

    protected List<ActionBase> Model
    {
      get { return model; }
    }

    protected abstract void AddEntitySetConstraint(EntitySet entitySet);

    protected abstract void SetStringColumnCollation(ColumnDefinition column, EdmProperty member, Kind type);

    protected abstract DbDataTable CreateDataTable();

    internal abstract bool IsDatabaseEmpty();

    protected abstract string BuildObjectCountQuery(IEnumerable<EntitySet> entitySetList, bool deleteAll);

    protected abstract List<string> CreateEmptyNameList();

    public abstract string GetOperationDescription();

    protected abstract void DropTables(List<string> tablesToDelete);

    protected abstract string QuoteSchemaName(string name);

    protected abstract string QuoteIdentifier(string name);

    protected abstract ProviderFunctions GetProviderFunctions();

    protected abstract NameBuilder CreateNameBuilder();

    protected abstract MigrationSqlGenerator CreateMigrationGenerator();

    protected abstract DataTypesProvider CreateTypeResolver();

    protected abstract DatabaseInfoProvider CreateDatabaseInfo();

    protected abstract ExtraOptions GetExtraOptions();

    protected DbConnection GetDbConnection()
    {
      return connection;
    }

    /// <summary>
    /// Casts the services EF resolves for this connection; services of any other type throw
    /// InvalidCastException.
    /// </summary>
    protected EntityProviderContext GetProviderServices()
    {
      return (EntityProviderContext)DbProviderServices.GetProviderServices(connection);
    }

    protected DbActionFactory GetActionFactory()
    {
      return DbActionFactory.Instance;
    }

    /// <summary>
    /// Entity sets of every container; association sets are left out.
    /// </summary>
    protected List<EntitySet> GetEntitySetList()
    {
      return storeItemCollection.GetItems<EntityContainer>().SelectMany(container => container.BaseEntitySets.OfType<EntitySet>()).ToList();
    }

    protected string GetEntitySetSchemaName(EntitySet entitySet)
    {
      return entitySet.Schema;
    }

    protected string GetEntitySetTableName(EntitySet entitySet)
    {
      return AdaptedCommandTree.GetTableName(entitySet);
    }

    protected string GetObjectCountQuery(IEnumerable<EntitySet> entitySetList, bool deleteAll)
    {
      return BuildObjectCountQuery(entitySetList, deleteAll);
    }

    /// <summary>
    /// A table for the entity set, its key a primary key unless ApplyEntitySetChanges leaves it
    /// out, in which case the key column is the table's identity.
    /// </summary>
    protected virtual void PrepareEntitySet(EntitySet entitySet)
    {
      TableDefinition table = GetActionFactory().CreateTableDefinition(GetEntitySetTableName(entitySet));
      foreach (EdmProperty property in entitySet.ElementType.Properties)
      {
        ColumnDefinition column = (ColumnDefinition)table.AddColumn(property.Name);
        Kind kind;
        // The result is ignored, so a non-primitive property's column still gets Default.
        TypeUsageHelper.TryGetPrimitiveTypeKind(property.TypeUsage, out kind);
        column.PrimitiveTypeKind = kind;
        column.IsNullable = property.Nullable;
        SetStringColumnCollation(column, property, kind);
      }
      ApplyEntitySetChanges(table, entitySet);
      if (!table.PrimaryKeyColumns().Any())
      {
        foreach (ColumnDefinition column in KeyColumns(table, entitySet))
        {
          column.IsIdentity = true;
        }
      }
      tables[entitySet] = new DbCreateTableAction(table);
      Model.Add(tables[entitySet]);
    }

    protected virtual void ApplyEntitySetChanges(TableDefinition table, EntitySet entitySet)
    {
      AddPrimaryKey(table, entitySet);
    }

    protected void AddPrimaryKey(TableDefinition table, EntitySet entitySet)
    {
      foreach (ColumnDefinition column in KeyColumns(table, entitySet))
      {
        column.IsPrimaryKey = true;
      }
    }

    private static IEnumerable<ColumnDefinition> KeyColumns(TableDefinition table, EntitySet entitySet)
    {
      // Key columns in key order; a key property with no column of the same name makes First throw
      // InvalidOperationException.
      return EdmPropertyHelper.GetKeyProperties(entitySet.ElementType).Select(key => table.ColumnDefinitions().First(column => column.Name == key.Name)).ToList();
    }

    public void CreateDatabase()
    {
      // Every table is prepared before the association pass, so each dependent set's action is
      // already in tables.
      foreach (EntitySet entitySet in GetEntitySetList())
      {
        PrepareEntitySet(entitySet);
      }
      foreach (AssociationSet associationSet in storeItemCollection.GetItems<EntityContainer>().SelectMany(container => container.BaseEntitySets.OfType<AssociationSet>()))
      {
        ReferentialConstraint constraint = associationSet.ElementType.Constraint;
        // The constraint's ToRole is the dependent end that holds the foreign-key columns, and
        // FromRole is the principal end being referenced.
        EntitySet dependent = associationSet.AssociationSetEnds[constraint.ToRole.Name].EntitySet;
        EntitySet principal = associationSet.AssociationSetEnds[constraint.FromRole.Name].EntitySet;
        DbCreateTableAction table;
        if (!tables.TryGetValue(dependent, out table))
        {
          // A dependent without a prepared table goes to AddEntitySetConstraint instead of getting
          // an inline foreign key.
          AddEntitySetConstraint(dependent);
          continue;
        }
        table.ForeignKeys.Add(new ForeignKeyDefinition
        {
          Columns = constraint.ToProperties.Select(property => property.Name).ToList(),
          ReferencedTableName = GetEntitySetTableName(principal),
          ReferencedColumns = constraint.FromProperties.Select(property => property.Name).ToList(),
          OnDeleteAction = ((AssociationEndMember)constraint.FromRole).DeleteBehavior == OperationAction.Cascade
        });
      }
      Run();
    }

    public bool DatabaseExists()
    {
      // The subclass's emptiness check runs on an opened connection and is negated.
      return Open(() => !IsDatabaseEmpty());
    }

    public void DeleteDatabase()
    {
      Open(() =>
      {
        // Tables are dropped right away inside Open; the Run after it then executes whatever Model
        // holds.
        List<string> names = CreateEmptyNameList();
        names.AddRange(GetEntitySetList().Select(GetEntitySetTableName));
        DropTables(names);
        return true;
      });
      Run();
    }

    private void Run()
    {
      // Statements are built before the connection opens, so a generator failure leaves the
      // connection untouched.
      List<string> statements = CreateMigrationGenerator().Generate(Model);
      Open(() =>
      {
        // With foreign keys off, tables can be created or dropped regardless of what references
        // them; the finally switches them back ON even if a statement throws, whatever the setting
        // was before.
        CreateCommand("PRAGMA foreign_keys = OFF").ExecuteNonQuery();
        try
        {
          foreach (string sql in statements)
          {
            CreateCommand(sql).ExecuteNonQuery();
          }
        }
        finally
        {
          CreateCommand("PRAGMA foreign_keys = ON").ExecuteNonQuery();
        }
        return true;
      });
    }

    private T Open<T>(System.Func<T> work)
    {
      // Only a connection this call opened is closed, so a caller's open connection stays open
      // after work.
      bool closed = connection.State != ConnectionState.Open;
      if (closed)
        connection.Open();
      try
      {
        return work();
      }
      finally
      {
        if (closed)
          connection.Close();
      }
    }

    private DbCommand CreateCommand(string sql)
    {
      DbCommand command = connection.CreateCommand();
      command.CommandText = sql;
      // Without a timeout the command keeps the provider's default.
      if (commandTimeout.HasValue)
        command.CommandTimeout = commandTimeout.Value;
      return command;
    }

    protected object ExecuteScalar(string sql)
    {
      return CreateCommand(sql).ExecuteScalar();
    }

    /// <summary>
    /// Neither helper opens the connection, so the caller must have it open and must dispose the
    /// returned reader.
    /// </summary>
    protected DbDataReader ExecuteReader(string sql)
    {
      return CreateCommand(sql).ExecuteReader();
    }
  }
}
