/*
 * Expression tree nodes for describing types and property access. EdmTypeDescriptor stores a name,
 * type name, abstract flag and base type name, and presents itself to visitors and rewriters as a
 * plain FunctionCall. PropertyExpression keeps its property name in the inherited Name and builds
 * a dotted identity from its owning expression. ArgumentTypeExpression reads its property from the
 * in-expression argument, and reads its type kind and index from the first item, which must be a
 * ConstantLiteral.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Devart.Common.Entity
{
  /// <summary>
  /// Constructed only through CreateInstance, since the constructor is private. The INamedType2
  /// setters forward to the public ones, so both paths write the same fields.
  /// </summary>
  internal sealed class EdmTypeDescriptor : FunctionCall, INamedType2, IFacetedType, ITypeDescriptor
  {
    private string name;
    private string typeName;
    private bool isAbstract;
    private string baseTypeName;

    private EdmTypeDescriptor()
    { }

    public static EdmTypeDescriptor CreateInstance()
    {
      return new EdmTypeDescriptor();
    }

    public string GetName()
    {
      return name;
    }

    public void SetName(string value)
    {
      name = value;
    }

    void INamedType2.SetName(string value)
    {
      SetName(value);
    }

    public string GetTypeName()
    {
      return typeName;
    }

    public void SetTypeName(string value)
    {
      typeName = value;
    }

    void INamedType2.SetTypeName(string value)
    {
      SetTypeName(value);
    }

    public bool IsAbstract()
    {
      return isAbstract;
    }

    public void SetAbstract(bool value)
    {
      isAbstract = value;
    }

    public string GetBaseTypeName()
    {
      return baseTypeName;
    }

    public void SetBaseTypeName(string value)
    {
      baseTypeName = value;
    }

    void INamedType2.SetBaseTypeName(string value)
    {
      SetBaseTypeName(value);
    }

    /// <summary>
    /// The cast runs lazily per item as the sequence is enumerated, so an argument that is not a
    /// ParameterReferenceExpression throws InvalidCastException only when reached.
    /// </summary>
    public IEnumerable<ParameterReferenceExpression> GetSelectedItems()
    {
      return Arguments.Select(item => (ParameterReferenceExpression)item);
    }

    private INamedType2 NamedType
    {
      get { return this; }
    }

    /// <summary>
    /// Each Accept method casts to FunctionCall before calling, so visitors and rewriters handle
    /// this node through their FunctionCall overload.
    /// </summary>
    public override void AcceptVisitor(DbExpressionVisitor visitor)
    {
      visitor.Visit((FunctionCall)this);
    }

    public override T AcceptTypedVisitor<T>(TypedDbExpressionVisitor<T> visitor)
    {
      return visitor.Visit((FunctionCall)this);
    }

    public override DbExpression AcceptResultVisitor(DbExpressionRewriter rewriter)
    {
      return rewriter.Visit((FunctionCall)this);
    }
  }

  /// <summary>
  /// Kind Property. The shorter constructors chain to the full one, defaulting the type kind to
  /// PrimitiveTypeKind.Default and the size to PrimitiveTypeBase.DefaultSize.
  /// </summary>
  internal class PropertyExpression : PrimitiveTypeBase
  {
    public PropertyExpression(string propertyName, DbExpression instance)
      : this(propertyName, instance, PrimitiveTypeKind.Default, PrimitiveTypeBase.DefaultSize)
    { }

    public PropertyExpression(string propertyName, DbExpression instance, PrimitiveTypeKind typeKind)
      : this(propertyName, instance, typeKind, PrimitiveTypeBase.DefaultSize)
    { }

    public PropertyExpression(string propertyName, DbExpression instance, PrimitiveTypeKind typeKind, int size)
      : base(DbExpressionKind.Property, typeKind, size)
    {
      PropertyName = propertyName;
      Instance = instance;
    }

    public DbExpression Instance { get; set; }

    /// <summary>
    /// Throws ArgumentNullException on null; otherwise it pairs the property name with the
    /// expression itself, as AsKeyValuePair does.
    /// </summary>
    public static KeyValuePair<string, DbExpression> ToKeyValuePair(PropertyExpression value)
    {
      if (value == null)
        throw new ArgumentNullException("value");
      return value.AsKeyValuePair();
    }

    public KeyValuePair<string, DbExpression> AsKeyValuePair()
    {
      return new KeyValuePair<string, DbExpression>(PropertyName, this);
    }

    public bool IsNullable { get; set; }

    public string PropertyName
    {
      get { return this.Name; }
      set { this.Name = value; }
    }

    /// <summary>
    /// Null when there is no instance. A variable reference yields the table reference's name, a
    /// property yields only that property's own name (not its full chain), and any other kind
    /// yields an empty string.
    /// </summary>
    public string Owner
    {
      get
      {
        if (Instance == null)
          return null;

        StringBuilder sb = new StringBuilder(100);
        if (Instance.IsKind(DbExpressionKind.VariableReference))
        {
          TableReference reference = (TableReference)Instance;
          sb.Append(reference.GetName());
        }
        else if (Instance.IsKind(DbExpressionKind.Property))
        {
          PropertyExpression property = (PropertyExpression)Instance;
          sb.Append(property.PropertyName);
        }
        return sb.ToString();
      }
    }

    /// <summary>
    /// Example: with Instance a table reference named t and PropertyName Id, Owner is t and the
    /// result is t.Id. With no instance the result is just Id. An empty owner also drops the dot.
    /// </summary>
    public string Identity
    {
      get
      {
        if (Instance == null)
          return PropertyName;

        StringBuilder sb = new StringBuilder(100);
        string owner = Owner;
        if (!string.IsNullOrEmpty(owner))
        {
          sb.Append(owner);
          sb.Append('.');
        }
        sb.Append(PropertyName);
        return sb.ToString();
      }
    }

    public override void AcceptVisitor(DbExpressionVisitor visitor)
    {
      visitor.Visit(this);
    }

    public override T AcceptTypedVisitor<T>(TypedDbExpressionVisitor<T> visitor)
    {
      return visitor.Visit(this);
    }

    public override DbExpression AcceptResultVisitor(DbExpressionRewriter rewriter)
    {
      return rewriter.Visit(this);
    }
  }

  /// <summary>
  /// Exposes an in-expression as an ITypeDescriptor. The type kind and the value returned by
  /// GetArgumentIndex both come from the first list item's literal, and the index is read through
  /// the literal's GetSize.
  /// </summary>
  internal class ArgumentTypeExpression : InExpression, ITypeDescriptor
  {
    public ArgumentTypeExpression()
    { }

    public PropertyExpression GetPropertyExpression()
    {
      return (PropertyExpression)Argument();
    }

    public void SetPropertyExpression(PropertyExpression value)
    {
      base.SetArgument(value);
    }

    public PrimitiveTypeKind GetArgumentType()
    {
      return GetLiteral().GetTypeKind();
    }

    PrimitiveTypeKind ITypeDescriptor.GetTypeKind()
    {
      return GetArgumentType();
    }

    /// <summary>
    /// The type kind and the argument index are read-only here; their setters throw.
    /// </summary>
    public void SetTypeKind(PrimitiveTypeKind value)
    {
      throw new NotSupportedException();
    }

    public int GetArgumentIndex()
    {
      return GetLiteral().GetSize();
    }

    int ITypeDescriptor.GetSize()
    {
      return GetArgumentIndex();
    }

    public void SetArgumentIndex(int value)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Throws InvalidOperationException when the item list is empty, and InvalidCastException if
    /// the first item is not a ConstantLiteral.
    /// </summary>
    private ConstantLiteral GetLiteral()
    {
      if (Items().Count == 0)
        throw new InvalidOperationException("Empty Arguments collection.");
      return (ConstantLiteral)Items()[0];
    }
  }
}
