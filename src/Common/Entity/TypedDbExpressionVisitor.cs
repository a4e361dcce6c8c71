using System;

namespace Devart.Common.Entity
{
  /// <summary>
  /// One Visit per node class, each forwarding to the hook that names what the node stands for;
  /// every hook defaults to VisitUnsupported.
  /// </summary>
  internal abstract class TypedDbExpressionVisitor<R>
  {
    public virtual R Visit(ConstantExpression e) { return VisitConstant(e); }
    public virtual R Visit(JoinExpression2 e) { return VisitNavigation(e); }
    public virtual R Visit(CompositeExpression e) { return VisitComposite(e); }
    public virtual R Visit(CaseExpression e) { return VisitCase(e); }
    public virtual R Visit(CastExpression e) { return VisitCast(e); }
    public virtual R Visit(ParameterExpression e) { return VisitParameter(e); }
    public virtual R Visit(ConstantLiteral e) { return VisitConstantLiteral(e); }
    public virtual R Visit(EntitySetExpression e) { return VisitEntitySet(e); }
    public virtual R Visit(NotExpression e) { return VisitNot(e); }
    public virtual R Visit(IsNullExpression e) { return VisitIsNull(e); }
    public virtual R Visit(NegateExpression e) { return VisitNegate(e); }
    public virtual R Visit(CastWrapperExpression e) { return VisitCastWrapper(e); }
    public virtual R Visit(GroupingExpression e) { return VisitGrouping(e); }
    public virtual R Visit(FilterExpression e) { return VisitFilter(e); }
    public virtual R Visit(FunctionCall e) { return VisitTypeDescriptor(e); }
    public virtual R Visit(GroupByExpression e) { return VisitGroupBy(e); }
    public virtual R Visit(WrapperExpression e) { return VisitWrapper(e); }
    public virtual R Visit(ScalarSubqueryExpression e) { return VisitScalarSubquery(e); }
    public virtual R Visit(ExistsExpression e) { return VisitExists(e); }
    public virtual R Visit(InExpression2 e) { return VisitIn(e); }
    public virtual R Visit(JoinExpression e) { return VisitJoin(e); }
    public virtual R Visit(LikeExpression e) { return VisitNested(e); }
    public virtual R Visit(LimitExpression e) { return VisitCollection(e); }
    public virtual R Visit(SingleElementListExpression e) { return VisitSingleElementList(e); }
    public virtual R Visit(InvokeExpression e) { return VisitInvoke(e); }
    public virtual R Visit(DateTimeLiteral e) { return VisitDateTimeLiteral(e); }
    public virtual R Visit(ReferenceExpression e) { return VisitReference(e); }
    public virtual R Visit(ParameterPlaceholder e) { return VisitParameterPlaceholder(e); }
    public virtual R Visit(ParameterReferenceExpression e) { return VisitStringLiteral(e); }
    public virtual R Visit(ProjectExpression e) { return VisitProject(e); }
    public virtual R Visit(PropertyExpression e) { return VisitValueLiteral(e); }
    public virtual R Visit(PropertyExpression2 e) { return VisitProperty(e); }
    public virtual R Visit(MemberAccessExpression e) { return VisitMemberAccess(e); }
    public virtual R Visit(ConvertExpression e) { return VisitConvert(e); }
    public virtual R Visit(DefaultExpression e) { return VisitDefault(e); }
    public virtual R Visit(ScanExpression e) { return VisitColumnList(e); }
    public virtual R Visit(SkipExpression e) { return VisitValueSet(e); }
    public virtual R Visit(SortExpression e) { return VisitSort(e); }
    public virtual R Visit(UnaryWrapperExpression e) { return VisitUnaryWrapper(e); }
    public virtual R Visit(ResultExpression e) { return VisitResult(e); }
    public virtual R Visit(TableReference e) { return VisitTableReference(e); }
    public virtual R Visit(SqlFunctionCall e) { return VisitSqlFunctionCall(e); }
    public virtual R Visit(InExpression e) { return VisitSqliteFunction(e); }
    public virtual R Visit(SkipTakeExpression e) { return VisitSelect(e); }

