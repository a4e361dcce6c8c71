/*
 * Holds InExpression's state: one argument expression and a list of item expressions.
 */
using System.Collections.Generic;

namespace Devart.Common.Entity
{
  internal partial class InExpression
  {
    private DbExpression argument;
    private List<DbExpression> items;
  }
}
