/*
 * Creates a SQLite database file in the temp folder with five rows, then runs LINQ queries,
 * inserts, updates and deletes through an Entity Framework context, printing each result and the
 * SELECT text behind it. A second context on a fresh file checks, creates and deletes the model's
 * schema through Database.Exists, Create and Delete. SQLiteConfiguration registers the SQLite
 * provider, Shop exposes the Items set, and Main drives both in order.
 */
using System;
using System.Data.Common;
using System.Data.Entity;
using System.IO;
using System.Linq;
using Devart.Data.SQLite;
using Devart.Data.SQLite.Entity;

namespace Example
{
  public class SQLiteConfiguration : DbConfiguration
  {
    public SQLiteConfiguration()
    {
      // Both registrations use the same invariant name, which is how EF6 pairs a connection's
      // provider factory with its provider services.
      SetProviderFactory(SQLiteProviderServices.ProviderInvariantName, SQLiteProviderFactory.Instance);
      SetProviderServices(SQLiteProviderServices.ProviderInvariantName, SQLiteProviderServices.Instance);
    }
  }

  public class Item
  {
    public int Id { get; set; }
    public string Name { get; set; }
    public int Count { get; set; }
  }

  public class Shop : DbContext
  {
    static Shop()
    {
      // A null initializer stops EF from creating or checking the database on first use, so the
      // table made by raw SQL in Main is used as it is.
      Database.SetInitializer<Shop>(null);
    }

    /// <summary>
    /// The true argument makes the context dispose the connection along with itself.
    /// </summary>
    public Shop(DbConnection connection)
      : base(connection, true)
    {
    }

    public DbSet<Item> Items { get; set; }
  }

  public static class Program
  {
    public static void Main()
    {
      string path = Path.Combine(Path.GetTempPath(), "backend-example.db");
      File.Delete(path);
      using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + path))
      {
        connection.Open();
        DbCommand command = connection.CreateCommand();
        command.CommandText = "CREATE TABLE Items (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name text, Count int32);"
          + "INSERT INTO Items (Name, Count) VALUES ('apple', 5), ('pear', 3), ('plum', 8), ('fig', 1), ('kiwi', 4);";
        command.ExecuteNonQuery();
      }
      using (Shop shop = new Shop(new SQLiteConnection("Data Source=" + path)))
      {
        shop.Database.Log = s => { if (s.StartsWith("SELECT")) Console.WriteLine("  SQL: " + s.Trim()); };
        // By name the rows sort apple, fig, kiwi, pear, plum, so skipping one and taking two gives
        // fig, kiwi.
        Console.WriteLine("Skip 1, Take 2: " + string.Join(", ", shop.Items.OrderBy(i => i.Name).Skip(1).Take(2).Select(i => i.Name)));
        Console.WriteLine("Skip 3: " + string.Join(", ", shop.Items.OrderBy(i => i.Id).Skip(3).Select(i => i.Name)));
        Console.WriteLine("Take 2: " + string.Join(", ", shop.Items.Take(2).Select(i => i.Name)));
        int least = 4;
        // The captured local goes into the query as a parameter; apple 5, plum 8 and kiwi 4 match.
        Console.WriteLine("Count >= 4: " + string.Join(", ", shop.Items.Where(i => i.Count >= least).Select(i => i.Name)));
        Console.WriteLine("Halves: " + string.Join(", ", shop.Items.Select(i => (double)i.Count / 2)));
        Console.WriteLine("Count: " + shop.Items.Count());
        // For apple the expected text is APPLE/ap/le/pp: Left and Right take two characters from
        // each end, and Substring(1, 2) starts at the second character.
        Console.WriteLine("Functions: " + string.Join(", ", shop.Items.OrderBy(i => i.Id).Take(2)
          .Select(i => i.Name.ToUpper() + "/" + DbFunctions.Left(i.Name, 2) + "/" + DbFunctions.Right(i.Name, 2) + "/" + i.Name.Substring(1, 2))));
        // The hour difference of two UTC now values is expected to be 0, so every row yields the
        // current year and Distinct folds them into one value.
        Console.WriteLine("Dates: " + string.Join(", ", shop.Items.Select(i => DbFunctions.TruncateTime(DateTime.Now).Value.Year + DbFunctions.DiffHours(DateTime.UtcNow, DateTime.UtcNow)).Distinct()));
        Console.WriteLine("LongCount: " + shop.Items.LongCount(i => i.Count > 3));
        Item melon = shop.Items.Add(new Item { Name = "melon", Count = 2 });
        // The insert reads the generated key back into melon.Id; after the five seeded rows it is
        // expected to be 6.
        shop.SaveChanges();
        melon.Count = 6;
        shop.Items.Remove(shop.Items.Single(i => i.Name == "fig"));
        shop.SaveChanges();
        Console.WriteLine("SaveChanges: melon got key " + melon.Id + "; rows now " + string.Join(", ", shop.Items.AsNoTracking().Select(i => i.Name + "=" + i.Count)));
        try
        {
          // A correlated SelectMany with Take becomes an apply node in the command tree; if it
          // throws, the innermost exception is printed.
          shop.Items.SelectMany(i => shop.Items.Where(j => j.Id > i.Id).Take(1)).ToList();
        }
        catch (Exception e)
        {
          Console.WriteLine("APPLY: " + e.GetBaseException().GetType().Name + ": " + e.GetBaseException().Message);
        }
      }
      string created = Path.Combine(Path.GetTempPath(), "backend-example-created.db");
      File.Delete(created);
      using (Shop shop = new Shop(new SQLiteConnection("Data Source=" + created)))
      {
        // The file has no tables yet, so this is expected to print False.
        Console.WriteLine("Exists on an empty file: " + shop.Database.Exists());
        shop.Database.Create();
        Console.WriteLine("Create (through Code-First Migrations): " + string.Join("; ", shop.Database.SqlQuery<string>("SELECT sql FROM sqlite_master WHERE type = 'table'")));
        Console.WriteLine("Exists after Create: " + shop.Database.Exists());
        shop.Database.Delete();
        Console.WriteLine("Exists after Delete: " + shop.Database.Exists());
      }
    }
  }
}
