/*
 * Holds a target reached through a column reference and an operand, under a kind supplied by the
 * caller, and passes itself to each visitor kind through Accept.
 */
namespace Devart.Common.Entity
{
  internal class PropertyExpression2 : DbExpression
  {
    private ColumnReference _target;
    private DbExpression _operand;

    public PropertyExpression2(DbExpressionKind kind, ColumnReference target, DbExpression operand)
      : base(kind)
    {
      Target = target;
      Operand = operand;
    }

    /// <summary>
    /// The type resolver follows the target's expression and never looks at the operand.
    /// </summary>
    public ColumnReference Target
    {
      get { return _target; }
      set { _target = value; }
    }

    public DbExpression Operand
    {
      get { return _operand; }
      set { _operand = value; }
    }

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
  }
}
