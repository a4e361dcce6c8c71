/*
 * Pattern-match node holding an input, a pattern, an escape expression, a comparison kind and a
 * negation flag. New instances come only from Create, and the public setters adjust them
 * afterwards, before visitors read them through the getters.
 */
namespace Devart.Common.Entity
{
  internal partial class LikeExpression : DbExpression
  {
    /// <summary>
    /// Private, which leaves Create as the single way to build a node.
    /// </summary>
    private LikeExpression(DbExpression input, DbExpression pattern, DbExpression escape, LikeComparisonKind comparison, bool isNegated)
      : base(DbExpressionKind.Like)
    {
      this.SetInput(input);
      this.SetPattern(pattern);
      this.SetEscape(escape);
      this.SetIsNegated(isNegated);
      this.SetComparison(comparison);
    }

    /// <summary>
    /// Every new node starts non-negated with LikeComparisonKind.Default; SetIsNegated or
    /// SetComparison changes either one afterwards.
    /// </summary>
    public static LikeExpression Create(DbExpression input, DbExpression pattern, DbExpression escape)
    {
      return new LikeExpression(input, pattern, escape, LikeComparisonKind.Default, false);
    }

    public DbExpression Input()
    {
      return this.input;
    }

    public void SetInput(DbExpression value)
    {
      this.input = value;
    }

    public DbExpression Pattern()
    {
      return this.pattern;
    }

    public void SetPattern(DbExpression value)
    {
      this.pattern = value;
    }

    public DbExpression Escape()
    {
      return this.escape;
    }

    public void SetEscape(DbExpression value)
    {
      this.escape = value;
    }

    public bool IsNegated()
    {
      return this.isNegated;
    }

    public void SetIsNegated(bool value)
    {
      this.isNegated = value;
    }

    public LikeComparisonKind Comparison()
    {
      return this.comparison;
    }

    public void SetComparison(LikeComparisonKind value)
    {
      this.comparison = value;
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
