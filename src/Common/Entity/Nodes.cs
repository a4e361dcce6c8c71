/*
 * Defines the node types of the provider's own expression tree, plus plain holders for inputs,
 * sort keys and aggregates. Every expression class here overrides AcceptTypedVisitor with
 * visitor.Visit(this), so the compiler picks the Visit overload for that exact class. A visitor
 * therefore gets the concrete node without casts. Nodes differ only by type, kind and payload, and
 * some share a kind, so visitors tell them apart by type. List arguments are stored by reference,
 * never copied.
 */
using System.Collections.Generic;

namespace Devart.Common.Entity
{
  /// <summary>
  /// A named function applied to argument expressions, typed by its result kind. It is the only
  /// class here that also overrides AcceptVisitor and AcceptResultVisitor.
  /// </summary>
  internal class FunctionCall : PrimitiveTypeBase
  {
    private List<DbExpression> arguments;

    /// <summary>
    /// Starts with a null name, an empty argument list and the Default type kind.
    /// </summary>
    public FunctionCall()
      : this(null, new List<DbExpression>(), PrimitiveTypeKind.Default)
    {
    }

    public FunctionCall(string name, List<DbExpression> arguments, PrimitiveTypeKind typeKind)
      : base(DbExpressionKind.Function, typeKind, DefaultSize)
    {
      Name = name;
      // The caller's list itself is kept, so later changes to it show through Arguments.
      this.arguments = arguments;
    }

    public List<DbExpression> Arguments
    {
      get { return arguments; }
    }

    public override void AcceptVisitor(DbExpressionVisitor visitor)
    {
      visitor.Visit(this);
    }

    public override TResult AcceptTypedVisitor<TResult>(TypedDbExpressionVisitor<TResult> visitor)
    {
      return visitor.Visit(this);
    }

    /// <summary>
    /// Returns whatever node the rewriter produces for this function call.
    /// </summary>
    public override DbExpression AcceptResultVisitor(DbExpressionRewriter visitor)
    {
      return visitor.Visit(this);
    }
  }

  /// <summary>
  /// A literal value held as an object together with its primitive type kind.
  /// </summary>
  internal class ConstantLiteral : PrimitiveTypeBase
  {
    private object value;

    public ConstantLiteral(object value, PrimitiveTypeKind typeKind)
      : base(DbExpressionKind.Constant, typeKind, DefaultSize)
    {
      this.value = value;
    }

    public object Value
    {
      get { return value; }
    }

    public override TResult AcceptTypedVisitor<TResult>(TypedDbExpressionVisitor<TResult> visitor)
    {
      return visitor.Visit(this);
    }
  }

  /// <summary>
  /// Fixes the type kind to DateTime.
  /// </summary>
  internal class DateTimeLiteral : ConstantLiteral
  {
    public DateTimeLiteral(object value)
      : base(value, PrimitiveTypeKind.DateTime)
    {
    }

    /// <summary>
    /// Overridden again so visitors reach their DateTimeLiteral overload instead of the
    /// ConstantLiteral one.
    /// </summary>
    public override TResult AcceptTypedVisitor<TResult>(TypedDbExpressionVisitor<TResult> visitor)
    {
      return visitor.Visit(this);
    }
  }

  /// <summary>
  /// A constant with no value of its own: the kind passed in is all it carries.
  /// </summary>
  internal class ConstantExpression : DbExpression
  {
    public ConstantExpression(DbExpressionKind kind)
      : base(kind)
    {
    }

    public override TResult AcceptTypedVisitor<TResult>(TypedDbExpressionVisitor<TResult> visitor)
    {
      return visitor.Visit(this);
    }
  }

  /// <summary>
  /// An expression over a list of operands, its meaning set by the kind given. The list is kept by
  /// reference.
  /// </summary>
  internal class CompositeExpression : DbExpression
  {
    private List<DbExpression> expressions;

    public CompositeExpression(DbExpressionKind kind, List<DbExpression> expressions)
      : base(kind)
    {
      this.expressions = expressions;
    }

