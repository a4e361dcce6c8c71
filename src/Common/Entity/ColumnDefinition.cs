/*
 * Column of a TableDefinition that carries primary key, identity and computed flags plus a default
 * value as plain settable state; TableDefinition.AddColumn creates these, and PrimaryKeyColumns
 * filters them on IsPrimaryKey.
 */
namespace Devart.Common.Entity
{
  internal partial class ColumnDefinition : PropertyExpression
  {
    public ColumnDefinition(string name, TableDefinition table)
      : base(name, table)
    {
    }

    public bool IsPrimaryKey
    {
      get => this.isPrimaryKey;
      set => this.isPrimaryKey = value;
    }

    public bool IsIdentity
    {
      get => this.isIdentity;
      set => this.isIdentity = value;
    }

    public bool IsComputed
    {
      get => this.isComputed;
      set => this.isComputed = value;
    }

    public string DefaultValue
    {
      get => this.defaultValue;
      set => this.defaultValue = value;
    }

    /// <summary>
    /// True when either flag is set, so an identity column that is not computed still counts.
    /// </summary>
    public bool IsExpression => this.IsIdentity || this.IsComputed;

    /// <summary>
    /// Casts the owner held by the base to TableDefinition, and throws if that owner is of another
    /// type.
    /// </summary>
    public TableDefinition Instance => (TableDefinition) base.Instance;

    public override void AcceptVisitor(DbExpressionVisitor visitor) => visitor.Visit(this);

    public override TResult AcceptTypedVisitor<TResult>(TypedDbExpressionVisitor<TResult> visitor) => visitor.Visit(this);
  }
}
