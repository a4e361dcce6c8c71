/*
 * Finds a type for an expression tree by walking it with a visitor that returns the first node
 * able to describe a type. Casts, literals, function calls, date-time literals, parameter
 * references and property references answer with themselves, and wrapper-like nodes pass the
 * question to one chosen child. Constants, parameters, subqueries, joins, sorts and several other
 * nodes answer null, so a null result means no type was found and callers of GetExpressionType
 * must handle it. Unsupported node kinds throw NotSupportedException instead of returning null.
 */
using System;
using System.Linq;

namespace Devart.Common.Entity
{
  internal static class DbExpressionTypeResolver
  {
    /// <summary>
    /// Creates a fresh finder on each call; the finder keeps no state, so the result depends only
    /// on the tree.
    /// </summary>
    public static ITypeDescriptor GetExpressionType(DbExpression expression)
    {
      return expression.Accept<ITypeDescriptor>(new FirstTypeFinder());
    }

    private class FirstTypeFinder : TypedDbExpressionVisitor<ITypeDescriptor>
    {
      public FirstTypeFinder()
      {
      }

      public override ITypeDescriptor VisitConstant(ConstantExpression e)
      {
        return NoType;
      }

      /// <summary>
      /// Follows only the left input of an apply; the right side is never examined.
      /// </summary>
      public override ITypeDescriptor VisitApply(ApplyExpression e)
      {
        return e.Left().Expression.Accept<ITypeDescriptor>(this);
      }

      /// <summary>
      /// Takes the first member of a composite as representative, so a composite whose first item
      /// is a cast yields that cast even if later items differ; an empty composite gives null.
      /// </summary>
      public override ITypeDescriptor VisitComposite(CompositeExpression e)
      {
        if (e.Expressions.Count > 0)
        {
          return e.Expressions[0].Accept<ITypeDescriptor>(this);
        }
        return NoType;
      }

      /// <summary>
      /// Looks only at the branches themselves, without recursing into them. The ELSE branch wins
      /// when it is non-null, not a Null-kind node and itself a type descriptor; otherwise the
      /// first THEN branch passing the same test is used. For THEN NULL, THEN CAST(x) ELSE NULL the
      /// result is the cast; if no branch is a descriptor itself, the result is null.
      /// </summary>
      public override ITypeDescriptor VisitCase(CaseExpression e)
      {
        if (e.ElseExpression != null && !e.ElseExpression.IsKind(DbExpressionKind.Null) && e.ElseExpression is ITypeDescriptor)
        {
          return (ITypeDescriptor)e.ElseExpression;
        }
        foreach (DbExpression expression in e.ThenExpressions)
        {
          if (expression != null && !expression.IsKind(DbExpressionKind.Null) && expression is ITypeDescriptor)
          {
            return (ITypeDescriptor)expression;
          }
        }
        return NoType;
      }

      /// <summary>
      /// A cast carries its own primitive kind and size, so the node itself is the descriptor.
      /// </summary>
      public override ITypeDescriptor VisitCast(CastExpression e)
      {
        return e;
      }

      public override ITypeDescriptor VisitParameter(ParameterExpression e)
      {
        return NoType;
      }

      public override ITypeDescriptor VisitConstantLiteral(ConstantLiteral e)
      {
        return e;
      }

      public override ITypeDescriptor VisitEntitySet(EntitySetExpression e)
      {
        return NoType;
      }

      public override ITypeDescriptor VisitNot(NotExpression e)
      {
        return e.Argument.Accept<ITypeDescriptor>(this);
      }

      public override ITypeDescriptor VisitIsNull(IsNullExpression e)
      {
        return e.Argument.Accept<ITypeDescriptor>(this);
      }

      public override ITypeDescriptor VisitNegate(NegateExpression e)
      {
        return e.Argument.Accept<ITypeDescriptor>(this);
      }

      public override ITypeDescriptor VisitCastWrapper(CastWrapperExpression e)
      {
        return e.Argument.Accept<ITypeDescriptor>(this);
      }

      public override ITypeDescriptor VisitGrouping(GroupingExpression e)
      {
        return e.Expression.Accept<ITypeDescriptor>(this);
      }

      /// <summary>
      /// Throws so that an unhandled node kind is not silently treated as untyped; the message
      /// names the node's runtime type.
      /// </summary>
      public override ITypeDescriptor VisitUnsupported(DbExpression e)
      {
        throw new NotSupportedException(string.Format("The specified expression is of an unsupported type: '{0}'.", e.GetType().FullName));
      }

      public override ITypeDescriptor VisitFilter(FilterExpression e)
      {
        return e.Input.Expression.Accept<ITypeDescriptor>(this);
      }

      public override ITypeDescriptor VisitFunction(FunctionCall e)
      {
        return e;
      }

