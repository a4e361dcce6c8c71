/*
 * Defines the base node of the provider's expression tree, its kinds, and the primitive type kinds
 * shared with the EF conversion and the parameter code. Each node keeps a kind fixed at
 * construction. Subclasses override AcceptTypedVisitor to dispatch, and a node that does not
 * override it reports itself through VisitUnsupported. PrimitiveTypeBase adds a name, type kind
 * and size to a node.
 */
namespace Devart.Common.Entity
{
  /// <summary>
  /// Base of the expression nodes. The two accept families forward to each other: Accept calls
  /// AcceptVisitor or AcceptTypedVisitor, the untyped forms reach the typed one, and an unhandled
  /// node ends in VisitUnsupported.
  /// </summary>
  internal abstract class DbExpression
  {
    private DbExpressionKind expressionKind;

    protected DbExpression(DbExpressionKind kind)
    {
      expressionKind = kind;
    }

    public DbExpressionKind ExpressionKind
    {
      get { return expressionKind; }
    }

    public bool IsKind(DbExpressionKind kind)
    {
      return expressionKind == kind;
    }

    public virtual void Accept(DbExpressionVisitor visitor)
    {
      AcceptVisitor(visitor);
    }

    public virtual R Accept<R>(TypedDbExpressionVisitor<R> visitor)
    {
      return AcceptTypedVisitor(visitor);
    }

    public virtual DbExpression Accept(DbExpressionRewriter visitor)
    {
      return AcceptResultVisitor(visitor);
    }

    public virtual void AcceptVisitor(DbExpressionVisitor visitor)
    {
      // DbExpressionVisitor is handed over as a TypedDbExpressionVisitor<object>, so an untyped
      // visit runs the typed dispatch and discards its result.
      Accept<object>(visitor);
    }

    public virtual TResult AcceptTypedVisitor<TResult>(TypedDbExpressionVisitor<TResult> visitor)
    {
      return visitor.VisitUnsupported(this);
    }

    public virtual DbExpression AcceptResultVisitor(DbExpressionRewriter visitor)
    {
      // A rewriter likewise runs the typed dispatch with DbExpression as the result type and
      // returns the rewritten node.
      return Accept<DbExpression>(visitor);
    }
  }

  /// <summary>
  /// AdaptedCommandTree.Kind parses EF kinds into this enum by name, so the shared names must match
  /// EF's exactly; members such as SkipTake or Lambda have no EF counterpart.
  /// </summary>
  internal enum DbExpressionKind
  {
    Constant,
    Null,
    Property,
    VariableReference,
    ParameterReference,
    Function,
    Case,
    Cast,
    Like,
    In,
    Not,
    IsNull,
    Exists,
    Element,
    NewInstance,
    UnaryMinus,
    Equals,
    NotEquals,
    LessThan,
    LessThanOrEquals,
    GreaterThan,
    GreaterThanOrEquals,
    And,
    Or,
    Plus,
    Minus,
    Multiply,
    Divide,
    Modulo,
    Scan,
    Filter,
    Project,
    Sort,
    Skip,
    Limit,
    SkipTake,
    GroupBy,
    InnerJoin,
    LeftOuterJoin,
    FullOuterJoin,
    CrossJoin,
    CrossApply,
    OuterApply,
    Lambda,
    Parameter,
    EntitySet,
    Grouping,
    Wrapper,
    Invoke,
    Reference,
    Placeholder,
    MemberAccess,
    Convert,
    Default,
    Result,
    CastWrapper,
    UnaryWrapper
  }

  /// <summary>
  /// Binary through DateTimeOffset take the values 0 to 14, matching EF's enum for the numeric cast
  /// in GetTypeKind, and their names match DbType members for the parse in GetDbType; Default is -1
  /// for non-primitive types.
  /// </summary>
  internal enum PrimitiveTypeKind
  {
    Default = -1,
    Binary,
    Boolean,
    Byte,
    DateTime,
    Decimal,
    Double,
    Guid,
    Single,
    SByte,
    Int16,
    Int32,
    Int64,
    String,
    Time,
    DateTimeOffset
  }

  internal enum LikeComparisonKind
  {
    Default
  }

  internal enum ParameterReferenceMode
  {
    Default
  }

  internal interface ITypeDescriptor
  {
    PrimitiveTypeKind GetTypeKind();

    int GetSize();
  }

  internal interface INamedType
  {
    string Namespace { get; }

    string Name { get; }

    string FullName { get; }

    bool IsNullable { set; }

    bool IsReadOnly { set; }

    bool IsBuiltIn { set; }
  }

  internal interface INamedType2
  {
    void SetName(string value);

    void SetTypeName(string value);

    void SetBaseTypeName(string value);
  }

  internal interface IFacetedType
  {
  }

  internal abstract class PrimitiveTypeBase : DbExpression, ITypeDescriptor
  {
    public const int DefaultSize = -1;
    public const int UnspecifiedSize = 0;

    private string name;
    private PrimitiveTypeKind primitiveTypeKind;
    private int size;

    protected PrimitiveTypeBase(DbExpressionKind kind, PrimitiveTypeKind typeKind, int size)
      : base(kind)
    {
      PrimitiveTypeKind = typeKind;
      Size = size;
    }

    public string Name
    {
      get { return name; }
      set { name = value; }
    }

    public PrimitiveTypeKind PrimitiveTypeKind
    {
      get { return primitiveTypeKind; }
      set { primitiveTypeKind = value; }
    }

    public int Size
    {
      get { return size; }
      set { size = value; }
    }

    public PrimitiveTypeKind GetTypeKind()
    {
      return PrimitiveTypeKind;
    }

    public int GetSize()
    {
      return Size;
    }
  }
}
