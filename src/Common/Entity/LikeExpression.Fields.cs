/*
 * Holds LikeExpression's state: input, pattern and escape expressions, a negation flag and a
 * comparison kind.
 */
namespace Devart.Common.Entity
{
  internal partial class LikeExpression
  {
    private DbExpression input;
    private DbExpression pattern;
    private DbExpression escape;
    private bool isNegated;
    private LikeComparisonKind comparison;
  }
}
