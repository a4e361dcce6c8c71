/*
 * Checks that SaveChanges on the Shop context writes inserts, updates and deletes to the database
 * file. It also checks that generated values are read back into the tracked objects. Each check
 * opens a new Shop on the same path to see what was stored. The last test expects a concurrency
 * failure when the row behind a tracked entity was changed or deleted outside the context.
 */
using System;
using System.Data.Entity.Infrastructure;
using System.Linq;
using Xunit;

namespace BackEnd.Tests
{
  public class SaveChangesTests
  {
    /// <summary>
    /// This field is built again for each test instance, so every test starts with three empty
    /// tables whose keys count from 1.
    /// </summary>
    private readonly string path = TestDatabase.Create("CREATE TABLE Items (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name text, Count int32, Made datetime, Code guid);"
      + "CREATE TABLE Tickets (Id INTEGER PRIMARY KEY AUTOINCREMENT);"
      + "CREATE TABLE Stamps (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name text, Stamp int32 DEFAULT 7);");

    [Fact]
    public void InsertReadsGeneratedKeysBack()
    {
      Shop shop = new Shop(path);
      Item apple = shop.Items.Add(new Item { Name = "apple", Count = 5, Made = new DateTime(2020, 3, 5), Code = new Guid("11111111-2222-3333-4444-555555555555") });
      Item pear = shop.Items.Add(new Item { Name = "pear", Count = 3, Made = new DateTime(2021, 1, 1) });
      shop.SaveChanges();
      // AUTOINCREMENT assigns the keys, and SaveChanges copies them into the entities.
      Assert.Equal(new[] { 1, 2 }, new[] { apple.Id, pear.Id });
      Assert.Equal("pear", new Shop(path).Items.Single(i => i.Id == 2).Name);
      Assert.Equal("apple", new Shop(path).Items.Single(i => i.Code == new Guid("11111111-2222-3333-4444-555555555555")).Name);
    }

    [Fact]
    public void InsertOfIdentityOnlyUsesDefaultValues()
    {
      Shop shop = new Shop(path);
      Ticket first = shop.Tickets.Add(new Ticket());
      Ticket second = shop.Tickets.Add(new Ticket());
      shop.SaveChanges();
      Assert.Equal(new[] { 1, 2 }, new[] { first.Id, second.Id });
    }

    [Fact]
    public void UpdateChangesTheRow()
    {
      Shop shop = new Shop(path);
      Item item = shop.Items.Add(new Item { Name = "apple", Count = 5 });
      shop.SaveChanges();
      item.Count = 9;
      shop.SaveChanges();
      Assert.Equal(9, new Shop(path).Items.Single().Count);
    }

    [Fact]
    public void DeleteRemovesTheRow()
    {
      Shop shop = new Shop(path);
      Item item = shop.Items.Add(new Item { Name = "apple" });
      shop.Items.Add(new Item { Name = "pear" });
      shop.SaveChanges();
      shop.Items.Remove(item);
      shop.SaveChanges();
      Assert.Equal(new[] { "pear" }, new Shop(path).Items.Select(i => i.Name).ToArray());
    }

    [Fact]
    public void UpdateOfChangedOrDeletedRowIsConcurrencyFailure()
    {
      Shop shop = new Shop(path);
      Stamped changed = shop.Stamps.Add(new Stamped { Name = "a" });
      Stamped deleted = shop.Stamps.Add(new Stamped { Name = "b" });
      shop.SaveChanges();
      // Stamp is computed by the database, so the column default of 7 is read back after the
      // insert.
      Assert.Equal(7, changed.Stamp);
      new Shop(path).Database.ExecuteSqlCommand("UPDATE Stamps SET Name = 'c' WHERE Id = 1; DELETE FROM Stamps WHERE Id = 2");
      changed.Name = "d";
      // Name is a concurrency check, so the update matches on the old Name 'a' and finds no row
      // after the outside change to 'c'.
      Assert.Throws<DbUpdateConcurrencyException>(() => shop.SaveChanges());
      // The failed entry is still Modified and would fail again, so it is reset before the deleted
      // row is tried.
      shop.Entry(changed).State = System.Data.Entity.EntityState.Unchanged;
      deleted.Name = "e";
      // Row 2 was deleted outside the context, so this update also matches no row.
      Assert.Throws<DbUpdateConcurrencyException>(() => shop.SaveChanges());
    }
  }
}
