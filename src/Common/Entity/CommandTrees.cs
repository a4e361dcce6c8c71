/*
 * Turns Entity Framework 6 command trees into the provider's own expression nodes. A
 * CommandTreeSource wraps the EF tree, and an adapter subclass builds a CommandTreeBase from it on
 * each GetCommandTree call. AdaptedCommandTree converts a query tree's root with Convert, which
 * recurses through every child and maps each EF expression kind to a matching node; any other tree
 * goes to AdaptModification. Kinds with no mapping end in a NotSupportedException, so a query
 * fails to translate as a whole rather than in part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ef = System.Data.Entity.Core.Common.CommandTrees;
using Edm = System.Data.Entity.Core.Metadata.Edm;

namespace Devart.Common.Entity
{
  internal class CommandTreeSource
  {
    private Ef.DbCommandTree tree;

    public CommandTreeSource(Ef.DbCommandTree tree)
    {
      this.tree = tree;
    }

    public Ef.DbCommandTree GetTree()
    {
      return tree;
    }
  }

  internal abstract class CommandTreeBase
  {
  }

  internal abstract class CommandTreeAdapterBase
  {
    private CommandTreeSource source;

    protected CommandTreeAdapterBase(CommandTreeSource source)
    {
      this.source = source;
    }

    public CommandTreeSource GetSource()
    {
      return source;
    }

    /// <summary>
    /// Calls the subclass each time, so every call builds a new tree.
    /// </summary>
    public CommandTreeBase GetCommandTree()
    {
      return CreateCommandTree();
    }

    protected abstract CommandTreeBase CreateCommandTree();
  }

  /// <summary>
  /// EF6's command tree converted into the provider's nodes: the query of a query tree.
  /// </summary>
  internal partial class AdaptedCommandTree : CommandTreeBase
  {
    private DbExpression query;

    public AdaptedCommandTree(CommandTreeSource source)
    {
      // Only query trees fill query; for any other tree it stays null.
      Ef.DbQueryCommandTree queryTree = source.GetTree() as Ef.DbQueryCommandTree;
      if (queryTree != null)
        query = Convert(queryTree.Query);
      else
        AdaptModification(source.GetTree());
    }

    partial void AdaptModification(Ef.DbCommandTree tree);

    public DbExpression GetQuery()
    {
      return query;
    }

    /// <summary>
    /// Casts EF's enum by number, which holds because the provider's PrimitiveTypeKind gives Binary
    /// through DateTimeOffset the same values 0 to 14. Anything that is not a primitive type, such
    /// as a row or entity type, gives Default.
    /// </summary>
    internal static PrimitiveTypeKind GetTypeKind(Edm.TypeUsage type)
    {
      Edm.PrimitiveType primitiveType = type.EdmType as Edm.PrimitiveType;
      return primitiveType == null ? PrimitiveTypeKind.Default : (PrimitiveTypeKind)primitiveType.PrimitiveTypeKind;
    }

    /// <summary>
    /// Prefers the set's Table property; a set that is not an EntitySet, or one with an empty
    /// Table, falls back to the set's name.
    /// </summary>
    internal static string GetTableName(Edm.EntitySetBase entitySet)
    {
      Edm.EntitySet set = entitySet as Edm.EntitySet;
      return set != null && !string.IsNullOrEmpty(set.Table) ? set.Table : entitySet.Name;
    }

    /// <summary>
    /// Pairs the converted input with the variable name that expressions below it use to refer to
    /// its rows.
    /// </summary>
    private ColumnReference Input(Ef.DbExpressionBinding binding)
    {
      return new ColumnReference(Convert(binding.Expression), binding.VariableName);
    }

    private List<SortKey> SortKeys(IList<Ef.DbSortClause> clauses)
    {
      return clauses.Select(clause => new SortKey(Convert(clause.Expression), clause.Ascending)).ToList();
    }

    private List<DbExpression> Convert(IEnumerable<Ef.DbExpression> expressions)
    {
      return expressions.Select(Convert).ToList();
    }

    /// <summary>
    /// Maps by member name, not by number, so an EF kind whose name is absent from the provider's
    /// enum throws from Enum.Parse; InnerJoin maps to InnerJoin and CrossApply to CrossApply.
    /// </summary>
    private static DbExpressionKind Kind(Ef.DbExpressionKind kind)
    {
      return (DbExpressionKind)Enum.Parse(typeof(DbExpressionKind), kind.ToString());
    }

    internal DbExpression Convert(Ef.DbExpression e)
    {
      switch (e.ExpressionKind)
      {
        case Ef.DbExpressionKind.Scan:
          Ef.DbScanExpression scanExpression = (Ef.DbScanExpression)e;
          ScanExpression scan = new ScanExpression(GetTableName(scanExpression.Target));
          // One column per member of the scanned set's element type, each tagged with its
          // primitive kind.
          foreach (Edm.EdmMember column in scanExpression.Target.ElementType.Members)
          {
            scan.AddColumn(column.Name).PrimitiveTypeKind = GetTypeKind(column.TypeUsage);
          }
          return scan;
        case Ef.DbExpressionKind.Filter:
          Ef.DbFilterExpression filter = (Ef.DbFilterExpression)e;
          return new FilterExpression(Input(filter.Input), Convert(filter.Predicate));
        case Ef.DbExpressionKind.Project:
          Ef.DbProjectExpression project = (Ef.DbProjectExpression)e;
          return new ProjectExpression(Input(project.Input), Convert(project.Projection));
        case Ef.DbExpressionKind.Distinct:
          // A distinct is kept only over a projection, by flagging that projection; any other
          // argument breaks out to the NotSupportedException.
          ProjectExpression distinct = Convert(((Ef.DbDistinctExpression)e).Argument) as ProjectExpression;
          if (distinct == null)
            break;
          distinct.Distinct = true;
          return distinct;
        case Ef.DbExpressionKind.Sort:
          Ef.DbSortExpression sort = (Ef.DbSortExpression)e;
          return new SortExpression(Input(sort.Input), SortKeys(sort.SortOrder));
        case Ef.DbExpressionKind.Skip:
          Ef.DbSkipExpression skip = (Ef.DbSkipExpression)e;
          // EF's skip carries its own sort order, which is converted along with it.
          return new SkipExpression(Input(skip.Input), SortKeys(skip.SortOrder), Convert(skip.Count));
        case Ef.DbExpressionKind.Limit:
          Ef.DbLimitExpression limit = (Ef.DbLimitExpression)e;
          // Unlike the other inputs, a limit's argument is converted directly, with no variable
          // binding.
          return new LimitExpression(Convert(limit.Argument), Convert(limit.Limit), limit.WithTies);
        case Ef.DbExpressionKind.GroupBy:
          Ef.DbGroupByExpression groupBy = (Ef.DbGroupByExpression)e;
          // The result rows list the keys first and then the aggregates, so key i takes property
          // i's name and aggregate i takes property Keys.Count + i; with one key and two
          // aggregates, the aggregates are named by properties 1 and 2.
          Edm.RowType row = (Edm.RowType)((Edm.CollectionType)groupBy.ResultType.EdmType).TypeUsage.EdmType;
          List<ColumnReference> keys = new List<ColumnReference>();
          List<ProjectionItem> aggregates = new List<ProjectionItem>();
          for (int i = 0; i < groupBy.Keys.Count; i++)
          {
            keys.Add(new ColumnReference(Convert(groupBy.Keys[i]), row.Properties[i].Name));
          }
          for (int i = 0; i < groupBy.Aggregates.Count; i++)
          {
            Ef.DbFunctionAggregate aggregate = groupBy.Aggregates[i] as Ef.DbFunctionAggregate;
            // Only function aggregates map; a group aggregate throws here.
            if (aggregate == null)
              throw new NotSupportedException("Only function aggregates are supported.");
            aggregates.Add(new ProjectionItem(row.Properties[groupBy.Keys.Count + i].Name, aggregate.Function.Name, Convert(aggregate.Arguments), aggregate.Distinct));
          }
          // The input keeps both the row variable name and the group variable name, since keys and
          // aggregates may refer to either.
          InputSource input = new InputSource(Convert(groupBy.Input.Expression), groupBy.Input.VariableName, groupBy.Input.GroupVariableName);
          return new GroupByExpression(input, keys, aggregates);
        case Ef.DbExpressionKind.InnerJoin:
        case Ef.DbExpressionKind.LeftOuterJoin:
        case Ef.DbExpressionKind.FullOuterJoin:
          Ef.DbJoinExpression join = (Ef.DbJoinExpression)e;
          return new JoinExpression(Kind(e.ExpressionKind), Input(join.Left), Input(join.Right), Convert(join.JoinCondition));
        case Ef.DbExpressionKind.CrossJoin:
          Ef.DbCrossJoinExpression crossJoin = (Ef.DbCrossJoinExpression)e;
          // Only a join of exactly two inputs is handled; three or more break out to the
          // NotSupportedException.
          if (crossJoin.Inputs.Count != 2)
            break;
          // A cross join has no condition, so null is passed for it.
          return new JoinExpression(DbExpressionKind.CrossJoin, Input(crossJoin.Inputs[0]), Input(crossJoin.Inputs[1]), null);
        case Ef.DbExpressionKind.CrossApply:
        case Ef.DbExpressionKind.OuterApply:
          Ef.DbApplyExpression apply = (Ef.DbApplyExpression)e;
          return new ApplyExpression(Kind(e.ExpressionKind), Input(apply.Input), Input(apply.Apply));
        case Ef.DbExpressionKind.Property:
          Ef.DbPropertyExpression property = (Ef.DbPropertyExpression)e;
          return new PropertyExpression(property.Property.Name, Convert(property.Instance), GetTypeKind(property.ResultType));
        case Ef.DbExpressionKind.VariableReference:
          return new TableReference(((Ef.DbVariableReferenceExpression)e).VariableName);
        case Ef.DbExpressionKind.Constant:
          object value = ((Ef.DbConstantExpression)e).Value;
          // DateTime constants get their own literal node; every other value keeps its primitive
          // kind for typing later.
          return value is DateTime ? new DateTimeLiteral(value) : new ConstantLiteral(value, GetTypeKind(e.ResultType));
        case Ef.DbExpressionKind.Null:
          return new ConstantExpression(DbExpressionKind.Null);
        case Ef.DbExpressionKind.ParameterReference:
          return new ParameterReferenceExpression(((Ef.DbParameterReferenceExpression)e).ParameterName, GetTypeKind(e.ResultType));
        case Ef.DbExpressionKind.Equals:
        case Ef.DbExpressionKind.NotEquals:
        case Ef.DbExpressionKind.LessThan:
        case Ef.DbExpressionKind.LessThanOrEquals:
        case Ef.DbExpressionKind.GreaterThan:
        case Ef.DbExpressionKind.GreaterThanOrEquals:
        case Ef.DbExpressionKind.And:
        case Ef.DbExpressionKind.Or:
          Ef.DbBinaryExpression binary = (Ef.DbBinaryExpression)e;
          // Comparisons and AND/OR become a composite of exactly two operands, left then right.
          return new CompositeExpression(Kind(e.ExpressionKind), new List<DbExpression> { Convert(binary.Left), Convert(binary.Right) });
        case Ef.DbExpressionKind.Plus:
        case Ef.DbExpressionKind.Minus:
        case Ef.DbExpressionKind.Multiply:
        case Ef.DbExpressionKind.Divide:
        case Ef.DbExpressionKind.Modulo:
          // Arithmetic keeps every argument in EF's order.
          return new CompositeExpression(Kind(e.ExpressionKind), Convert(((Ef.DbArithmeticExpression)e).Arguments));
        case Ef.DbExpressionKind.UnaryMinus:
          return new NegateExpression(Convert(((Ef.DbArithmeticExpression)e).Arguments[0]));
        case Ef.DbExpressionKind.Not:
          return new NotExpression(Convert(((Ef.DbNotExpression)e).Argument));
        case Ef.DbExpressionKind.IsNull:
          return new IsNullExpression(Convert(((Ef.DbIsNullExpression)e).Argument));
        case Ef.DbExpressionKind.IsEmpty:
          // IsEmpty becomes NOT EXISTS over the converted argument.
          return new NotExpression(new ExistsExpression(Convert(((Ef.DbIsEmptyExpression)e).Argument)));
        case Ef.DbExpressionKind.Element:
          return new ScalarSubqueryExpression(Convert(((Ef.DbElementExpression)e).Argument));
        case Ef.DbExpressionKind.Case:
          Ef.DbCaseExpression caseExpression = (Ef.DbCaseExpression)e;
          return new CaseExpression(Convert(caseExpression.When), Convert(caseExpression.Then), Convert(caseExpression.Else));
        case Ef.DbExpressionKind.Cast:
          return new CastExpression(Convert(((Ef.DbCastExpression)e).Argument), GetTypeKind(e.ResultType));
        case Ef.DbExpressionKind.Like:
          Ef.DbLikeExpression like = (Ef.DbLikeExpression)e;
          // An EF escape that is a null expression becomes a null escape rather than a null node.
          return LikeExpression.Create(Convert(like.Argument), Convert(like.Pattern), like.Escape.ExpressionKind == Ef.DbExpressionKind.Null ? null : Convert(like.Escape));
        case Ef.DbExpressionKind.In:
          Ef.DbInExpression inExpression = (Ef.DbInExpression)e;
          return new InExpression(Convert(inExpression.Item), Convert(inExpression.List));
        case Ef.DbExpressionKind.Function:
          Ef.DbFunctionExpression function = (Ef.DbFunctionExpression)e;
          return new FunctionCall(function.Function.Name, Convert(function.Arguments), GetTypeKind(e.ResultType));
        case Ef.DbExpressionKind.NewInstance:
          Ef.DbNewInstanceExpression newInstance = (Ef.DbNewInstanceExpression)e;
          // A one-element collection becomes a single-element list: an argument that already
          // converts to one is reused, and anything else is wrapped as a column named X.
          if (e.ResultType.EdmType is Edm.CollectionType && newInstance.Arguments.Count == 1)
          {
            DbExpression element = Convert(newInstance.Arguments[0]);
            return element as SingleElementListExpression ?? new SingleElementListExpression(new List<ColumnReference> { new ColumnReference(element, "X") });
          }
          // Otherwise only row constructors are handled; each argument is named by the row
          // property at the same position.
          Edm.RowType rowType = e.ResultType.EdmType as Edm.RowType;
          if (rowType == null)
            break;
          List<ColumnReference> items = new List<ColumnReference>();
          for (int i = 0; i < newInstance.Arguments.Count; i++)
          {
            items.Add(new ColumnReference(Convert(newInstance.Arguments[i]), rowType.Properties[i].Name));
          }
          return new SingleElementListExpression(items);
      }
      // Reached by every unmapped kind and by every break above.
      throw new NotSupportedException(string.Format("The expression kind '{0}' is not supported by SQLite.", e.ExpressionKind));
    }
  }
}
