/*
 * Represents a CASE node holding a list of WHEN conditions, a list of THEN results and an optional
 * ELSE result, and passes itself to each of the three visitor kinds through Accept.
 */
using System.Collections.Generic;

namespace Devart.Common.Entity
{
  internal class CaseExpression : DbExpression
  {
    private List<DbExpression> whenExpressions;
    private List<DbExpression> thenExpressions;
    private DbExpression elseExpression;

    public CaseExpression(List<DbExpression> when, List<DbExpression> then, DbExpression @else)
      : base(DbExpressionKind.Case)
    {
      WhenExpressions = when;
      ThenExpressions = then;
      // The ELSE branch may be null; the type resolver checks for null before using it, and the
      // branch can be replaced later through the public setter.
      ElseExpression = @else;
    }


    public List<DbExpression> WhenExpressions
    {
      get { return whenExpressions; }
      private set { whenExpressions = value; }
    }

    public List<DbExpression> ThenExpressions
    {
      get { return thenExpressions; }
      private set { thenExpressions = value; }
    }

    public DbExpression ElseExpression
    {
      get { return elseExpression; }
      set { elseExpression = value; }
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
