/*
 * Fields of a skip: its input, sort keys and row count.
 */
using System.Collections.Generic;

namespace Devart.Common.Entity
{
  internal partial class SkipExpression
  {
    private ColumnReference input;
    private List<SortKey> sortKeys;
    private DbExpression count;
  }
}
