/*
 * Represents a join between a left and a right input, each reached through a column reference,
 * with a join condition.
 */
namespace Devart.Common.Entity
{
  internal class JoinExpression : DbExpression
  {
    private ColumnReference left;
    private ColumnReference right;
    private DbExpression condition;

    #region Constructors

    /// <summary>
    /// The kind comes from the caller rather than being fixed, so this one class stands for every
    /// join kind callers pass in; the type resolver gives null for any join.
    /// </summary>
    public JoinExpression(DbExpressionKind kind, ColumnReference left, ColumnReference right, DbExpression condition)
      : base(kind)
    {
      Left = left;
      Right = right;
      Condition = condition;
    }


    public ColumnReference Left
    {
      get { return left; }
      set { left = value; }
    }

    public ColumnReference Right
    {
      get { return right; }
      set { right = value; }
    }

    public DbExpression Condition
    {
      get { return condition; }
      set { condition = value; }
    }

    #endregion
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
