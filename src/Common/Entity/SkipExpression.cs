/*
 * Row-skip node over an input column reference, with sort keys and a count. TranslateSkip builds
 * the statement from the input's expression and variable name, adds ordering from the sort keys,
 * and sets the count as the skip of the limit clause.
 */
using System.Collections.Generic;

namespace Devart.Common.Entity
{
  internal partial class SkipExpression : DbExpression
  {
    public SkipExpression(ColumnReference input, List<SortKey> sortKeys, DbExpression count)
      : base(DbExpressionKind.Skip)
    {
      this.SetInput(input);
      this.SetSortKeys(sortKeys);
      this.SetCount(count);
    }

    public ColumnReference Input()
    {
      return this.input;
    }

    public void SetInput(ColumnReference value)
    {
      this.input = value;
    }

    /// <summary>
    /// When this list is empty, TranslateSkip adds no ordering at all.
    /// </summary>
    public List<SortKey> SortKeys()
    {
      return this.sortKeys;
    }

    private void SetSortKeys(List<SortKey> value)
    {
      this.sortKeys = value;
    }

    public DbExpression Count()
    {
      return this.count;
    }

    public void SetCount(DbExpression value)
    {
      this.count = value;
    }

    public override void AcceptVisitor(DbExpressionVisitor visitor)
    {
      visitor.Visit(this);
    }

    public override TResult AcceptTypedVisitor<TResult>(TypedDbExpressionVisitor<TResult> visitor)
    {
      return visitor.Visit(this);
    }

    public override DbExpression AcceptResultVisitor(DbExpressionRewriter visitor)
    {
      return visitor.Visit(this);
    }
  }
}
