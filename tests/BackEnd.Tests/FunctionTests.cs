/*
 * Checks that LINQ string and date methods, DbFunctions and store functions turn into SQL that
 * SQLite runs with the expected results. Most tests query a Shop over TestDatabase.Items. Library
 * maps a full-text table and declares static methods whose DbFunction attributes name the
 * canonical (Edm) or SQLite store function to emit. Their bodies throw because they have meaning
 * only inside a query.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Linq;
using Devart.Data.SQLite;
using Xunit;

namespace BackEnd.Tests
{
  [Table("Docs")]
  public class Doc
  {
    /// <summary>
    /// Id maps to docid, the rowid alias every FTS4 table has, so the virtual table needs no
    /// declared key column.
    /// </summary>
    [Column("docid")]
    public long Id { get; set; }
    public string Body { get; set; }
  }

  public class Library : DbContext
  {
    static Library()
    {
      Database.SetInitializer<Library>(null);
    }

    public Library(string path)
      : base(new SQLiteConnection("Data Source=" + path), true)
    {
    }

    public DbSet<Doc> Docs { get; set; }

    /// <summary>
    /// A store function in the "SQLite" namespace. Used in a Where clause, it makes a full-text
    /// MATCH condition.
    /// </summary>
    [DbFunction("SQLite", "MATCH")]
    public static bool Match(string column, string query)
    {
      throw new NotSupportedException();
    }

    [DbFunction("Edm", "DayOfYear")]
    public static int? DayOfYear(DateTime? value)
    {
      throw new NotSupportedException();
    }

    [DbFunction("Edm", "StartsWith")]
    public static bool StartsWith(string value, string part)
    {
      throw new NotSupportedException();
    }

    [DbFunction("Edm", "Contains")]
    public static bool Contains(string value, string part)
    {
      throw new NotSupportedException();
    }

    [DbFunction("Edm", "EndsWith")]
    public static bool EndsWith(string value, string part)
    {
      throw new NotSupportedException();
    }

    [DbFunction("SQLite", "like")]
    public static bool Like(string value, string pattern)
    {
      throw new NotSupportedException();
    }
  }

  public class FunctionTests
  {
    /// <summary>
    /// xUnit makes a new class instance per test, so each test gets its own database file.
    /// </summary>
    private readonly Shop shop = new Shop(TestDatabase.Create(TestDatabase.Items));

    [Fact]
    public void DateParts()
    {
      var parts = shop.Items.Where(i => i.Name == "apple")
        .Select(i => new { i.Made.Year, i.Made.Month, i.Made.Day, i.Made.Hour, i.Made.Minute, i.Made.Second, DayOfYear = Library.DayOfYear(i.Made), Date = DbFunctions.TruncateTime(i.Made) })
        .Single();
      // 5 March 2020 is day 31 + 29 + 5 = 65 of a leap year. TruncateTime keeps the date and drops
      // the time.
      Assert.Equal(new { Year = 2020, Month = 3, Day = 5, Hour = 10, Minute = 20, Second = 30, DayOfYear = (int?)65, Date = (DateTime?)new DateTime(2020, 3, 5) }, parts);
      // Now and UtcNow are evaluated in the query, and each must land within five seconds of the
      // client's clock.
      DateTime now = shop.Items.Select(i => DateTime.Now).First();
      DateTime utcNow = shop.Items.Select(i => DateTime.UtcNow).First();
      Assert.InRange(now, DateTime.Now.AddSeconds(-5), DateTime.Now.AddSeconds(5));
      Assert.InRange(utcNow, DateTime.UtcNow.AddSeconds(-5), DateTime.UtcNow.AddSeconds(5));
    }

    [Fact]
    public void Differences()
    {
      DateTime start = new DateTime(2020, 3, 5, 7, 50, 0);
      var diffs = shop.Items.Where(i => i.Name == "apple")
        .Select(i => new { Hours = DbFunctions.DiffHours(start, i.Made), Minutes = DbFunctions.DiffMinutes(start, i.Made), Seconds = DbFunctions.DiffSeconds(start, i.Made) })
        .Single();
      // From 07:50:00 to 10:20:30 is 2 h 30 min 30 s, so the asserted 2 hours, 150 minutes and
      // 7200 + 1800 + 30 = 9030 seconds are whole elapsed units. Counting hour boundaries crossed
      // would give 3 hours.
      Assert.Equal(new { Hours = (int?)2, Minutes = (int?)150, Seconds = (int?)9030 }, diffs);
    }

    [Fact]
    public void Strings()
    {
      var texts = shop.Items.Where(i => i.Name == "apple")
        .Select(i => new { Left = DbFunctions.Left(i.Name, 3), Right = DbFunctions.Right(i.Name, 2), Whole = DbFunctions.Right(i.Name, 9), Concat = i.Name + "-pie", Part = i.Name.Substring(1, 3), Upper = i.Name.ToUpper(), Lower = "ÄB".ToLower() })
        .Single();
      // Right with more characters than the name has returns the whole name. Substring(1, 3) keeps
      // .NET's zero-based start, giving "ppl". Lowercasing must also handle the non-ASCII Ä.
      Assert.Equal(new { Left = "app", Right = "le", Whole = "apple", Concat = "apple-pie", Part = "ppl", Upper = "APPLE", Lower = "äb" }, texts);
      Assert.Equal(new[] { "pear", "plum" }, shop.Items.Where(i => Library.StartsWith(i.Name, "p")).Select(i => i.Name).OrderBy(n => n).ToArray());
      Assert.Equal(new[] { "apple", "plum" }, shop.Items.Where(i => Library.Contains(i.Name, "pl")).Select(i => i.Name).OrderBy(n => n).ToArray());
      Assert.Equal(new[] { "fig" }, shop.Items.Where(i => Library.EndsWith(i.Name, "ig")).Select(i => i.Name).ToArray());
    }

    [Fact]
    public void LinqStringMethods()
    {
      string part = "i";
      // part is a captured variable, so it reaches SQL as a parameter rather than a literal.
      Assert.Equal(new[] { "pear", "plum" }, shop.Items.Where(i => i.Name.StartsWith("p")).Select(i => i.Name).OrderBy(n => n).ToArray());
      Assert.Equal(new[] { "fig", "kiwi" }, shop.Items.Where(i => i.Name.Contains(part)).Select(i => i.Name).OrderBy(n => n).ToArray());
      // Here the constant is searched and the column is the part being searched for, so argument
      // order must survive translation.
      Assert.Equal(new[] { "apple" }, shop.Items.Where(i => "pineapple".Contains(i.Name)).Select(i => i.Name).ToArray());
      // "apple" does not match "PLE", so EndsWith compares case-sensitively.
      Assert.Equal(new[] { "fig" }, shop.Items.Where(i => i.Name.EndsWith("ig") || i.Name.EndsWith("PLE")).Select(i => i.Name).ToArray());
      // Results keep .NET's zero-based IndexOf: apple gives 4, pear gives 1, and names without "e"
      // give -1.
      Assert.Equal(new[] { 4, 1, -1, -1, -1 }, shop.Items.OrderBy(i => i.Id).Select(i => i.Name.IndexOf("e")).ToArray());
    }

    [Fact]
    public void Truncate()
    {
      var values = shop.Items.Where(i => i.Name == "apple")
        .Select(i => new { Digits = DbFunctions.Truncate(i.Count / 3.0, 2), Whole = Math.Truncate(i.Count / 3.0) })
        .Single();
      // apple's Count of 5 gives 5 / 3.0 = 1.666…. Truncating to two digits gives 1.66 and
      // Math.Truncate gives 1.
      Assert.Equal(new { Digits = (double?)1.66, Whole = 1.0 }, values);
    }

    [Fact]
    public void LongCount()
    {
      // LongCount must translate to a count read back as Int64, here 3.
      Assert.Equal(3L, shop.Items.LongCount(i => i.Count > 3));
    }

    [Fact]
    public void StorePredicates()
    {
      Library library = new Library(TestDatabase.Create("CREATE VIRTUAL TABLE Docs USING fts4(Body);"
        + "INSERT INTO Docs (Body) VALUES ('red apples'), ('green pears'), ('apple pie');"));
      // MATCH uses whole tokens, so "apple" finds "apple pie" but not "red apples".
      Assert.Equal(new[] { "apple pie" }, library.Docs.Where(d => Library.Match(d.Body, "apple")).Select(d => d.Body).ToArray());
      // LIKE with %apple% matches substrings, so "red apples" and "apple pie" both count.
      Assert.Equal(2, library.Docs.Count(d => Library.Like(d.Body, "%apple%")));
    }
  }
}
