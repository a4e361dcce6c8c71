/*
 * Sets up Entity Framework over the Devart SQLite provider for the tests. A module initializer
 * registers the provider before any context is used. Shop maps four entity sets onto tables that
 * the tests create themselves. TestDatabase.Create runs a SQL script into a new temporary database
 * file and returns its path, which tests pass to Shop's constructor.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Common;
using System.Data.Entity;
using System.IO;
using System.Runtime.CompilerServices;
using Devart.Data.SQLite;
using Devart.Data.SQLite.Entity;

namespace BackEnd.Tests
{
  public class TestConfiguration : DbConfiguration
  {
    /// <summary>
    /// This runs when the module loads, ahead of any Shop, so Entity Framework uses this provider
    /// registration.
    /// </summary>
    [ModuleInitializer]
    internal static void Register()
    {
      SetConfiguration(new TestConfiguration());
    }

    public TestConfiguration()
    {
      SetProviderFactory(SQLiteProviderServices.ProviderInvariantName, SQLiteProviderFactory.Instance);
      SetProviderServices(SQLiteProviderServices.ProviderInvariantName, SQLiteProviderServices.Instance);
    }
  }

  public class Item
  {
    public int Id { get; set; }
    public string Name { get; set; }
    public int Count { get; set; }
    public DateTime Made { get; set; }
    public Guid? Code { get; set; }
  }

  public class Line
  {
    public int Id { get; set; }
    public int ItemId { get; set; }
    public virtual Item Item { get; set; }
    public int Qty { get; set; }
  }

  public class Ticket
  {
    public int Id { get; set; }
  }

  [Table("Stamps")]
  public class Stamped
  {
    public int Id { get; set; }
    [ConcurrencyCheck]
    public string Name { get; set; }
    /// <summary>
    /// The database computes Stamp, so it is not sent on insert or update and is read back after
    /// each save.
    /// </summary>
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    public int Stamp { get; set; }
  }

  public class Shop : DbContext
  {
    static Shop()
    {
      // With no initializer, Entity Framework neither creates nor checks the schema, so the tables
      // come only from the script passed to Create.
      Database.SetInitializer<Shop>(null);
    }

    public Shop(string path)
      : base(new SQLiteConnection("Data Source=" + path), true)
    {
    }

    public DbSet<Item> Items { get; set; }

    public DbSet<Line> Lines { get; set; }

    public DbSet<Ticket> Tickets { get; set; }

    public DbSet<Stamped> Stamps { get; set; }
  }

  public static class TestDatabase
  {
    /// <summary>
    /// Code is left null on every seeded row.
    /// </summary>
    public const string Items = "CREATE TABLE Items (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name text, Count int32, Made datetime, Code guid);"
      + "INSERT INTO Items (Name, Count, Made) VALUES ('apple', 5, '2020-03-05 10:20:30'), ('pear', 3, '2021-12-31 23:59:58'),"
      + " ('plum', 8, '2019-01-02 00:00:00'), ('fig', 1, '2022-07-14 12:00:00'), ('kiwi', 4, '2020-02-29 06:30:00');";

    public static string Create(string sql)
    {
      // A new GUID in the file name gives each call its own file, so tests do not share data.
      string path = Path.Combine(Path.GetTempPath(), "backend-" + Guid.NewGuid().ToString("N") + ".db");
      using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + path))
      {
        connection.Open();
        DbCommand command = connection.CreateCommand();
        command.CommandText = sql;
        command.ExecuteNonQuery();
      }
      return path;
    }
  }
}
