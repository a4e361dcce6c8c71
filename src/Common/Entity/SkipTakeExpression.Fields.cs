/*
 * Fields pairing a skip clause with a take clause.
 */
namespace Devart.Common.Entity
{
  internal partial class SkipTakeExpression
  {
    private SkipExpression skipClause;
    private LimitExpression takeClause;
  }
}
