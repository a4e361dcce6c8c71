namespace Devart.Common.Entity
{
  internal partial class LimitExpression
  {
    private DbExpression limit;
    private DbExpression offset;
    private bool isPercent;
  }
}
