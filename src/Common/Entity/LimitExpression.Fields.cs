/*
 * Holds LimitExpression's state: an argument expression, a limit expression and a with-ties flag.
 */
namespace Devart.Common.Entity
{
  internal partial class LimitExpression
  {
    private DbExpression argument;
    private DbExpression limit;
    private bool withTies;
  }
}
