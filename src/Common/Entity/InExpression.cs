/*
 * Membership-test node that holds one argument expression and a list of candidate expressions, and
 * sends plain, typed and rewriting visitors to the matching Visit overload.
 */
using System.Collections.Generic;

namespace Devart.Common.Entity
{
  internal partial class InExpression : DbExpression
  {
    /// <summary>
    /// Starts with a null argument and an empty list, so callers can fill the list through Items()
    /// and set the argument later.
    /// </summary>
    public InExpression()
      : this(null, new List<DbExpression>())
    {
    }

    public InExpression(DbExpression argument, List<DbExpression> items)
      : base(DbExpressionKind.In)
    {
      this.SetArgument(argument);
      this.SetItems(items);
    }

    public DbExpression Argument()
    {
      return this.argument;
    }

    public void SetArgument(DbExpression value)
    {
      this.argument = value;
    }

    public List<DbExpression> Items()
    {
      return this.items;
    }

    /// <summary>
    /// Private, so the list is only replaced at construction; Items() hands out that same list for
    /// changes in place.
    /// </summary>
    private void SetItems(List<DbExpression> value)
    {
      this.items = value;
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
