/*
 * SQLite version of the database script builder: it decides whether the target database is empty
 * and queues drop actions for every user table. It supplies the shared DatabaseScriptBase with
 * SQLite name building, quoting, data types, a migration SQL generator and provider settings.
 * While each entity set is prepared, it notes whether the set has a single integer identity key;
 * if so, it skips adding a separate primary key. Emptiness checks and the list of tables to drop
 * both come from sqlite_master.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity.Core.Metadata.Edm;
using System.Linq;
using System.Text;
using Devart.Common;
using Devart.Common.Entity;
using Devart.Data.SQLite.Entity.Configuration;
using PrimitiveTypeKind = Devart.Common.Entity.PrimitiveTypeKind;

namespace Devart.Data.SQLite.Entity
{
  internal class SQLiteDatabaseCleaner : DatabaseScriptBase
  {
    private Dictionary<string, int> ColumnIndexMap;
    private bool hasIntegerIdentityKey;

    internal SQLiteDatabaseCleaner(StoreItemCollection storeItemCollection,
      DbConnection connection, int? commandTimeout, ProviderSettings providerSettings)
      : base(storeItemCollection, connection, commandTimeout, providerSettings)
    {
      ColumnIndexMap = new Dictionary<string, int>();
    }

    /// <summary>
    /// The flag is raised only for exactly one key property whose store-generated pattern is
    /// Identity and whose type is Int32 or Int64. A composite key or a Guid identity leaves it
    /// false. The flag is reset after the base call, so it never carries over to the next entity
    /// set.
    /// </summary>
    protected override void PrepareEntitySet(EntitySet entitySet)
    {
      IEnumerable<EdmProperty> keys = EdmPropertyHelper.GetKeyProperties(entitySet.ElementType);

      if (keys.Count() == 1)
      {
        EdmProperty prop = keys.First();
        if (EdmPropertyHelper.GetStoreGeneratedPattern(prop) == StoreGeneratedPattern.Identity)
        {
          PrimitiveTypeKind keyType;
          // A key whose primitive kind cannot be resolved aborts preparation with
          // InvalidOperationException rather than guessing a type.
          if (!TypeUsageHelper.TryGetPrimitiveTypeKind(prop.TypeUsage, out keyType))
            throw new InvalidOperationException();

          if (keyType == PrimitiveTypeKind.Int64 || keyType == PrimitiveTypeKind.Int32)
          {
            hasIntegerIdentityKey = true;
          }
        }
      }

      base.PrepareEntitySet(entitySet);
      hasIntegerIdentityKey = false;
    }

    /// <summary>
    /// While hasIntegerIdentityKey is set, no separate primary key is added to the table.
    /// </summary>
    protected override void ApplyEntitySetChanges(TableDefinition table, EntitySet entitySet)
    {
      if (hasIntegerIdentityKey == false)
        base.AddPrimaryKey(table, entitySet);
    }

    protected override void AddEntitySetConstraint(EntitySet entitySet)
    {
      throw new NotSupportedException("SQLite does not support adding a constraint.");
    }

    protected override void SetStringColumnCollation(ColumnDefinition column, EdmProperty member, PrimitiveTypeKind type)
    {
      if (type == PrimitiveTypeKind.String)
      {
        SQLiteColumnCollation sqlColumn = (SQLiteColumnCollation)column;
        sqlColumn.SetCollation(SQLiteEntityProviderConfig.Instance.DatabaseScript.Column.StringColumnCollation);
        sqlColumn.SetCustomCollation(SQLiteEntityProviderConfig.Instance.DatabaseScript.Column.StringColumnCustomCollationName);
      }
    }

    protected override DbDataTable CreateDataTable()
    {
      return new SQLiteDataTable();
    }

    protected SQLiteConnection GetConnection()
    {
      return GetDbConnection() as SQLiteConnection;
    }

    /// <summary>
    /// With no entity sets, the answer is false unless the delete behaviour covers all schema
    /// objects. The count query result is then compared against zero.
    /// </summary>
    internal override bool IsDatabaseEmpty()
    {
      // With no entity sets, the query counts every row in sqlite_master; otherwise it counts only
      // the rows matching the model's table names. Example: no sets and behaviour AllSchemaObjects
      // gives select count(*) from sqlite_master, and a zero count means empty.
      List<EntitySet> entitySetList = GetEntitySetList();
      bool deleteAll = entitySetList.Count == 0;
      if (deleteAll && SQLiteEntityProviderConfig.Instance.DatabaseScript.DeleteDatabaseBehaviour != DeleteDatabaseBehaviour.AllSchemaObjects)
        return false;
      string sql = GetObjectCountQuery(entitySetList, deleteAll);
      return Convert.ToInt32(ExecuteScalar(sql)) == 0;
    }

    protected override string BuildObjectCountQuery(IEnumerable<EntitySet> entitySetList, bool deleteAll)
    {
      NameBuilder names = CreateNameBuilder();
      // The current schema is added for the delete-all case, but the where clause below is written
      // only when deleteAll is false, so that case counts all of sqlite_master.
      if (deleteAll)
        names.AddCurrentSchema();
      foreach (EntitySet set in entitySetList)
      {
        string schemaName = GetEntitySetSchemaName(set);
        string tableName = GetEntitySetTableName(set);
        // Tables without a schema are registered under NameBuilder.NoSchema so the name builder
        // can still match them by name alone.
        if (string.IsNullOrEmpty(schemaName))
          schemaName = NameBuilder.NoSchema;
        names.AddObject(schemaName, tableName);
      }

      StringBuilder sb = new StringBuilder(200);
      sb.AppendLine("select count(*)");
      sb.AppendLine("  from sqlite_master");
      if (!deleteAll)
      {
        sb.Append(" where ");
        sb.Append(names.GetObjectClause(null, "name"));
      }
      return sb.ToString();
    }

    protected override List<string> CreateEmptyNameList()
    {
      return new List<string>();
    }

    public override string GetOperationDescription()
    {
      return "Deleting all database objects";
    }

    /// <summary>
    /// The tablesToDelete argument is not read. The table list comes straight from sqlite_master,
    /// and nothing happens unless the connection is a SQLiteConnection.
    /// </summary>
    protected override void DropTables(List<string> tablesToDelete)
    {
      if (GetConnection() == null)
        return;

      List<string> tablesToDrop = new List<string>();

      string sqlToGetTableNames = "SELECT tbl_name FROM sqlite_master WHERE type = 'table'";
      // Names are collected first and actions are built only after the reader is disposed, so no
      // reader stays open while the model is changed.
      using (DbDataReader reader = ExecuteReader(sqlToGetTableNames))
      {
        while (reader.Read())
        {
          string tableName = reader.GetString(0);

          // sqlite_sequence is skipped because SQLite manages that table itself; every other table
          // gets a drop action appended to Model.
          if (tableName != "sqlite_sequence")
          {
            tablesToDrop.Add(tableName);
          }
        }
      }

      foreach (string tableName in tablesToDrop)
      {
        DbTableAction action = GetActionFactory().CreateDropTableAction();
        action.TableName = QuoteSchemaName(tableName);
        Model.Add(action);
      }
    }

    protected override string QuoteSchemaName(string name)
    {
      return SQLiteQuoting.UnquoteCompositeName(name);
    }

    protected override string QuoteIdentifier(string name)
    {
      return SQLiteQuoting.Quote(name);
    }

    protected override ProviderFunctions GetProviderFunctions()
    {
      return SQLiteFunctions.Instance;
    }

    protected override NameBuilder CreateNameBuilder()
    {
      return new SQLiteNameBuilder();
    }

    protected override MigrationSqlGenerator CreateMigrationGenerator()
    {
      return new SQLiteMigrationSqlGenerator(GetProviderContext());
    }

    protected override DataTypesProvider CreateTypeResolver()
    {
      return SQLiteDataTypes.Instance;
    }

    protected override DatabaseInfoProvider CreateDatabaseInfo()
    {
      return SQLiteProviderSettings.Instance;
    }

    protected override ExtraOptions GetExtraOptions()
    {
      return null;
    }

    protected SQLiteProviderServices GetProviderContext()
    {
      return (SQLiteProviderServices)GetProviderServices();
    }
  }
}