    public virtual R VisitConstant(ConstantExpression e) { return VisitUnsupported(e); }
    public virtual R VisitNavigation(JoinExpression2 e) { return VisitUnsupported(e); }
    public virtual R VisitComposite(CompositeExpression e) { return VisitUnsupported(e); }
    public virtual R VisitCase(CaseExpression e) { return VisitUnsupported(e); }
    public virtual R VisitCast(CastExpression e) { return VisitUnsupported(e); }
    public virtual R VisitParameter(ParameterExpression e) { return VisitUnsupported(e); }
    public virtual R VisitConstantLiteral(ConstantLiteral e) { return VisitUnsupported(e); }
    public virtual R VisitEntitySet(EntitySetExpression e) { return VisitUnsupported(e); }
    public virtual R VisitNot(NotExpression e) { return VisitUnsupported(e); }
    public virtual R VisitIsNull(IsNullExpression e) { return VisitUnsupported(e); }
    public virtual R VisitNegate(NegateExpression e) { return VisitUnsupported(e); }
    public virtual R VisitCastWrapper(CastWrapperExpression e) { return VisitUnsupported(e); }
    public virtual R VisitGrouping(GroupingExpression e) { return VisitUnsupported(e); }
    public virtual R VisitFilter(FilterExpression e) { return VisitUnsupported(e); }
    public virtual R VisitTypeDescriptor(FunctionCall e) { return VisitUnsupported(e); }
    public virtual R VisitGroupBy(GroupByExpression e) { return VisitUnsupported(e); }
    public virtual R VisitWrapper(WrapperExpression e) { return VisitUnsupported(e); }
    public virtual R VisitScalarSubquery(ScalarSubqueryExpression e) { return VisitUnsupported(e); }
    public virtual R VisitExists(ExistsExpression e) { return VisitUnsupported(e); }
    public virtual R VisitIn(InExpression2 e) { return VisitUnsupported(e); }
    public virtual R VisitJoin(JoinExpression e) { return VisitUnsupported(e); }
    public virtual R VisitNested(LikeExpression e) { return VisitUnsupported(e); }
    public virtual R VisitCollection(LimitExpression e) { return VisitUnsupported(e); }
    public virtual R VisitSingleElementList(SingleElementListExpression e) { return VisitUnsupported(e); }
    public virtual R VisitInvoke(InvokeExpression e) { return VisitUnsupported(e); }
    public virtual R VisitDateTimeLiteral(DateTimeLiteral e) { return VisitUnsupported(e); }
    public virtual R VisitReference(ReferenceExpression e) { return VisitUnsupported(e); }
    public virtual R VisitParameterPlaceholder(ParameterPlaceholder e) { return VisitUnsupported(e); }
    public virtual R VisitStringLiteral(ParameterReferenceExpression e) { return VisitUnsupported(e); }
    public virtual R VisitProject(ProjectExpression e) { return VisitUnsupported(e); }
    public virtual R VisitValueLiteral(PropertyExpression e) { return VisitUnsupported(e); }
    public virtual R VisitProperty(PropertyExpression2 e) { return VisitUnsupported(e); }
    public virtual R VisitMemberAccess(MemberAccessExpression e) { return VisitUnsupported(e); }
    public virtual R VisitConvert(ConvertExpression e) { return VisitUnsupported(e); }
    public virtual R VisitDefault(DefaultExpression e) { return VisitUnsupported(e); }
    public virtual R VisitColumnList(ScanExpression e) { return VisitUnsupported(e); }
    public virtual R VisitValueSet(SkipExpression e) { return VisitUnsupported(e); }
    public virtual R VisitSort(SortExpression e) { return VisitUnsupported(e); }
    public virtual R VisitUnaryWrapper(UnaryWrapperExpression e) { return VisitUnsupported(e); }
    public virtual R VisitResult(ResultExpression e) { return VisitUnsupported(e); }
    public virtual R VisitTableReference(TableReference e) { return VisitUnsupported(e); }
    public virtual R VisitSqlFunctionCall(SqlFunctionCall e) { return VisitUnsupported(e); }
    public virtual R VisitSqliteFunction(InExpression e) { return VisitUnsupported(e); }
    public virtual R VisitSelect(SkipTakeExpression e) { return VisitUnsupported(e); }
    public virtual R VisitLambda(LambdaExpression e) { return VisitUnsupported(e); }

    public virtual R VisitFunctionCall(FunctionCall e)
    {
      return Visit(e);
    }

    public virtual R VisitUnsupported(DbExpression e)
    {
      throw new NotSupportedException(string.Format("The expression '{0}' is not supported.", e.GetType().Name));
    }
  }

  internal abstract class DbExpressionVisitor : TypedDbExpressionVisitor<object>
  {
  }

  internal abstract class DbExpressionRewriter : TypedDbExpressionVisitor<DbExpression>
  {
  }
}
