/*
 * Runs EF6 code-based migrations against SQLite files through the provider's migration SQL
 * generator. Bare is an empty model, and every SQLiteMigration reports the same compressed
 * snapshot of it as its Target. CreateShop and DropShop make up the ShopMigrations chain, in Id
 * order. AddRequiredStock sits in another namespace and is found only by FailingShopMigrations,
 * which reads the same history. The tests check sqlite_master, the history rows, and which
 * operations the generator refuses at given versions.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Infrastructure.DependencyResolution;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Data.Entity.Migrations.Model;
using System.Data.Entity.Migrations.Sql;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using Devart.Data.SQLite;
using Devart.Data.SQLite.Entity;
using Xunit;

namespace BackEnd.Tests
{
  public class Bare : DbContext
  {
    static Bare()
    {
      Database.SetInitializer<Bare>(null);
    }

    /// <summary>
    /// An in-memory database: Bare only supplies a model for the EDMX snapshot, so no file is
    /// touched.
    /// </summary>
    public Bare()
      : base(new SQLiteConnection("Data Source=:memory:"), true)
    {
    }
  }

  public abstract class SQLiteMigration : DbMigration, IMigrationMetadata
  {
    /// <summary>
    /// Lazy builds the snapshot once for all migrations. The using blocks dispose the XML writer
    /// and GZipStream before ToArray, so the compressed data is complete; MemoryStream.ToArray
    /// still works after the stream is closed.
    /// </summary>
    private static readonly Lazy<string> target = new Lazy<string>(() =>
    {
      MemoryStream stream = new MemoryStream();
      using (GZipStream zip = new GZipStream(stream, CompressionMode.Compress))
      using (XmlWriter writer = XmlWriter.Create(zip))
        EdmxWriter.WriteEdmx(new Bare(), writer);
      return Convert.ToBase64String(stream.ToArray());
    });

    public abstract string Id { get; }

    public string Source => null;

    /// <summary>
    /// EF6 stores this gzip/base64 EDMX in the history table as the model after the migration.
    /// </summary>
    public string Target => target.Value;
  }

  public class CreateShop : SQLiteMigration
  {
    /// <summary>
    /// Ids sort by their timestamp prefix, so CreateShop runs before DropShop. Update("CreateShop")
    /// finds it by the name after the underscore.
    /// </summary>
    public override string Id => "202001010000001_CreateShop";

    public override void Up()
    {
      // Creates tables with a foreign key and index, then adds, renames and drops columns on
      // tables made in the same migration. The anonymous annotations make Docs an FTS4 table with
      // the porter tokenizer.
      CreateTable("dbo.Items", c => new { Id = c.Int(nullable: false, identity: true), Name = c.String(), Old = c.String() }).PrimaryKey(t => t.Id);
      CreateTable("dbo.Orders", c => new { Id = c.Int(nullable: false, identity: true), ItemId = c.Int(nullable: false), Note = c.String() })
        .PrimaryKey(t => t.Id).ForeignKey("dbo.Items", t => t.ItemId, cascadeDelete: true).Index(t => t.ItemId);
      AddColumn("dbo.Items", "Price", c => c.Decimal());
      RenameColumn("dbo.Orders", "Note", "Remark");
      DropColumn("dbo.Items", "Old");
      // The "dbo." schema is dropped from names, and the test expects "CREATE VIRTUAL TABLE Docs
      // USING fts4(Body, tokenize=porter)".
      CreateTable("dbo.Docs", c => new { Body = c.String() }, new { TableType = "Fts4", Tokenizer = "Porter" });
    }

    public override void Down()
    {
      // The foreign key and index go first, then Orders before the Items table it references.
      DropForeignKey("dbo.Orders", "ItemId", "dbo.Items");
      DropIndex("dbo.Orders", new[] { "ItemId" });
      DropTable("dbo.Orders");
      DropTable("dbo.Items");
      DropTable("dbo.Docs");
    }
  }

  public class DropShop : SQLiteMigration
  {
    public override string Id => "202001010000002_DropShop";

    public override void Up()
    {
      // The IfExists annotation goes with the index drop, ahead of dropping its table.
      DropIndex("dbo.Orders", "IX_ItemId", new { IfExists = true });
      DropTable("dbo.Orders");
      AddColumn("dbo.Items", "Stock", c => c.Int());
    }

    public override void Down()
    {
      DropColumn("dbo.Items", "Stock");
      CreateTable("dbo.Orders", c => new { Id = c.Int(nullable: false, identity: true), ItemId = c.Int(nullable: false), Remark = c.String() })
        .PrimaryKey(t => t.Id).Index(t => t.ItemId);
      // After migrating down to CreateShop, the test expects this key inside Orders' table
      // definition, while Rejected expects a lone AddForeignKeyOperation to be refused.
      AddForeignKey("dbo.Orders", "ItemId", "dbo.Items", "Id", cascadeDelete: true);
    }
  }

  public class ShopMigrations : DbMigrationsConfiguration<Bare>
  {
    /// <summary>
    /// Migrations are found by exact namespace, so BackEnd.Tests.Failing's migration is left out.
    /// </summary>
    public ShopMigrations(string path)
    {
      TargetDatabase = new DbConnectionInfo("Data Source=" + path, SQLiteProviderServices.ProviderInvariantName);
      MigrationsAssembly = typeof(ShopMigrations).Assembly;
      MigrationsNamespace = typeof(ShopMigrations).Namespace;
    }
  }

  public class FailingShopMigrations : ShopMigrations
  {
    public FailingShopMigrations(string path)
      : base(path)
    {
      // Switches to the namespace holding only AddRequiredStock.
      MigrationsNamespace = typeof(Failing.AddRequiredStock).Namespace;
      // The default context key would be this class's full name. Using ShopMigrations' key makes
      // the migrator read and write the same history rows.
      ContextKey = typeof(ShopMigrations).ToString();
    }
  }

  public class MigrationTests
  {
    /// <summary>
    /// Opens a new connection per call and returns the first column of every row as a string.
    /// </summary>
    private static List<string> Query(string path, string sql)
    {
      List<string> rows = new List<string>();
      using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + path))
      {
        connection.Open();
        System.Data.Common.DbCommand command = connection.CreateCommand();
        command.CommandText = sql;
        using (System.Data.Common.DbDataReader reader = command.ExecuteReader())
          while (reader.Read())
          {
            rows.Add(reader.GetString(0));
          }
      }
      return rows;
    }

    [Fact]
    public void MigratorCreatesTablesAndKeepsHistory()
    {
      string path = TestDatabase.Create("");
      new DbMigrator(new ShopMigrations(path)).Update("CreateShop");
      // LIKE's _ matches any one character, so 'Docs_%' skips FTS4's Docs-prefixed shadow tables
      // but not Docs itself. '_' sorts after capital letters, so the order is Docs, Items, Orders,
      // __MigrationHistory.
      List<string> tables = Query(path, "SELECT sql FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite%' AND name NOT LIKE 'Docs_%' ORDER BY name");
      Assert.Equal(4, tables.Count);
      Assert.StartsWith("CREATE VIRTUAL TABLE Docs USING fts4(Body, tokenize=porter)", tables[0]);
      Assert.Contains("\"Id\" INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT", tables[1]);
      Assert.Contains("\"Price\" numeric", tables[1]);
      Assert.DoesNotContain("Old", tables[1]);
      Assert.Contains("\"Remark\" text, FOREIGN KEY (\"ItemId\") REFERENCES Items (\"Id\") ON DELETE CASCADE", tables[2]);
      Assert.Contains("__MigrationHistory", tables[3]);
      // The index on ItemId gets EF's default name IX_ItemId.
      Assert.Equal(new[] { "IX_ItemId" }, Query(path, "SELECT name FROM sqlite_master WHERE type = 'index' AND name NOT LIKE 'sqlite%'"));

      DbMigrator migrator = new DbMigrator(new ShopMigrations(path));
      migrator.Update();
      // The second Update has nothing pending and must leave the history unchanged.
      migrator.Update();
      Assert.Equal(new[] { "202001010000001_CreateShop", "202001010000002_DropShop" }, migrator.GetDatabaseMigrations().OrderBy(id => id));
      Assert.Empty(Query(path, "SELECT name FROM sqlite_master WHERE name IN ('Orders', 'IX_ItemId')"));
    }

    [Fact]
    public void MigratorMigratesDown()
    {
      string path = TestDatabase.Create("");
      DbMigrator migrator = new DbMigrator(new ShopMigrations(path));
      migrator.Update();
      Assert.Contains("\"Stock\" int", Query(path, "SELECT sql FROM sqlite_master WHERE name = 'Items'")[0]);
      // Going back to CreateShop runs DropShop.Down.
      migrator.Update("CreateShop");
      Assert.DoesNotContain("Stock", Query(path, "SELECT sql FROM sqlite_master WHERE name = 'Items'")[0]);
      Assert.Contains("FOREIGN KEY (\"ItemId\")", Query(path, "SELECT sql FROM sqlite_master WHERE name = 'Orders'")[0]);
      Assert.Equal(new[] { "202001010000001_CreateShop" }, migrator.GetDatabaseMigrations());
      // "0" is EF6's target for the state before any migration, so every Down runs.
      migrator.Update("0");
      Assert.Empty(Query(path, "SELECT name FROM sqlite_master WHERE name IN ('Items', 'Orders', 'Docs')"));
      Assert.Empty(migrator.GetDatabaseMigrations());
      // Applying both again leaves Docs and Items, since DropShop removes Orders.
      migrator.Update();
      Assert.Equal(new[] { "Docs", "Items" }, Query(path, "SELECT name FROM sqlite_master WHERE name IN ('Items', 'Orders', 'Docs') ORDER BY name"));
      Assert.Equal(2, migrator.GetDatabaseMigrations().Count());
    }

    [Fact]
    public void FailedMigrationKeepsTheDatabase()
    {
      string path = TestDatabase.Create("");
      new DbMigrator(new ShopMigrations(path)).Update();
      // Adding a NOT NULL column with no default is refused with NotSupportedException. The tables
      // and both history rows must stay as they were.
      Assert.Throws<NotSupportedException>(() => new DbMigrator(new FailingShopMigrations(path)).Update());
      Assert.Equal(new[] { "Docs", "Items", "__MigrationHistory" }, Query(path, "SELECT name FROM sqlite_master WHERE name IN ('Docs', 'Items', '__MigrationHistory') ORDER BY name"));
      Assert.Equal(2, new DbMigrator(new ShopMigrations(path)).GetDatabaseMigrations().Count());
    }

    public static IEnumerable<object[]> Rejected()
    {
      // Each row gives an operation, a manifest token and a fragment of the expected message.
      // Rename fails at 3.24.0 and drop at 3.34.0, just below their thresholds. The others fail
      // even at 3.40.0.
      ColumnModel notNull = new ColumnModel(System.Data.Entity.Core.Metadata.Edm.PrimitiveTypeKind.Int32) { Name = "Stock", IsNullable = false };
      yield return new object[] { new AddColumnOperation("dbo.Items", notNull), "3.40.0", "Items.Stock" };
      yield return new object[] { new AlterColumnOperation("dbo.Items", notNull, false), "3.40.0", "altering" };
      yield return new object[] { new RenameColumnOperation("dbo.Items", "Name", "Title"), "3.24.0", "3.25" };
      yield return new object[] { new DropColumnOperation("dbo.Items", "Name"), "3.34.0", "3.35" };
      yield return new object[] { new AddPrimaryKeyOperation { Table = "dbo.Items", Columns = { "Id" } }, "3.40.0", "constraint" };
      yield return new object[] { new DropPrimaryKeyOperation { Table = "dbo.Items" }, "3.40.0", "constraint" };
      yield return new object[] { new AddForeignKeyOperation { DependentTable = "dbo.Orders", DependentColumns = { "ItemId" }, PrincipalTable = "dbo.Items", PrincipalColumns = { "Id" } }, "3.40.0", "constraint" };
      yield return new object[] { new DropForeignKeyOperation { DependentTable = "dbo.Orders", DependentColumns = { "ItemId" }, PrincipalTable = "dbo.Items" }, "3.40.0", "constraint" };
      yield return new object[] { new MoveTableOperation("dbo.Items", "other"), "3.40.0", "moving" };
      yield return new object[] { new RenameIndexOperation("dbo.Items", "IX_A", "IX_B"), "3.40.0", "renaming" };
    }

    [Theory]
    [MemberData(nameof(Rejected))]
    public void GeneratorRejectsWhatSQLiteCannotDo(MigrationOperation operation, string manifestToken, string message)
    {
      // Resolves the generator factory registered for the invariant name and calls it, giving a
      // fresh generator.
      MigrationSqlGenerator generator = DbConfiguration.DependencyResolver.GetService<Func<MigrationSqlGenerator>>(SQLiteProviderServices.ProviderInvariantName)();
      // ToList forces the statements to be built, so an error raised during enumeration is still
      // caught inside Assert.Throws.
      NotSupportedException error = Assert.Throws<NotSupportedException>(() => generator.Generate(new[] { operation }, manifestToken).ToList());
      Assert.Contains(message, error.Message);
    }
  }
}

namespace BackEnd.Tests.Failing
{
  public class AddRequiredStock : SQLiteMigration
  {
    public override string Id => "202001010000003_AddRequiredStock";

    public override void Up()
    {
      // A NOT NULL column with no default, which the generator refuses, so this migration always
      // fails.
      AddColumn("dbo.Items", "Count", c => c.Int(nullable: false));
    }
  }
}
