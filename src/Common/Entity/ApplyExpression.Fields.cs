/*
 * Fields of the apply node: two column references, named left and right.
 */
namespace Devart.Common.Entity
{
  internal partial class ApplyExpression
  {
    private ColumnReference left;
    private ColumnReference right;
  }
}
