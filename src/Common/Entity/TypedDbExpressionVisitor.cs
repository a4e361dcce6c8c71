/*
 * Routes each node class to a hook named for its meaning, not for its class, so several classes
 * with similar names reach different hooks. The type argument R is what each visit returns:
 * SqlFragment in the translation code, object in DbExpressionVisitor and DbExpression in
 * DbExpressionRewriter. A subclass overrides only the hooks it handles; every other node ends in
 * VisitUnsupported.
 */
using System;

namespace Devart.Common.Entity
{
  /// <summary>
  /// One Visit per node class, each forwarding to the hook that names what the node stands for;
  /// every hook defaults to VisitUnsupported.
  /// </summary>
  internal abstract class TypedDbExpressionVisitor<R>
  {
    /// <summary>
    /// These overloads only forward, so behaviour belongs in the hooks. Overriding the hooks keeps
    /// VisitFunctionCall and any other caller of Visit consistent.
    /// </summary>
    public virtual R Visit(ConstantExpression e) => VisitConstant(e);
    public virtual R Visit(ApplyExpression e) => VisitApply(e);
    public virtual R Visit(CompositeExpression e) => VisitComposite(e);
    public virtual R Visit(CaseExpression e) => VisitCase(e);
    public virtual R Visit(CastExpression e) => VisitCast(e);
    public virtual R Visit(ParameterExpression e) => VisitParameter(e);
    public virtual R Visit(ConstantLiteral e) => VisitConstantLiteral(e);
    public virtual R Visit(EntitySetExpression e) => VisitEntitySet(e);
    public virtual R Visit(NotExpression e) => VisitNot(e);
    public virtual R Visit(IsNullExpression e) => VisitIsNull(e);
    public virtual R Visit(NegateExpression e) => VisitNegate(e);
    public virtual R Visit(CastWrapperExpression e) => VisitCastWrapper(e);
    public virtual R Visit(GroupingExpression e) => VisitGrouping(e);
    public virtual R Visit(FilterExpression e) => VisitFilter(e);
    public virtual R Visit(FunctionCall e) => VisitFunction(e);
    public virtual R Visit(GroupByExpression e) => VisitGroupBy(e);
    public virtual R Visit(WrapperExpression e) => VisitWrapper(e);
    public virtual R Visit(ScalarSubqueryExpression e) => VisitScalarSubquery(e);
    public virtual R Visit(ExistsExpression e) => VisitExists(e);
    /// <summary>
    /// InExpression2 reaches VisitIn, while InExpression below reaches VisitInList; a subclass must
    /// override the hook that the overload actually calls.
    /// </summary>
    public virtual R Visit(InExpression2 e) => VisitIn(e);
    public virtual R Visit(JoinExpression e) => VisitJoin(e);
    public virtual R Visit(LikeExpression e) => VisitLike(e);
    public virtual R Visit(LimitExpression e) => VisitLimit(e);
    public virtual R Visit(SingleElementListExpression e) => VisitSingleElementList(e);
    public virtual R Visit(InvokeExpression e) => VisitInvoke(e);
    public virtual R Visit(DateTimeLiteral e) => VisitDateTimeLiteral(e);
    public virtual R Visit(ReferenceExpression e) => VisitReference(e);
    public virtual R Visit(ParameterPlaceholder e) => VisitParameterPlaceholder(e);
    public virtual R Visit(ParameterReferenceExpression e) => VisitParameterReference(e);
    public virtual R Visit(ProjectExpression e) => VisitProject(e);
    /// <summary>
    /// PropertyExpression reaches VisitPropertyReference, while PropertyExpression2 reaches
    /// VisitProperty.
    /// </summary>
    public virtual R Visit(PropertyExpression e) => VisitPropertyReference(e);
    public virtual R Visit(PropertyExpression2 e) => VisitProperty(e);
    public virtual R Visit(MemberAccessExpression e) => VisitMemberAccess(e);
    public virtual R Visit(ConvertExpression e) => VisitConvert(e);
    public virtual R Visit(DefaultExpression e) => VisitDefault(e);
    public virtual R Visit(ScanExpression e) => VisitScan(e);
    public virtual R Visit(SkipExpression e) => VisitSkip(e);
    public virtual R Visit(SortExpression e) => VisitSort(e);
    public virtual R Visit(UnaryWrapperExpression e) => VisitUnaryWrapper(e);
    public virtual R Visit(ResultExpression e) => VisitResult(e);
    public virtual R Visit(TableReference e) => VisitTableReference(e);
    public virtual R Visit(SqlFunctionCall e) => VisitSqlFunctionCall(e);
    public virtual R Visit(InExpression e) => VisitInList(e);
    public virtual R Visit(SkipTakeExpression e) => VisitSkipTake(e);

