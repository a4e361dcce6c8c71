/*
 * Runs LINQ queries through the Shop context against a seeded Items table and checks both the SQL
 * text from ToString and the rows that come back. The tests cover paging, filters on captured
 * locals, casts, joins, grouping and top-level Any, All and Contains. A correlated SelectMany with
 * Take is expected to fail with NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace BackEnd.Tests
{
  public class QueryTests
  {
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own database file seeded
    /// with apple 5, pear 3, plum 8, fig 1 and kiwi 4, with Ids 1 to 5.
    /// </summary>
    private readonly Shop shop = new Shop(TestDatabase.Create(TestDatabase.Items));

    [Fact]
    public void SkipAndTakePage()
    {
      // Sorted by name the rows are apple, fig, kiwi, pear, plum, so skipping one and taking two
      // leaves fig and kiwi.
      IQueryable<string> page = shop.Items.OrderBy(i => i.Name).Skip(1).Take(2).Select(i => i.Name);
      Assert.Contains("LIMIT 2 OFFSET 1", page.ToString());
      Assert.Equal(new[] { "fig", "kiwi" }, page.ToArray());
    }

    [Fact]
    public void SkipAlone()
    {
      Assert.Equal(new[] { "fig", "kiwi" }, shop.Items.OrderBy(i => i.Id).Skip(3).Select(i => i.Name).ToArray());
    }

    [Fact]
    public void TakeAlone()
    {
      Assert.Equal(2, shop.Items.Take(2).ToList().Count);
    }

    [Fact]
    public void FilterOnCapturedVariable()
    {
      int least = 4;
      // Only the counts 5, 8 and 4 reach the captured bound of 4, which gives apple, plum and kiwi
      // before sorting.
      Assert.Equal(new[] { "apple", "kiwi", "plum" }, shop.Items.Where(i => i.Count >= least).Select(i => i.Name).OrderBy(n => n).ToArray());
      List<int> ids = new List<int> { 2, 4 };
      // The local list's Contains is expected to become an IN list, and Ids 2 and 4 are pear and
      // fig.
      IQueryable<string> listed = shop.Items.Where(i => ids.Contains(i.Id)).Select(i => i.Name);
      Assert.Contains(" IN (", listed.ToString());
      Assert.Equal(new[] { "fig", "pear" }, listed.OrderBy(n => n).ToArray());
    }

    [Fact]
    public void CastProjection()
    {
      IQueryable<double> halves = shop.Items.OrderBy(i => i.Id).Select(i => (double)i.Count / 2);
      Assert.Contains("CAST(\"Extent1\".\"Count\" AS double)", halves.ToString());
      // Halving the counts 5, 3, 8, 1 and 4 as doubles gives 2.5, 1.5, 4, 0.5 and 2, so integer
      // division would not match.
      Assert.Equal(new[] { 2.5, 1.5, 4, 0.5, 2 }, halves.ToArray());
    }

    [Fact]
    public void Count()
    {
      Assert.Equal(5, shop.Items.Count());
    }

    [Fact]
    public void JoinsAndGroups()
    {
      Shop lined = new Shop(TestDatabase.Create(TestDatabase.Items
        + "CREATE TABLE Lines (Id INTEGER PRIMARY KEY AUTOINCREMENT, ItemId int32, Qty int32); INSERT INTO Lines (ItemId, Qty) VALUES (1, 2), (1, 3), (3, 7);"));
      Assert.Equal(new[] { "apple" }, lined.Lines.Join(lined.Items, l => l.ItemId, i => i.Id, (l, i) => new { l, i })
        .OrderBy(x => x.l.Id).Skip(1).Take(1).Select(x => x.i.Name).ToArray());
      // Item 1 has lines with Qty 2 and 3, and item 3 has Qty 7. Items 2, 4 and 5 have no lines,
      // so each gives one null.
      int?[] leftJoined = (from i in lined.Items join l in lined.Lines on i.Id equals l.ItemId into ls from l in ls.DefaultIfEmpty() select (int?)l.Qty).ToArray();
      Assert.Equal(new int?[] { null, null, null, 2, 3, 7 }, leftJoined.OrderBy(q => q));
      Assert.Equal(new[] { 5, 7 }, lined.Lines.GroupBy(l => l.ItemId).OrderBy(g => g.Key).Select(g => g.Sum(l => l.Qty)).ToArray());
    }

    [Fact]
    public void AnyAllContainsAtTop()
    {
      // Only plum has a Count above 7. Fig's Count of 1 makes the first All true and the second
      // false.
      Assert.True(shop.Items.Any(i => i.Count > 7));
      Assert.False(shop.Items.Any(i => i.Count > 8));
      Assert.True(shop.Items.All(i => i.Count >= 1));
      Assert.False(shop.Items.All(i => i.Count > 1));
      Assert.True(shop.Items.Select(i => i.Name).Contains("kiwi"));
      Assert.False(shop.Items.Select(i => i.Name).Contains("lime"));
    }

    [Fact]
    public void ApplyIsRejected()
    {
      Exception error = Record.Exception(() => shop.Items.SelectMany(i => shop.Items.Where(j => j.Id > i.Id).Take(1)).ToList());
      Assert.IsType<NotSupportedException>(error.GetBaseException());
    }
  }
}