      /// <summary>
      /// Only a grouping with exactly one aggregate that takes exactly one argument is typed, by
      /// that argument: SUM(price) gives price's type, while two aggregates or a zero-argument
      /// aggregate give null.
      /// </summary>
      public override ITypeDescriptor VisitGroupBy(GroupByExpression e)
      {
        if (e.Aggregates.Count == 1)
        {
          ProjectionItem aggregate = e.Aggregates[0];
          if (aggregate.Arguments.Count == 1)
          {
            return aggregate.Arguments[0].Accept<ITypeDescriptor>(this);
          }
        }
        return NoType;
      }

      public override ITypeDescriptor VisitWrapper(WrapperExpression e)
      {
        return e.Expression.Accept<ITypeDescriptor>(this);
      }

      public override ITypeDescriptor VisitScalarSubquery(ScalarSubqueryExpression e)
      {
        return NoType;
      }

      public override ITypeDescriptor VisitExists(ExistsExpression e)
      {
        return NoType;
      }

      public override ITypeDescriptor VisitIn(InExpression2 e)
      {
        return NoType;
      }

      public override ITypeDescriptor VisitJoin(JoinExpression e)
      {
        return NoType;
      }

      public override ITypeDescriptor VisitLike(LikeExpression e)
      {
        return e.Input().Accept<ITypeDescriptor>(this);
      }

      public override ITypeDescriptor VisitLimit(LimitExpression e)
      {
        return e.Argument().Accept<ITypeDescriptor>(this);
      }

      /// <summary>
      /// Typed by its sole item only when the list holds exactly one; an empty or longer list gives
      /// null.
      /// </summary>
      public override ITypeDescriptor VisitSingleElementList(SingleElementListExpression e)
      {
        if (e.Items.Count == 1)
        {
          return e.Items[0].Expression.Accept<ITypeDescriptor>(this);
        }
        return NoType;
      }

      public override ITypeDescriptor VisitInvoke(InvokeExpression e)
      {
        return e.Argument.Accept<ITypeDescriptor>(this);
      }

      public override ITypeDescriptor VisitDateTimeLiteral(DateTimeLiteral e)
      {
        return e;
      }

      public override ITypeDescriptor VisitReference(ReferenceExpression e)
      {
        return e.Argument.Accept<ITypeDescriptor>(this);
      }

      public override ITypeDescriptor VisitParameterPlaceholder(ParameterPlaceholder e)
      {
        return NoType;
      }

      public override ITypeDescriptor VisitParameterReference(ParameterReferenceExpression e)
      {
        return e;
      }

      public override ITypeDescriptor VisitProject(ProjectExpression e)
      {
        return e.Projection.Accept<ITypeDescriptor>(this);
      }

      public override ITypeDescriptor VisitPropertyReference(PropertyExpression e)
      {
        return e;
      }

      public override ITypeDescriptor VisitProperty(PropertyExpression2 e)
      {
        return e.Target.Expression.Accept<ITypeDescriptor>(this);
      }

      public override ITypeDescriptor VisitMemberAccess(MemberAccessExpression e)
      {
        return e.Argument.Accept<ITypeDescriptor>(this);
      }

      public override ITypeDescriptor VisitConvert(ConvertExpression e)
      {
        return e.Argument.Accept<ITypeDescriptor>(this);
      }

      public override ITypeDescriptor VisitDefault(DefaultExpression e)
      {
        return NoType;
      }

      /// <summary>
      /// Columns() is called twice, once to count and once to take the first; a scan with one
      /// column is typed by that column, and any other count gives null.
      /// </summary>
      public override ITypeDescriptor VisitScan(ScanExpression e)
      {
        if (e.Columns().Count() == 1)
        {
          return e.Columns().First().Accept<ITypeDescriptor>(this);
        }
        return NoType;
      }

      public override ITypeDescriptor VisitSkip(SkipExpression e)
      {
        return e.Input().Expression.Accept<ITypeDescriptor>(this);
      }

      public override ITypeDescriptor VisitSort(SortExpression e)
      {
        return NoType;
      }

      public override ITypeDescriptor VisitUnaryWrapper(UnaryWrapperExpression e)
      {
        return e.Argument.Accept<ITypeDescriptor>(this);
      }

      public override ITypeDescriptor VisitResult(ResultExpression e)
      {
        return e.Expression.Accept<ITypeDescriptor>(this);
      }

      public override ITypeDescriptor VisitTableReference(TableReference e)
      {
        return NoType;
      }

      public override ITypeDescriptor VisitSqlFunctionCall(SqlFunctionCall e)
      {
        return NoType;
      }

      public override ITypeDescriptor VisitInList(InExpression e)
      {
        return NoType;
      }

      /// <summary>
      /// Follows only the skip clause of the node.
      /// </summary>
      public override ITypeDescriptor VisitSkipTake(SkipTakeExpression e)
      {
        return e.SkipClause().Accept<ITypeDescriptor>(this);
      }

      /// <summary>
      /// Null stands for no type found; every untyped case of this visitor returns it.
      /// </summary>
      private ITypeDescriptor NoType
      {
        get { return null; }
      }
    }
  }
}