    public List<DbExpression> Expressions
    {
      get { return expressions; }
    }

    public override TResult AcceptTypedVisitor<TResult>(TypedDbExpressionVisitor<TResult> visitor)
    {
      return visitor.Visit(this);
    }
  }

  /// <summary>
  /// NOT of one argument, fixed at construction and read-only after.
  /// </summary>
  internal class NotExpression : DbExpression
  {
    private DbExpression argument;

    public NotExpression(DbExpression argument)
      : base(DbExpressionKind.Not)
    {
      this.argument = argument;
    }

    public DbExpression Argument
    {
      get { return argument; }
    }

    public override TResult AcceptTypedVisitor<TResult>(TypedDbExpressionVisitor<TResult> visitor)
    {
      return visitor.Visit(this);
    }
  }

  /// <summary>
  /// Tests its single argument for null; the argument cannot be changed after construction.
  /// </summary>
  internal class IsNullExpression : DbExpression
  {
    private DbExpression argument;

    public IsNullExpression(DbExpression argument)
      : base(DbExpressionKind.IsNull)
    {
      this.argument = argument;
    }

    public DbExpression Argument
    {
      get { return argument; }
    }

    public override TResult AcceptTypedVisitor<TResult>(TypedDbExpressionVisitor<TResult> visitor)
    {
      return visitor.Visit(this);
    }
  }

  /// <summary>
  /// Unary minus of its argument; its kind is UnaryMinus.
  /// </summary>
  internal class NegateExpression : DbExpression
  {
    private DbExpression argument;

    public NegateExpression(DbExpression argument)
      : base(DbExpressionKind.UnaryMinus)
    {
      this.argument = argument;
    }

    public DbExpression Argument
    {
      get { return argument; }
    }

    public override TResult AcceptTypedVisitor<TResult>(TypedDbExpressionVisitor<TResult> visitor)
    {
      return visitor.Visit(this);
    }
  }

  /// <summary>
  /// An EXISTS test over its argument.
  /// </summary>
  internal class ExistsExpression : DbExpression
  {
    private DbExpression argument;

    public ExistsExpression(DbExpression argument)
      : base(DbExpressionKind.Exists)
    {
      this.argument = argument;
    }

    public DbExpression Argument
    {
      get { return argument; }
    }

    public override TResult AcceptTypedVisitor<TResult>(TypedDbExpressionVisitor<TResult> visitor)
    {
      return visitor.Visit(this);
    }
  }

  /// <summary>
  /// A subquery used as a single value; its kind is Element.
  /// </summary>
  internal class ScalarSubqueryExpression : DbExpression
  {
    private DbExpression argument;

    public ScalarSubqueryExpression(DbExpression argument)
      : base(DbExpressionKind.Element)
    {
      this.argument = argument;
    }

    public DbExpression Argument
    {
      get { return argument; }
    }

    public override TResult AcceptTypedVisitor<TResult>(TypedDbExpressionVisitor<TResult> visitor)
    {
      return visitor.Visit(this);
    }
  }

  /// <summary>
  /// A row: each item is one column, its VariableName the column's alias.
  /// </summary>
  internal class SingleElementListExpression : DbExpression
  {
    /// <summary>
    /// The caller's list is kept, so items added to it later become columns of the row.
    /// </summary>
    private List<ColumnReference> items;

    public SingleElementListExpression(List<ColumnReference> items)
      : base(DbExpressionKind.NewInstance)
    {
      this.items = items;
    }

    public List<ColumnReference> Items
    {
      get { return items; }
    }

    public override TResult AcceptTypedVisitor<TResult>(TypedDbExpressionVisitor<TResult> visitor)
    {
      return visitor.Visit(this);
    }
  }

  /// <summary>
  /// A reference to a named variable, of kind VariableReference; the name is read through GetName.
  /// </summary>
  internal class TableReference : DbExpression
  {
    private string name;

    public TableReference(string name)
      : base(DbExpressionKind.VariableReference)
    {
      this.name = name;
    }