    /// <summary>
    /// Hooks default to the same failing path, so a node this visitor does not handle fails at once
    /// instead of producing a partial result.
    /// </summary>
    public virtual R VisitConstant(ConstantExpression e) => VisitUnsupported(e);
    public virtual R VisitApply(ApplyExpression e) => VisitUnsupported(e);
    public virtual R VisitComposite(CompositeExpression e) => VisitUnsupported(e);
    public virtual R VisitCase(CaseExpression e) => VisitUnsupported(e);
    public virtual R VisitCast(CastExpression e) => VisitUnsupported(e);
    public virtual R VisitParameter(ParameterExpression e) => VisitUnsupported(e);
    public virtual R VisitConstantLiteral(ConstantLiteral e) => VisitUnsupported(e);
    public virtual R VisitEntitySet(EntitySetExpression e) => VisitUnsupported(e);
    public virtual R VisitNot(NotExpression e) => VisitUnsupported(e);
    public virtual R VisitIsNull(IsNullExpression e) => VisitUnsupported(e);
    public virtual R VisitNegate(NegateExpression e) => VisitUnsupported(e);
    public virtual R VisitCastWrapper(CastWrapperExpression e) => VisitUnsupported(e);
    public virtual R VisitGrouping(GroupingExpression e) => VisitUnsupported(e);
    public virtual R VisitFilter(FilterExpression e) => VisitUnsupported(e);
    public virtual R VisitFunction(FunctionCall e) => VisitUnsupported(e);
    public virtual R VisitGroupBy(GroupByExpression e) => VisitUnsupported(e);
    public virtual R VisitWrapper(WrapperExpression e) => VisitUnsupported(e);
    public virtual R VisitScalarSubquery(ScalarSubqueryExpression e) => VisitUnsupported(e);
    public virtual R VisitExists(ExistsExpression e) => VisitUnsupported(e);
    public virtual R VisitIn(InExpression2 e) => VisitUnsupported(e);
    public virtual R VisitJoin(JoinExpression e) => VisitUnsupported(e);
    public virtual R VisitLike(LikeExpression e) => VisitUnsupported(e);
    public virtual R VisitLimit(LimitExpression e) => VisitUnsupported(e);
    public virtual R VisitSingleElementList(SingleElementListExpression e) => VisitUnsupported(e);
    public virtual R VisitInvoke(InvokeExpression e) => VisitUnsupported(e);
    public virtual R VisitDateTimeLiteral(DateTimeLiteral e) => VisitUnsupported(e);
    public virtual R VisitReference(ReferenceExpression e) => VisitUnsupported(e);
    public virtual R VisitParameterPlaceholder(ParameterPlaceholder e) => VisitUnsupported(e);
    public virtual R VisitParameterReference(ParameterReferenceExpression e) => VisitUnsupported(e);
    public virtual R VisitProject(ProjectExpression e) => VisitUnsupported(e);
    public virtual R VisitPropertyReference(PropertyExpression e) => VisitUnsupported(e);
    public virtual R VisitProperty(PropertyExpression2 e) => VisitUnsupported(e);
    public virtual R VisitMemberAccess(MemberAccessExpression e) => VisitUnsupported(e);
    public virtual R VisitConvert(ConvertExpression e) => VisitUnsupported(e);
    public virtual R VisitDefault(DefaultExpression e) => VisitUnsupported(e);
    public virtual R VisitScan(ScanExpression e) => VisitUnsupported(e);
    public virtual R VisitSkip(SkipExpression e) => VisitUnsupported(e);
    public virtual R VisitSort(SortExpression e) => VisitUnsupported(e);
    public virtual R VisitUnaryWrapper(UnaryWrapperExpression e) => VisitUnsupported(e);
    public virtual R VisitResult(ResultExpression e) => VisitUnsupported(e);
    public virtual R VisitTableReference(TableReference e) => VisitUnsupported(e);
    public virtual R VisitSqlFunctionCall(SqlFunctionCall e) => VisitUnsupported(e);
    public virtual R VisitInList(InExpression e) => VisitUnsupported(e);
    public virtual R VisitSkipTake(SkipTakeExpression e) => VisitUnsupported(e);
    public virtual R VisitLambda(LambdaExpression e) => VisitUnsupported(e);

    /// <summary>
    /// Goes through the FunctionCall overload and so ends in VisitFunction. Overriding that
    /// overload to call this method back would recurse without end.
    /// </summary>
    public virtual R VisitFunctionCall(FunctionCall e)
    {
      return Visit(e);
    }

    /// <summary>
    /// The message uses the runtime class name of the node, not the hook, which shows exactly which
    /// node had no handler.
    /// </summary>
    public virtual R VisitUnsupported(DbExpression e)
    {
      throw new NotSupportedException(string.Format("The expression '{0}' is not supported.", e.GetType().Name));
    }
  }

  /// <summary>
  /// A visitor whose result has no fixed type.
  /// </summary>
  internal abstract class DbExpressionVisitor : TypedDbExpressionVisitor<object>
  {
  }

  /// <summary>
  /// A visitor that returns a DbExpression for every node it visits.
  /// </summary>
  internal abstract class DbExpressionRewriter : TypedDbExpressionVisitor<DbExpression>
  {
  }
}
