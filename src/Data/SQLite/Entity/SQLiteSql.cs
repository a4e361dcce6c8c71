/*
 * SQLite's pieces of SQL text. A SELECT writes an optional LIMIT/OFFSET clause after the base
 * statement's text. A writer quotes identifiers through SQLiteQuoting, which also reduces
 * schema-qualified names to their last part.
 */
using System.Text;
using Devart.Common.Entity;

namespace Devart.Data.SQLite.Entity
{
  internal class SQLiteSelectStatement : SqlSelectStatement
  {
    private SQLiteLimitClause limitClause;

    public SQLiteSelectStatement(TranslationContext context)
    {
    }

    public SQLiteLimitClause LimitClause()
    {
      return limitClause;
    }

    public void SetLimitClause(SQLiteLimitClause value)
    {
      limitClause = value;
    }

    /// <summary>
    /// A clause holding only a skip counts as a limit here but not as a row limit.
    /// </summary>
    public override bool HasLimit()
    {
      return limitClause != null;
    }

    public override bool HasRowLimit()
    {
      return limitClause != null && limitClause.Limit() != null;
    }

    /// <summary>
    /// The clause is written after all of the base statement, since SQLite takes LIMIT and OFFSET
    /// at the end of a SELECT.
    /// </summary>
    public override void WriteSql(StatementWriter writer)
    {
      base.WriteSql(writer);
      if (limitClause != null)
        limitClause.WriteSql(writer);
    }
  }

  /// <summary>
  /// LIMIT n OFFSET m; with a skip alone the limit is -1, SQLite's "no limit".
  /// </summary>
  internal class SQLiteLimitClause : SqlFragment
  {
    private SqlFragment skip;
    private SqlFragment limit;

    public SQLiteLimitClause(SqlFragment skip, SqlFragment limit)
    {
      this.skip = skip;
      this.limit = limit;
    }

    public SqlFragment Skip()
    {
      return skip;
    }

    public SqlFragment Limit()
    {
      return limit;
    }

    /// <summary>
    /// A skip of 10 alone gives " LIMIT -1 OFFSET 10", and a limit of 5 alone gives " LIMIT 5".
    /// With both null it still writes " LIMIT -1", which returns every row.
    /// </summary>
    public override void WriteSql(StatementWriter writer)
    {
      writer.Append(" LIMIT ");
      if (limit == null)
        writer.Append("-1");
      else
        limit.WriteSql(writer);
      if (skip != null)
      {
        writer.Append(" OFFSET ");
        skip.WriteSql(writer);
      }
    }
  }

  internal class SQLiteSqlWriter : SqlWriterBase
  {
    public SQLiteSqlWriter(SQLiteProviderContext context)
    {
    }

    public override string QuoteIdentifier(string name)
    {
      return SQLiteQuoting.Quote(name);
    }
  }

  internal class SQLiteDmlStatementContext : DmlStatementContext
  {
    public SQLiteDmlStatementContext(StringBuilder builder, ModificationCommandTree tree, bool useParameters, SQLiteProviderContext context)
      : base(builder, tree, useParameters)
    {
    }
  }

  internal class SQLiteFunctionMapper : FunctionMapperBase
  {
    public static readonly SQLiteFunctionMapper Instance = new SQLiteFunctionMapper();
  }

  internal static class SQLiteOperators
  {
    public const string Match = "MATCH";
  }

  internal static class SQLiteQuoting
  {
    /// <summary>
    /// Doubles each embedded quote, so a"b becomes "a""b". A null name throws
    /// NullReferenceException.
    /// </summary>
    public static string Quote(string name)
    {
      return "\"" + name.Replace("\"", "\"\"") + "\"";
    }

    /// <summary>
    /// The last part of a name such as dbo.Items or "dbo"."Items", without its quotes: SQLite has
    /// no schemas.
    /// </summary>
    public static string UnquoteCompositeName(string name)
    {
      // For "dbo"."Items" the last ".", at index 4, plus 2 starts at the quote before Items. For
      // dbo.Items the last '.' plus 1 starts at Items. A quoted name with no separator finds -1,
      // starts at 1 and the trim removes the end quote. Trimming and then un-doubling reverses
      // Quote.
      string last = name.EndsWith("\"") ? name.Substring(name.LastIndexOf("\".\"") + 2) : name.Substring(name.LastIndexOf('.') + 1);
      return last.Trim('"').Replace("\"\"", "\"");
    }
  }
}
