/*
 * Table-scan node naming a table, a schema and an alias, with a column list that is created on
 * first use. AddColumn builds a PropertyExpression owned by this scan and appends it; both it and
 * Columns are virtual so that TableDefinition can keep its own typed column list instead.
 */
using System.Collections.Generic;

namespace Devart.Common.Entity
{
  internal partial class ScanExpression : DbExpression
  {
    /// <summary>
    /// Leaves the table name null.
    /// </summary>
    public ScanExpression()
      : this(null)
    {
    }

    public ScanExpression(string tableName)
      : base(DbExpressionKind.Scan)
    {
      this.SetTableName(tableName);
    }

    public string TableName()
    {
      return this.tableName;
    }

    public void SetTableName(string value)
    {
      this.tableName = value;
    }

    public string SchemaName()
    {
      return this.schemaName;
    }

    public void SetSchemaName(string value)
    {
      this.schemaName = value;
    }

    public string Alias()
    {
      return this.alias;
    }

    public void SetAlias(string value)
    {
      this.alias = value;
    }

    /// <summary>
    /// Allocates the list on the first call, so a scan with no columns yields an empty sequence
    /// rather than null.
    /// </summary>
    public virtual IEnumerable<PropertyExpression> Columns()
    {
      if (this.columns == null)
        this.columns = new List<PropertyExpression>();
      return this.columns;
    }

    public virtual PropertyExpression AddColumn(string name)
    {
      // The new column records this scan as its owner.
      PropertyExpression column = new PropertyExpression(name, this);
      if (this.columns == null)
        this.columns = new List<PropertyExpression>();
      this.columns.Add(column);
      return column;
    }

    public override void AcceptVisitor(DbExpressionVisitor visitor)
    {
      visitor.Visit(this);
    }

    public override TResult AcceptTypedVisitor<TResult>(TypedDbExpressionVisitor<TResult> visitor)
    {
      return visitor.Visit(this);
    }

    public override DbExpression AcceptResultVisitor(DbExpressionRewriter visitor)
    {
      return visitor.Visit(this);
    }
  }
}
