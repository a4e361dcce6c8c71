/*
 * Tests creating, detecting and deleting SQLite databases through EF6, on files made by
 * TestDatabase.Create. Club turns initialization off, so each test decides what the schema is. Gym
 * shares Club's model but creates its database on first use. The helpers read stored CREATE
 * statements from sqlite_master and ask SQLiteDatabaseCleaner whether a file is empty.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure;
using System.Linq;
using Devart.Common.Entity;
using Devart.Data.SQLite;
using Devart.Data.SQLite.Entity;
using Devart.Data.SQLite.Entity.Configuration;
using Xunit;

namespace BackEnd.Tests
{
  public class Member
  {
    public int Id { get; set; }
    public string Name { get; set; }
  }

  public class Seat
  {
    [Key, Column(Order = 0)]
    public int Row { get; set; }
    [Key, Column(Order = 1)]
    public int Number { get; set; }
  }

  public class Club : DbContext
  {
    static Club()
    {
      // With no initializer, EF neither creates nor checks the schema for Club.
      Database.SetInitializer<Club>(null);
    }

    /// <summary>
    /// true makes the context own the connection and dispose it with itself.
    /// </summary>
    public Club(string path)
      : base(new SQLiteConnection("Data Source=" + path), true)
    {
    }

    public DbSet<Member> Members { get; set; }

    public DbSet<Seat> Seats { get; set; }
  }

  public class Gym : Club
  {
    static Gym()
    {
      // Initializers are per context type, so Club's null initializer does not apply to Gym.
      Database.SetInitializer(new CreateDatabaseIfNotExists<Gym>());
    }

    public Gym(string path)
      : base(path)
    {
    }
  }

  public class DatabaseTests
  {
    private static List<string> Tables(string path)
    {
      // Ordered by name, so Members comes before Seats and index 0 and 1 in the tests follow that
      // order.
      return new Club(path).Database.SqlQuery<string>("SELECT sql FROM sqlite_master WHERE type = 'table' ORDER BY name").ToList();
    }

    private static bool IsDatabaseEmpty(string path)
    {
      Club club = new Club(path);
      MetadataWorkspace workspace = ((IObjectContextAdapter)club).ObjectContext.MetadataWorkspace;
      club.Database.Connection.Open();
      // The cleaner gets the store side of the model and the connection opened just before it.
      return new SQLiteDatabaseCleaner(workspace.GetItemCollection(DataSpace.SSpace) as StoreItemCollection, club.Database.Connection, null, new ProviderSettings()).IsDatabaseEmpty();
    }

    [Fact]
    public void ExistsIsFalseOnEmptyFile()
    {
      // An empty file counts as not existing and as empty.
      string path = TestDatabase.Create("");
      Assert.False(new Club(path).Database.Exists());
      Assert.True(IsDatabaseEmpty(path));
    }

    [Fact]
    public void CreateMakesKeysAndCollation()
    {
      string path = TestDatabase.Create("");
      // The collation sits in a shared static config. The finally puts it back to None even if
      // creation throws, so other tests keep the default.
      SQLiteEntityProviderConfig.Instance.DatabaseScript.Column.StringColumnCollation = SQLiteCollationSequence.Nocase;
      try
      {
        ((IObjectContextAdapter)new Club(path)).ObjectContext.CreateDatabase();
      }
      finally
      {
        SQLiteEntityProviderConfig.Instance.DatabaseScript.Column.StringColumnCollation = SQLiteCollationSequence.None;
      }
      List<string> tables = Tables(path);
      // The identity int becomes INTEGER PRIMARY KEY AUTOINCREMENT through the column's generator
      // clause, and the string column gets the configured NOCASE collation.
      Assert.Contains("\"Id\" INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, \"Name\" text COLLATE NOCASE", tables[0]);
      // Two key columns give a table-level key, in the order set by the Column attributes.
      Assert.Contains("PRIMARY KEY (\"Row\", \"Number\")", tables[1]);
      Club club = new Club(path);
      club.Members.Add(new Member { Name = "Ann" });
      club.SaveChanges();
      // "Ann" is stored but "ANN" finds it, because the column compares with NOCASE.
      Assert.Equal(1, club.Members.Count(m => m.Name == "ANN"));
      Assert.True(new Club(path).Database.Exists());
      Assert.False(IsDatabaseEmpty(path));
    }

    [Fact]
    public void DeleteDropsEveryTable()
    {
      // The rows in these tables refer to each other, so the order in which Delete drops them
      // matters when foreign keys are enforced.
      const string loans = "CREATE TABLE Authors (Id INTEGER PRIMARY KEY); CREATE TABLE Books (Id INTEGER PRIMARY KEY, AuthorId int NOT NULL REFERENCES Authors (Id) ON DELETE CASCADE);"
        + "CREATE TABLE Loans (Id INTEGER PRIMARY KEY, BookId int REFERENCES Books (Id));";
      string path = TestDatabase.Create("CREATE TABLE Stray (Id int); CREATE TABLE Members (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name text);"
        + "INSERT INTO Members (Name) VALUES ('Ann');" + loans + "INSERT INTO Authors VALUES (1); INSERT INTO Books VALUES (1, 1); INSERT INTO Loans VALUES (1, 1);");
      Club club = new Club(path);
      club.Database.Connection.Open();
      club.Database.Delete();
      // Delete drops every table, including Stray, which is not in the model. Only sqlite_sequence
      // is left, since SQLite does not let that table be dropped.
      Assert.Equal(new[] { "CREATE TABLE sqlite_sequence(name,seq)" }, Tables(path));
      Assert.False(new Club(path).Database.Exists());
      club.Database.ExecuteSqlCommand(loans);
      // A loan pointing at a missing book must fail, so the recreated tables enforce their foreign
      // key after the delete.
      Assert.ThrowsAny<DbException>(() => club.Database.ExecuteSqlCommand("INSERT INTO Loans (BookId) VALUES (9)"));
    }

    [Fact]
    public void CreateDatabaseIfNotExistsOnFirstUse()
    {
      string path = TestDatabase.Create("");
      Gym gym = new Gym(path);
      gym.Seats.Add(new Seat { Row = 1, Number = 2 });
      gym.SaveChanges();
      // A fresh context reads the row back, so SaveChanges first created the tables through
      // CreateDatabaseIfNotExists.
      Assert.Equal(2, new Gym(path).Seats.Single().Number);
    }
  }
}
