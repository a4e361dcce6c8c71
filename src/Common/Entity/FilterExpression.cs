/*
 * Represents a filter: an input reached through a column reference and a predicate applied to it,
 * both replaceable after construction, with Accept passing the node to each visitor kind.
 */
namespace Devart.Common.Entity
{
  internal class FilterExpression : DbExpression
  {
    private ColumnReference input;
    private DbExpression predicate;

    /// <summary>
    /// The predicate may be any expression; the type resolver types a filter by its input alone.
    /// </summary>
    public FilterExpression(ColumnReference input, DbExpression predicate)
      : base(DbExpressionKind.Filter)
    {
      Input = input;
      Predicate = predicate;
    }

    public ColumnReference Input
    {
      get { return input; }
      set { input = value; }
    }

    public DbExpression Predicate
    {
      get { return predicate; }
      set { predicate = value; }
    }

    #region Base methods overrides

    public override void Accept(DbExpressionVisitor visitor)
    {
      visitor.Visit(this);
    }

    public override R Accept<R>(TypedDbExpressionVisitor<R> visitor)
    {
      return visitor.Visit(this);
    }

    public override DbExpression Accept(DbExpressionRewriter visitor)
    {
      return visitor.Visit(this);
    }

    #endregion
  }
}
