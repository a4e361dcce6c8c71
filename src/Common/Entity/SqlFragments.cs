/*
 * Builds SQL text as a tree of fragments that write themselves into a StatementWriter.
 * SqlStringBuilder keeps text and fragments in append order and writes fragments only when it is
 * written itself. SqlSelectStatement keeps one builder per clause and writes them in SELECT, FROM,
 * WHERE, GROUP BY, ORDER BY order. SqlSymbolTable resolves aliases through a stack of scopes.
 */
using System.Collections.Generic;
using System.Text;

namespace Devart.Common.Entity
{
  internal abstract class SqlFragment
  {
    public abstract void WriteSql(StatementWriter writer);
  }

  /// <summary>
  /// Text and fragments in order; a fragment writes itself when the builder is written.
  /// </summary>
  internal class SqlStringBuilder : SqlFragment
  {
    /// <summary>
    /// Holds plain values and fragments together; the order they were appended is the order they
    /// are written.
    /// </summary>
    private List<object> parts = new List<object>();

    public bool IsEmpty
    {
      get { return parts.Count == 0; }
    }

    public SqlStringBuilder Append(object value)
    {
      parts.Add(value);
      return this;
    }

    /// <summary>
    /// Fragments write themselves only now, so one changed after being appended is written in its
    /// final state. Other parts go through writer.Append as text.
    /// </summary>
    public override void WriteSql(StatementWriter writer)
    {
      foreach (object part in parts)
      {
        SqlFragment fragment = part as SqlFragment;
        if (fragment != null)
          fragment.WriteSql(writer);
        else
          writer.Append(part);
      }
    }
  }

  /// <summary>
  /// A FROM alias. A join's symbol holds its inputs' symbols by variable name; a subquery's symbol
  /// maps a column of one of its inputs to the name that the subquery gives it.
  /// </summary>
  internal class SqlSymbol : SqlFragment
  {
    public SqlSymbol(string name)
    {
      Name = name;
      Children = new Dictionary<string, SqlSymbol>();
      Columns = new List<string>();
      Renames = new Dictionary<string, string>();
    }

    public string Name { get; private set; }

    public Dictionary<string, SqlSymbol> Children { get; private set; }

    public List<string> Columns { get; set; }

    public Dictionary<string, string> Renames { get; private set; }

    /// <summary>
    /// Maps a column to the name the subquery gives it. With Renames {Id: Id1}, Id gives Id1 and
    /// Name comes back unchanged.
    /// </summary>
    public string GetColumnName(string column)
    {
      string name;
      return Renames.TryGetValue(column, out name) ? name : column;
    }

    /// <summary>
    /// Written through the writer's own quoting, so the same symbol renders in each engine's style.
    /// </summary>
    public override void WriteSql(StatementWriter writer)
    {
      writer.Append(writer.QuoteIdentifier(Name));
    }
  }

  internal class SqlSymbolTable
  {
    /// <summary>
    /// Used as a stack whose last entry is the innermost scope. Add and ExitScope need an open
    /// scope, or the index is out of range.
    /// </summary>
    private List<Dictionary<string, SqlSymbol>> scopes = new List<Dictionary<string, SqlSymbol>>();

    public void EnterScope()
    {
      scopes.Add(new Dictionary<string, SqlSymbol>());
    }

    public void ExitScope()
    {
      scopes.RemoveAt(scopes.Count - 1);
    }

    public void Add(string name, SqlSymbol symbol)
    {
      // A name already in the innermost scope is replaced; one in an outer scope is shadowed, not
      // changed.
      scopes[scopes.Count - 1][name] = symbol;
    }

    public SqlSymbol Lookup(string name)
    {
      SqlSymbol symbol;
      // Searches from the innermost scope outward and returns null when no scope has the name.
      for (int i = scopes.Count - 1; i >= 0; i--)
      {
        if (scopes[i].TryGetValue(name, out symbol))
          return symbol;
      }
      return null;
    }
  }

  internal class SqlSelectStatement : SqlFragment
  {
    private SqlStringBuilder select = new SqlStringBuilder();
    private SqlStringBuilder from = new SqlStringBuilder();
    private SqlStringBuilder where = new SqlStringBuilder();
    private SqlStringBuilder groupBy = new SqlStringBuilder();
    private SqlStringBuilder orderBy = new SqlStringBuilder();

    public bool IsDistinct { get; set; }

    public SqlSymbol FromSymbol { get; set; }

    public List<string> OutputColumns { get; } = new List<string>();

    public SqlStringBuilder Select()
    {
      return select;
    }

    public SqlStringBuilder From()
    {
      return from;
    }

    public SqlStringBuilder Where()
    {
      return where;
    }

    public SqlStringBuilder GroupBy()
    {
      return groupBy;
    }

    public SqlStringBuilder OrderBy()
    {
      return orderBy;
    }

    /// <summary>
    /// Virtual and false here; a derived statement can report a limit.
    /// </summary>
    public virtual bool HasLimit()
    {
      return false;
    }

    public virtual bool HasRowLimit()
    {
      return false;
    }

    public override void WriteSql(StatementWriter writer)
    {
      writer.Append(IsDistinct ? "SELECT DISTINCT " : "SELECT ");
      // An empty select list writes *, so with only FROM text T the result is SELECT * FROM T.
      if (select.IsEmpty)
        writer.Append("*");
      select.WriteSql(writer);
      WriteClause(writer, " FROM ", from);
      WriteClause(writer, " WHERE ", where);
      WriteClause(writer, " GROUP BY ", groupBy);
      WriteClause(writer, " ORDER BY ", orderBy);
    }

    /// <summary>
    /// An empty clause is left out together with its keyword.
    /// </summary>
    private static void WriteClause(StatementWriter writer, string keyword, SqlStringBuilder clause)
    {
      if (!clause.IsEmpty)
      {
        writer.Append(keyword);
        clause.WriteSql(writer);
      }
    }
  }

  /// <summary>
  /// Collects statement text; the SQL writers quote identifiers their engine's way.
  /// </summary>
  internal abstract class StatementWriter
  {
    private StringBuilder text = new StringBuilder();

    public void Append(object value)
    {
      text.Append(value);
    }

    public abstract string QuoteIdentifier(string name);

    public override string ToString()
    {
      return text.ToString();
    }
  }

  internal abstract class SqlWriterBase : StatementWriter
  {
  }

  internal abstract class FunctionMapperBase
  {
  }

  /// <summary>
  /// The separators and operators that the function handlers append.
  /// </summary>
  internal class SqlSyntax
  {
    /// <summary>
    /// Shared instance. Each operator string includes its surrounding spaces, so handlers append it
    /// directly between operands.
    /// </summary>
    public static readonly SqlSyntax Instance = new SqlSyntax();

    public string ParameterSeparator
    {
      get { return ", "; }
    }

    public string Concatenation
    {
      get { return " || "; }
    }

    public string GreaterThan
    {
      get { return " > "; }
    }

    public string Multiplication
    {
      get { return " * "; }
    }
  }
}
