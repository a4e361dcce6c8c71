namespace Devart.Common.Entity
{
  internal partial class LimitExpression : DbExpression
  {
    /// <summary>
    /// Offset is the row count in TranslateLimit; IsPercent is stored but not read there.
    /// </summary>
    public LimitExpression(DbExpression limit, DbExpression offset, bool isPercent)
      : base(DbExpressionKind.Limit)
    {
      this.SetLimit(limit);
      this.SetOffset(offset);
      this.SetIsPercent(isPercent);
    }

    public DbExpression Limit()
    {
      return this.limit;
    }

    public void SetLimit(DbExpression value)
    {
      this.limit = value;
    }

    /// <summary>
    /// TranslateLimit sends this value to the clause's limit slot.
    /// </summary>
    public DbExpression Offset()
    {
      return this.offset;
    }

    public void SetOffset(DbExpression value)
    {
      this.offset = value;
    }

    public bool IsPercent()
    {
      return this.isPercent;
    }

    public void SetIsPercent(bool value)
    {
      this.isPercent = value;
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