    public string GetName()
    {
      return name;
    }

    public override TResult AcceptTypedVisitor<TResult>(TypedDbExpressionVisitor<TResult> visitor)
    {
      return visitor.Visit(this);
    }
  }

  /// <summary>
  /// Holds one argument, null until set. InvokeExpression, ReferenceExpression,
  /// MemberAccessExpression, ConvertExpression and UnaryWrapperExpression have the same shape and
  /// differ only in kind.
  /// </summary>
  internal class CastWrapperExpression : DbExpression
  {
    public CastWrapperExpression()
      : base(DbExpressionKind.CastWrapper)
    {
    }

    public DbExpression Argument { get; set; }

    public override TResult AcceptTypedVisitor<TResult>(TypedDbExpressionVisitor<TResult> visitor)
    {
      return visitor.Visit(this);
    }
  }

  internal class InvokeExpression : DbExpression
  {
    public InvokeExpression()
      : base(DbExpressionKind.Invoke)
    {
    }

    public DbExpression Argument { get; set; }

    public override TResult AcceptTypedVisitor<TResult>(TypedDbExpressionVisitor<TResult> visitor)
    {
      return visitor.Visit(this);
    }
  }

  internal class ReferenceExpression : DbExpression
  {
    public ReferenceExpression()
      : base(DbExpressionKind.Reference)
    {
    }

    public DbExpression Argument { get; set; }

    public override TResult AcceptTypedVisitor<TResult>(TypedDbExpressionVisitor<TResult> visitor)
    {
      return visitor.Visit(this);
    }
  }

  internal class MemberAccessExpression : DbExpression
  {
    public MemberAccessExpression()
      : base(DbExpressionKind.MemberAccess)
    {
    }

    public DbExpression Argument { get; set; }

    public override TResult AcceptTypedVisitor<TResult>(TypedDbExpressionVisitor<TResult> visitor)
    {
      return visitor.Visit(this);
    }
  }

  internal class ConvertExpression : DbExpression
  {
    public ConvertExpression()
      : base(DbExpressionKind.Convert)
    {
    }

    public DbExpression Argument { get; set; }

    public override TResult AcceptTypedVisitor<TResult>(TypedDbExpressionVisitor<TResult> visitor)
    {
      return visitor.Visit(this);
    }
  }

  internal class UnaryWrapperExpression : DbExpression
  {
    public UnaryWrapperExpression()
      : base(DbExpressionKind.UnaryWrapper)
    {
    }

    public DbExpression Argument { get; set; }

    public override TResult AcceptTypedVisitor<TResult>(TypedDbExpressionVisitor<TResult> visitor)
    {
      return visitor.Visit(this);
    }
  }

  /// <summary>
  /// Holds one child in Expression, null until set; WrapperExpression and ResultExpression share
  /// this shape with their own kinds.
  /// </summary>
  internal class GroupingExpression : DbExpression
  {
    public GroupingExpression()
      : base(DbExpressionKind.Grouping)
    {
    }

    public DbExpression Expression { get; set; }

    public override TResult AcceptTypedVisitor<TResult>(TypedDbExpressionVisitor<TResult> visitor)
    {
      return visitor.Visit(this);
    }
  }

  internal class WrapperExpression : DbExpression
  {
    public WrapperExpression()
      : base(DbExpressionKind.Wrapper)
    {
    }

    public DbExpression Expression { get; set; }

    public override TResult AcceptTypedVisitor<TResult>(TypedDbExpressionVisitor<TResult> visitor)
    {
      return visitor.Visit(this);
    }
  }

  internal class ResultExpression : DbExpression
  {
    public ResultExpression()
      : base(DbExpressionKind.Result)
    {
    }

    public DbExpression Expression { get; set; }

    public override TResult AcceptTypedVisitor<TResult>(TypedDbExpressionVisitor<TResult> visitor)
    {
      return visitor.Visit(this);
    }
  }

