/*
 * Node that combines a skip clause and a take clause under the SkipTake kind, so both travel as
 * one expression; it only holds the two references and sends visitors to the matching Visit
 * overload.
 */
namespace Devart.Common.Entity
{
  internal partial class SkipTakeExpression : DbExpression
  {
    /// <summary>
    /// Both clauses are stored as given, and nothing here checks them for null.
    /// </summary>
    public SkipTakeExpression(SkipExpression skipClause, LimitExpression takeClause)
      : base(DbExpressionKind.SkipTake)
    {
      this.SetSkipClause(skipClause);
      this.SetTakeClause(takeClause);
    }

    public SkipExpression SkipClause()
    {
      return this.skipClause;
    }

    public void SetSkipClause(SkipExpression value)
    {
      this.skipClause = value;
    }

    public LimitExpression TakeClause()
    {
      return this.takeClause;
    }

    public void SetTakeClause(LimitExpression value)
    {
      this.takeClause = value;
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
