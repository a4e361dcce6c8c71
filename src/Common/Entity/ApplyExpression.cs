/*
 * Expression node pairing a left and a right column reference, with the apply variant held in the
 * kind passed to the base; the three Accept methods send plain, typed and rewriting visitors to
 * the Visit overload for this type.
 */
namespace Devart.Common.Entity
{
  internal partial class ApplyExpression : DbExpression
  {
    /// <summary>
    /// Any kind is accepted here; SQLiteSqlGenerator.TranslateApply throws later, naming OuterApply
    /// and CrossApply as unsupported and rejecting other kinds as unexpected.
    /// </summary>
    public ApplyExpression(DbExpressionKind kind, ColumnReference left, ColumnReference right)
      : base(kind)
    {
      this.SetLeft(left);
      this.SetRight(right);
    }

    public ColumnReference Left()
    {
      return this.left;
    }

    public void SetLeft(ColumnReference value)
    {
      this.left = value;
    }

    public ColumnReference Right()
    {
      return this.right;
    }

    public void SetRight(ColumnReference value)
    {
      this.right = value;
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
