/*
 * Connects Entity Framework 6 to SQLite. The shared Instance registers itself and a factory for
 * migration SQL generators. It reports the connection's server version as the manifest token and
 * builds the type manifest from embedded XML. Each command tree becomes a store command: queries
 * are written by SQLiteSqlGenerator, and inserts, updates and deletes by a SQLiteDmlGenerator
 * bound to this provider. WithManifestToken makes per-version copies, and those copies decide
 * whether column rename and drop are available. Create, exists and delete go to a new
 * SQLiteDatabaseCleaner on each call, so nothing is kept between them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Common.CommandTrees;
using System.Data.Entity.Core;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure.DependencyResolution;
using System.Linq;
using System.Xml;
using Devart.Common.Entity;
using Devart.Data.SQLite.Entity.Migrations;
using Kind = Devart.Common.Entity.PrimitiveTypeKind;
using PrimitiveTypeKind = System.Data.Entity.Core.Metadata.Edm.PrimitiveTypeKind;

namespace Devart.Data.SQLite.Entity
{
  /// <summary>
  /// An empty abstract base between EntityProviderContext and the provider. SQLiteSqlWriter and
  /// SQLiteDmlStatementContext take it as their context type.
  /// </summary>
  public abstract class SQLiteProviderContext : EntityProviderContext
  {
  }

  /// <summary>
  /// The provider's start: EF6 loads it by invariant name and calls it for the manifest and for
  /// every command.
  /// </summary>
  public sealed class SQLiteProviderServices : SQLiteProviderContext
  {
    /// <summary>
    /// Key under which the migration generator factory is registered. Tests also pass it to
    /// DbConnectionInfo and to the dependency resolver.
    /// </summary>
    public const string ProviderInvariantName = "BackEnd.SQLite";

    /// <summary>
    /// Built by the private parameterless constructor, so the registration and the resolver are set
    /// up once, when the type initializes.
    /// </summary>
    public static readonly SQLiteProviderServices Instance = new SQLiteProviderServices();

    /// <summary>
    /// Set only by the token constructor and null on Instance. Version.Parse throws on null, so
    /// ServerVersion and the two Supports checks work only on instances from WithManifestToken.
    /// </summary>
    private string manifestToken;

    /// <summary>
    /// Registers under "SQLite" and adds a resolver keyed by the invariant name. Each call of the
    /// resolved Func gives a new SqliteMigrationBuilder, stamped with the time it was made and
    /// pointing back at this shared instance.
    /// </summary>
    private SQLiteProviderServices()
    {
      Registry.Instance.Register("SQLite", this);
      AddDependencyResolver(new SingletonDependencyResolver<Func<System.Data.Entity.Migrations.Sql.MigrationSqlGenerator>>(
        () => new SqliteMigrationBuilder(DateTime.Now) { ProviderServices = this }, ProviderInvariantName));
    }

    /// <summary>
    /// Unlike the shared constructor, this one neither registers nor adds a resolver; it only
    /// carries the token.
    /// </summary>
    private SQLiteProviderServices(string manifestToken)
    {
      this.manifestToken = manifestToken;
    }

    /// <summary>
    /// Parses the token read from the connection, for example "3.40.0" gives 3.40.0. Version.Parse
    /// needs two to four numeric parts.
    /// </summary>
    internal Version ServerVersion
    {
      get { return Version.Parse(manifestToken); }
    }

    internal bool SupportsColumnRename
    {
      // Version compares part by part, and a missing build counts as -1. So 3.24.0 gives false,
      // while 3.25.0 (build 0 > -1) and 3.40.0 give true.
      get { return ServerVersion >= new Version(3, 25); }
    }

    internal bool SupportsColumnDrop
    {
      // For example 3.34.0 gives false and 3.35.0 gives true.
      get { return ServerVersion >= new Version(3, 35); }
    }

    /// <summary>
    /// Each cleaner gets the store metadata, the caller's connection and timeout, and default
    /// ProviderSettings.
    /// </summary>
    protected override void DbCreateDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
    {
      new SQLiteDatabaseCleaner(storeItemCollection, connection, commandTimeout, new ProviderSettings()).CreateDatabase();
    }

    protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
    {
      return new SQLiteDatabaseCleaner(storeItemCollection, connection, commandTimeout, new ProviderSettings()).DatabaseExists();
    }

    protected override void DbDeleteDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
    {
      new SQLiteDatabaseCleaner(storeItemCollection, connection, commandTimeout, new ProviderSettings()).DeleteDatabase();
    }

    internal override DataTypesProvider GetDataTypes()
    {
      return SQLiteDataTypes.Instance;
    }

    /// <summary>
    /// The generator is bound to this instance, so a per-token copy hands on its own version.
    /// </summary>
    internal override DmlGeneratorBase CreateDmlGenerator()
    {
      return new SQLiteDmlGenerator(this);
    }

    /// <summary>
    /// Returns a new object rather than Instance, so the token stays with that copy and the shared
    /// singleton is left unchanged.
    /// </summary>
    internal override EntityProviderContext WithManifestToken(string manifestToken)
    {
      return new SQLiteProviderServices(manifestToken);
    }

    /// <summary>
    /// Opens the connection only if it was not open, and closes only what it opened, so a caller's
    /// open connection stays open. The version string it returns is what ServerVersion later
    /// parses.
    /// </summary>
    protected override string GetDbProviderManifestToken(DbConnection connection)
    {
      bool closed = connection.State != ConnectionState.Open;
      if (closed)
        connection.Open();
      try
      {
        return connection.ServerVersion;
      }
      finally
      {
        if (closed)
          connection.Close();
      }
    }

    /// <summary>
    /// The token is not read, so every version gets the same manifest from the embedded XML.
    /// </summary>
    protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
    {
      return new SQLiteProviderManifest();
    }

    /// <summary>
    /// Adapts the EF tree to the shared expression model. A tree with a query is written by
    /// SQLiteSqlGenerator, and its result shape comes from the projection. Otherwise it is a
    /// modification: the DML generator writes the text, may change storeCommand, and the RETURNING
    /// list, if any, gives the result shape. Each tree parameter gets a typed store parameter with
    /// no value. The result is wrapped with the result types, the DML generator (null for queries)
    /// and this provider.
    /// </summary>
    protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
    {
      AdaptedCommandTree tree = (AdaptedCommandTree)new DbCommandTreeAdapter(new CommandTreeSource(commandTree)).GetCommandTree();
      Devart.Data.SQLite.SQLiteCommand storeCommand = new Devart.Data.SQLite.SQLiteCommand();
      Devart.Common.Entity.DbExpression results = tree.GetQuery();
      SQLiteDmlGenerator dmlGenerator = null;
      if (results != null)
      {
        storeCommand.CommandText = SQLiteSqlGenerator.GetInstance().Generate(results);
        // Casting to ProjectExpression requires the query's root to be a projection, else
        // InvalidCastException. Only the projected list is kept, for the result types.
        results = ((ProjectExpression)results).Projection;
      }
      else
      {
        dmlGenerator = new SQLiteDmlGenerator(this);
        storeCommand.CommandText = dmlGenerator.Generate(tree.GetModificationTree(), storeCommand);
        results = tree.GetModificationTree().Returning();
      }
      foreach (KeyValuePair<string, TypeUsage> parameter in commandTree.Parameters)
      {
        SQLiteParameter storeParameter = new SQLiteParameter();
        storeParameter.ParameterName = parameter.Key;
        storeParameter.DbType = DmlGeneratorBase.GetDbType(AdaptedCommandTree.GetTypeKind(parameter.Value));
        storeCommand.Parameters.Add(storeParameter);
      }
      // Without a RETURNING list, results stays null and so does resultTypes. Otherwise one type
      // is resolved per item, in column order.
      List<ITypeDescriptor> resultTypes = results == null ? null : ((SingleElementListExpression)results).Items
        .Select(item => DbExpressionTypeResolver.GetExpressionType(item.Expression)).ToList();
      return CreateCommandDefinition(new SQLiteCommand(storeCommand, new EntityCommandInfo(), resultTypes, 0, dmlGenerator, this));
    }
  }

  /// <summary>
  /// Two-way map between shared type kinds and SQLite store type names. Each name occurs once as a
  /// value, so the reverse lookup is unique.
  /// </summary>
  internal class SQLiteDataTypes : DataTypesProvider
  {
    public static readonly SQLiteDataTypes Instance = new SQLiteDataTypes();

    private static readonly Dictionary<Kind, string> storeTypeNames = new Dictionary<Kind, string>
    {
      { Kind.Binary, "blob" }, { Kind.Boolean, "boolean" }, { Kind.Byte, "tinyint" }, { Kind.DateTime, "datetime" },
      { Kind.Decimal, "numeric" }, { Kind.Double, "double" }, { Kind.Guid, "guid" }, { Kind.Single, "real" },
      { Kind.Int16, "smallint" }, { Kind.Int32, "int32" }, { Kind.Int64, "integer" }, { Kind.String, "text" }
    };

    /// <summary>
    /// A kind with no entry throws ProviderIncompatibleException naming the kind, rather than
    /// falling back to some other type.
    /// </summary>
    public override string GetStoreTypeName(Kind typeKind)
    {
      string name;
      if (!storeTypeNames.TryGetValue(typeKind, out name))
        throw new ProviderIncompatibleException(string.Format("The type '{0}' is not supported by SQLite.", typeKind));
      return name;
    }

    /// <summary>
    /// Lowercases first, so "INTEGER" and "BIGINT" both give Int64; "bigint" is an extra alias
    /// because Int64's own name is "integer". Any other name must equal a table value exactly,
    /// otherwise First throws InvalidOperationException; a null name throws before the lookup.
    /// </summary>
    public override Kind GetTypeKind(string storeTypeName)
    {
      string name = storeTypeName.ToLowerInvariant();
      return name == "bigint" ? Kind.Int64 : storeTypeNames.First(pair => pair.Value == name).Key;
    }
  }

  /// <summary>
  /// The store types of the embedded manifest XML, mapped to EDM types and back through
  /// SQLiteDataTypes.
  /// </summary>
  internal class SQLiteProviderManifest : DbXmlEnabledProviderManifest
  {
    public SQLiteProviderManifest()
      : base(XmlReader.Create(typeof(SQLiteProviderManifest).Assembly.GetManifestResourceStream("SQLiteProviderManifest.xml")))
    {
    }

    /// <summary>
    /// Tells EF6 it may pass IN expressions to this provider instead of expanding them into OR
    /// chains.
    /// </summary>
    public override bool SupportsInExpression()
    {
      return true;
    }

    /// <summary>
    /// Every information type is refused, and the exception's message is the requested type.
    /// </summary>
    protected override XmlReader GetDbInformation(string informationType)
    {
      throw new ProviderIncompatibleException(informationType);
    }

    /// <summary>
    /// The store name goes through SQLiteDataTypes, and the kind is cast by number to EF's
    /// PrimitiveTypeKind. This relies on the two enums sharing values.
    /// </summary>
    public override TypeUsage GetEdmType(TypeUsage storeType)
    {
      Kind kind = SQLiteDataTypes.Instance.GetTypeKind(storeType.EdmType.Name);
      return CreateTypeUsage(PrimitiveType.GetEdmPrimitiveType((PrimitiveTypeKind)kind), storeType);
    }

    /// <summary>
    /// Reverse of GetEdmType. The indexer throws if the manifest XML defines no store type under
    /// the chosen name, for example "int32" for Int32.
    /// </summary>
    public override TypeUsage GetStoreType(TypeUsage edmType)
    {
      Kind kind = (Kind)((PrimitiveType)edmType.EdmType).PrimitiveTypeKind;
      return CreateTypeUsage(StoreTypeNameToStorePrimitiveType[SQLiteDataTypes.Instance.GetStoreTypeName(kind)], edmType);
    }

    /// <summary>
    /// Copies only the facets each type uses. Strings become Unicode and not fixed-length, and
    /// binaries not fixed-length; both keep MaxLength only when it is set and bounded, so MaxLength
    /// 50 stays 50 and Max is dropped. A decimal keeps precision and scale only when both are
    /// present, else it gets EF's default. Every other type loses all facets.
    /// </summary>
    private static TypeUsage CreateTypeUsage(PrimitiveType type, TypeUsage facets)
    {
      Facet maxLength;
      bool bounded = facets.Facets.TryGetValue("MaxLength", false, out maxLength) && !maxLength.IsUnbounded && maxLength.Value != null;
      Facet precision;
      Facet scale;
      switch (type.PrimitiveTypeKind)
      {
        case PrimitiveTypeKind.String:
          return bounded ? TypeUsage.CreateStringTypeUsage(type, true, false, (int)maxLength.Value) : TypeUsage.CreateStringTypeUsage(type, true, false);
        case PrimitiveTypeKind.Binary:
          return bounded ? TypeUsage.CreateBinaryTypeUsage(type, false, (int)maxLength.Value) : TypeUsage.CreateBinaryTypeUsage(type, false);
        case PrimitiveTypeKind.Decimal:
          if (facets.Facets.TryGetValue("Precision", false, out precision) && precision.Value != null
            && facets.Facets.TryGetValue("Scale", false, out scale) && scale.Value != null)
            return TypeUsage.CreateDecimalTypeUsage(type, (byte)precision.Value, (byte)scale.Value);
          return TypeUsage.CreateDecimalTypeUsage(type);
        default:
          return TypeUsage.CreateDefaultTypeUsage(type);
      }
    }
  }
}
