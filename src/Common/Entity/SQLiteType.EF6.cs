/*
 * Describes a named, namespace-qualified type that is also a function-call expression, with
 * nullable, read-only, user-defined and built-in flags. Instances come only from the static
 * factories, since both constructors are private; the named factories mark the type built-in,
 * while CreateEmpty leaves every field at its default. Visitors see the object as a plain
 * FunctionCall.
 */
using System;

namespace Devart.Common.Entity
{
  internal class QualifiedNamedType : FunctionCall, INamedType, IFacetedType, ITypeDescriptor
  {
    private string namespaceName;
    private bool isNullable;
    private bool isReadOnly;
    private bool isUserDefined;
    private bool isBuiltIn;

    private QualifiedNamedType()
    {
    }

    private QualifiedNamedType(string nspace, string name, PrimitiveTypeKind primitiveTypeKind)
    {
      Namespace = nspace;
      Name = name;
      base.PrimitiveTypeKind = primitiveTypeKind;
      IsBuiltIn = true;
    }

    public static QualifiedNamedType CreateEmpty()
    {
      return new QualifiedNamedType();
    }

    public static QualifiedNamedType Create(string nspace, string name, PrimitiveTypeKind primitiveTypeKind, Type clrType, bool nullable)
    {
      // Only this overload sets IsNullable; the others leave it false.
      return new QualifiedNamedType(nspace, name, primitiveTypeKind) { IsNullable = nullable };
    }

    public static QualifiedNamedType Create(string nspace, string name, PrimitiveTypeKind primitiveTypeKind, Type clrType)
    {
      return new QualifiedNamedType(nspace, name, primitiveTypeKind);
    }

    public static QualifiedNamedType Create(string nspace, string name, PrimitiveTypeKind primitiveTypeKind)
    {
      return new QualifiedNamedType(nspace, name, primitiveTypeKind);
    }

    public string Namespace
    {
      get
      {
        return namespaceName;
      }
      set
      {
        namespaceName = value;
      }
    }

    public bool IsNullable
    {
      get { return isNullable; }
      set { isNullable = value; }
    }

    /// <summary>
    /// Writes through INamedType land in the same field as the public property, so both views
    /// always agree.
    /// </summary>
    bool INamedType.IsNullable
    {
      set { IsNullable = value; }
    }

    public bool IsReadOnly
    {
      get { return isReadOnly; }
      set { isReadOnly = value; }
    }

    bool INamedType.IsReadOnly
    {
      set { IsReadOnly = value; }
    }

    public bool IsUserDefined
    {
      get { return isUserDefined; }
      set { isUserDefined = value; }
    }

    public bool IsBuiltIn
    {
      get { return isBuiltIn; }
      set { isBuiltIn = value; }
    }

    bool INamedType.IsBuiltIn
    {
      set { IsBuiltIn = value; }
    }

    /// <summary>
    /// Reads Namespace and Name through the INamedType view and joins them with a dot; namespace
    /// "Edm" with name "Int32" gives "Edm.Int32".
    /// </summary>
    public string FullName
    {
      get
      {
        return string.Concat(NamedType.Namespace, ".", NamedType.Name);
      }
    }

    string INamedType.FullName
    {
      get { return FullName; }
    }

    private INamedType NamedType
    {
      get { return this; }
    }

    /// <summary>
    /// Casting to FunctionCall makes every visitor kind use its function-call handling rather than
    /// a separate case for this type.
    /// </summary>
    public override void Accept(DbExpressionVisitor visitor)
    {
      visitor.VisitFunctionCall((FunctionCall)this);
    }

    public override R Accept<R>(TypedDbExpressionVisitor<R> visitor)
    {
      return visitor.Visit((FunctionCall)this);
    }

    public override DbExpression Accept(DbExpressionRewriter visitor)
    {
      return visitor.Visit((FunctionCall)this);
    }
  }
}