  /// <summary>
  /// Carries nothing but its kind. EntitySetExpression, InExpression2, ParameterPlaceholder,
  /// DefaultExpression and SqlFunctionCall are the same.
  /// </summary>
  internal class ParameterExpression : DbExpression
  {
    public ParameterExpression()
      : base(DbExpressionKind.Parameter)
    {
    }

    public override TResult AcceptTypedVisitor<TResult>(TypedDbExpressionVisitor<TResult> visitor)
    {
      return visitor.Visit(this);
    }
  }

  internal class EntitySetExpression : DbExpression
  {
    public EntitySetExpression()
      : base(DbExpressionKind.EntitySet)
    {
    }

    public override TResult AcceptTypedVisitor<TResult>(TypedDbExpressionVisitor<TResult> visitor)
    {
      return visitor.Visit(this);
    }
  }

  internal class InExpression2 : DbExpression
  {
    public InExpression2()
      : base(DbExpressionKind.In)
    {
    }

    public override TResult AcceptTypedVisitor<TResult>(TypedDbExpressionVisitor<TResult> visitor)
    {
      return visitor.Visit(this);
    }
  }

  internal class ParameterPlaceholder : DbExpression
  {
    public ParameterPlaceholder()
      : base(DbExpressionKind.Placeholder)
    {
    }

    public override TResult AcceptTypedVisitor<TResult>(TypedDbExpressionVisitor<TResult> visitor)
    {
      return visitor.Visit(this);
    }
  }

  internal class DefaultExpression : DbExpression
  {
    public DefaultExpression()
      : base(DbExpressionKind.Default)
    {
    }

    public override TResult AcceptTypedVisitor<TResult>(TypedDbExpressionVisitor<TResult> visitor)
    {
      return visitor.Visit(this);
    }
  }

  /// <summary>
  /// Shares the Function kind with FunctionCall but has no name or arguments, so only its type
  /// tells the two apart.
  /// </summary>
  internal class SqlFunctionCall : DbExpression
  {
    public SqlFunctionCall()
      : base(DbExpressionKind.Function)
    {
    }

    public override TResult AcceptTypedVisitor<TResult>(TypedDbExpressionVisitor<TResult> visitor)
    {
      return visitor.Visit(this);
    }
  }

  /// <summary>
  /// An input of a relational node: the expression and the variable that names its rows.
  /// </summary>
  internal class ColumnReference
  {
    /// <summary>
    /// Both values can be replaced after construction through their setters.
    /// </summary>
    public ColumnReference(DbExpression expression, string variableName)
    {
      Expression = expression;
      VariableName = variableName;
    }

    public DbExpression Expression { get; set; }

    public string VariableName { get; set; }
  }

  /// <summary>
  /// A column reference that also carries the name of a group variable.
  /// </summary>
  internal class InputSource : ColumnReference
  {
    public InputSource(DbExpression expression, string variableName, string groupVariableName)
      : base(expression, variableName)
    {
      GroupVariableName = groupVariableName;
    }

    public string GroupVariableName { get; set; }
  }

  /// <summary>
  /// An ordering expression; Ascending false means descending.
  /// </summary>
  internal class SortKey
  {
    public SortKey(DbExpression expression, bool ascending)
    {
      Expression = expression;
      Ascending = ascending;
    }

    public DbExpression Expression { get; set; }

    public bool Ascending { get; set; }
  }

  /// <summary>
  /// An aggregate of a GROUP BY: the function applied to its arguments, named by Name.
  /// </summary>
  internal class ProjectionItem
  {
    /// <summary>
    /// Values are stored as given; the Arguments list is kept by reference.
    /// </summary>
    public ProjectionItem(string name, string functionName, List<DbExpression> arguments, bool distinct)
    {
      Name = name;
      FunctionName = functionName;
      Arguments = arguments;
      Distinct = distinct;
    }

    public string Name { get; set; }

    public string FunctionName { get; set; }

    public List<DbExpression> Arguments { get; set; }

    public bool Distinct { get; set; }
  }

  internal class LambdaParameter
  {
  }
}
