/*
 * Declares the list of column definitions that the partial TableDefinition class holds.
 */
using System.Collections.Generic;

namespace Devart.Common.Entity
{
  internal partial class TableDefinition
  {
    private List<ColumnDefinition> columnDefinitions;
  }
}
