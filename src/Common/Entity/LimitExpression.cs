/*
 * Row-limit node over an argument expression that holds the limit value and a ties flag;
 * TranslateLimit turns the argument into a select statement and sets the limit as that statement's
 * row count.
 */
namespace Devart.Common.Entity
{
  internal partial class LimitExpression : DbExpression
  {
    /// <summary>
    /// WithTies is stored but not read by TranslateLimit.
    /// </summary>
    public LimitExpression(DbExpression argument, DbExpression limit, bool withTies)
      : base(DbExpressionKind.Limit)
    {
      this.SetArgument(argument);
      this.SetLimit(limit);
      this.SetWithTies(withTies);
    }

    public DbExpression Argument()
    {
      return this.argument;
    }

    public void SetArgument(DbExpression value)
    {
      this.argument = value;
    }

    /// <summary>
    /// TranslateLimit turns this expression into the limit part of a SQLiteLimitClause and keeps
    /// any skip already set on the statement.
    /// </summary>
    public DbExpression Limit()
    {
      return this.limit;
    }

    public void SetLimit(DbExpression value)
    {
      this.limit = value;
    }

    public bool WithTies()
    {
      return this.withTies;
    }

    public void SetWithTies(bool value)
    {
      this.withTies = value;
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
