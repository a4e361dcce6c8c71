namespace Devart.Common.Entity
{
  internal partial class JoinExpression2
  {
    private ColumnReference left;
    private ColumnReference right;
  }
}
