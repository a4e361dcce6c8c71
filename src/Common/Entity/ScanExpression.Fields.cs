/*
 * Fields of a table scan: table, schema, alias and its columns.
 */
using System.Collections.Generic;

namespace Devart.Common.Entity
{
  internal partial class ScanExpression
  {
    private string tableName;
    private string schemaName;
    private string alias;
    private List<PropertyExpression> columns;
  }
}
