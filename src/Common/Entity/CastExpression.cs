/*
 * Represents a cast of one operand to a primitive type kind and size, both kept on the base type,
 * with an internal flag that marks the cast as redundant; the type resolver returns the cast node
 * itself as the expression's type.
 */
namespace Devart.Common.Entity
{
  internal class CastExpression : PrimitiveTypeBase
  {
    private DbExpression operand;
    private bool isRedundant;

    /// <summary>
    /// Chains to the three-argument constructor with PrimitiveTypeKind.Default and DefaultSize, so
    /// an operand-only cast carries the default kind and size.
    /// </summary>
    public CastExpression(DbExpression operand)
      : this(operand, PrimitiveTypeKind.Default, DefaultSize)
    {
    }

    public CastExpression(DbExpression operand, PrimitiveTypeKind primitiveTypeKind)
      : this(operand, primitiveTypeKind, DefaultSize)
    {
    }

    public CastExpression(DbExpression operand, PrimitiveTypeKind primitiveTypeKind, int size)
      : base(DbExpressionKind.Cast, primitiveTypeKind, size)
    {
      Operand = operand;
    }

    public DbExpression Operand
    {
      get { return operand; }
      set { operand = value; }
    }

    internal bool IsRedundant
    {
      get { return isRedundant; }
      set { isRedundant = value; }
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
