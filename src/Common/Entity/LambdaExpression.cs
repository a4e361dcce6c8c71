/*
 * Pairs a lambda parameter with a list of body expressions; unlike most nodes here, its Accept
 * methods call the visitors' VisitLambda methods directly rather than a Visit overload.
 */
using System.Collections.Generic;

namespace Devart.Common.Entity
{
  internal class LambdaExpression : DbExpression
  {
    private LambdaParameter function;
    private List<DbExpression> body;

    public LambdaExpression(LambdaParameter function, List<DbExpression> body)
      : base(DbExpressionKind.Lambda)
    {
      Function = function;
      Body = body;
    }

    public LambdaParameter Function
    {
      get { return function; }
      set { function = value; }
    }

    /// <summary>
    /// The body is a list and may be replaced as a whole through the public setter.
    /// </summary>
    public List<DbExpression> Body
    {
      get { return body; }
      set { body = value; }
    }


    public override void Accept(DbExpressionVisitor visitor)
    {
      visitor.VisitLambda(this);
    }

    public override R Accept<R>(TypedDbExpressionVisitor<R> visitor)
    {
      return visitor.VisitLambda(this);
    }

    public override DbExpression Accept(DbExpressionRewriter visitor)
    {
      return visitor.VisitLambda(this);
    }
  }
}
