/*
 * Scan whose columns are ColumnDefinition objects kept in a list made in the constructor;
 * AddColumn and Columns are overridden so both go through that list rather than the base one.
 */
using System.Collections.Generic;
using System.Linq;

namespace Devart.Common.Entity
{
  internal partial class TableDefinition : ScanExpression
  {
    public TableDefinition() => this.SetColumnDefinitions(new List<ColumnDefinition>());

    public List<ColumnDefinition> ColumnDefinitions() => this.columnDefinitions;

    private void SetColumnDefinitions(List<ColumnDefinition> value) => this.columnDefinitions = value;

    public override PropertyExpression AddColumn(string name)
    {
      ColumnDefinition column = new ColumnDefinition(name, this);
      this.ColumnDefinitions().Add(column);
      return column;
    }

    /// <summary>
    /// The filter is evaluated lazily, so columns added or flagged after the call still appear when
    /// the result is enumerated.
    /// </summary>
    public IEnumerable<ColumnDefinition> PrimaryKeyColumns() => this.ColumnDefinitions().Where(column => column.IsPrimaryKey);

    /// <summary>
    /// OfType only upcasts here, so the sequence holds every column definition in the order it was
    /// added.
    /// </summary>
    public override IEnumerable<PropertyExpression> Columns() => this.ColumnDefinitions().OfType<PropertyExpression>();

    public override void AcceptVisitor(DbExpressionVisitor visitor) => visitor.Visit(this);

    public override TResult AcceptTypedVisitor<TResult>(TypedDbExpressionVisitor<TResult> visitor) => visitor.Visit(this);
  }
}
