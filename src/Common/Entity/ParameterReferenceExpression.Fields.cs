/*
 * Fields of a parameter reference: name, mode and two flags.
 */
namespace Devart.Common.Entity
{
  internal partial class ParameterReferenceExpression
  {
    private string parameterName;
    private ParameterReferenceMode mode;
    private bool isReplaceable;
    private bool isQuoted;
  }
}
