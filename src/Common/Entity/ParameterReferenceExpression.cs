/*
 * Typed reference to a named parameter. The shorter constructors chain into the three-argument
 * one, filling in PrimitiveTypeKind.Default and PrimitiveTypeBase.UnspecifiedSize for whatever the
 * caller leaves out.
 */
namespace Devart.Common.Entity
{
  internal partial class ParameterReferenceExpression : PrimitiveTypeBase
  {
    public ParameterReferenceExpression(string parameterName)
      : this(parameterName, PrimitiveTypeKind.Default, PrimitiveTypeBase.UnspecifiedSize)
    {
    }

    public ParameterReferenceExpression(string parameterName, PrimitiveTypeKind typeKind)
      : this(parameterName, typeKind, PrimitiveTypeBase.UnspecifiedSize)
    {
    }

    /// <summary>
    /// Only the name, type kind and size are set here; Mode, IsReplaceable and IsQuoted keep their
    /// initial field values until they are assigned through their properties.
    /// </summary>
    public ParameterReferenceExpression(string parameterName, PrimitiveTypeKind typeKind, int size)
      : base(DbExpressionKind.ParameterReference, typeKind, size)
    {
      this.ParameterName = parameterName;
    }

    public string ParameterName
    {
      get => this.parameterName;
      set => this.parameterName = value;
    }

    public ParameterReferenceMode Mode
    {
      get => this.mode;
      set => this.mode = value;
    }

    public bool IsReplaceable
    {
      get => this.isReplaceable;
      set => this.isReplaceable = value;
    }

    public bool IsQuoted
    {
      get => this.isQuoted;
      set => this.isQuoted = value;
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
