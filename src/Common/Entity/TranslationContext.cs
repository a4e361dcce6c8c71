/*
 * Builds one SQL SELECT text from a query tree. Generate resets the per-query state (alias names,
 * statement stack, symbol table, writer and function translator) under a lock on the instance,
 * translates the root into a statement and writes it. Filter, Project, Sort and GroupBy all start
 * in OpenInput, which may wrap the input through CreateNewSelectStatement, and end in CloseInput;
 * between the two, the input variable is bound in a fresh scope. Scalar nodes come back as text
 * fragments, and variables and properties are resolved to aliases through the symbol table.
 * Dialect subclasses supply the writer, the function translator, casts, and any APPLY, limit or
 * skip support.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Devart.Common.Entity
{
  /// <summary>
  /// Turns a query of the provider's nodes into one SELECT statement. A relational node joins the
  /// statement of its input while the clauses it fills are still free, and wraps it as a subquery
  /// otherwise.
  /// </summary>
  internal abstract class TranslationContext : TypedDbExpressionVisitor<SqlFragment>
  {
    private EntityProviderContext context;
    /// <summary>
    /// Holds every alias handed out during one Generate call. UniqueName keeps adding a number
    /// until a name is new to this set, so no two aliases in one statement clash.
    /// </summary>
    private HashSet<string> usedNames;
    /// <summary>
    /// Quote reads this writer, so Quote, and any translation that quotes a name, works only after
    /// Generate has set it.
    /// </summary>
    private StatementWriter writer;
    private FunctionTranslatorBase functionTranslator;
    /// <summary>
    /// OpenInput and VisitJoin push onto this stack and CloseInput pops, so its top is the
    /// innermost statement still being filled.
    /// </summary>
    protected Stack<SqlSelectStatement> selectStatementStack;
    /// <summary>
    /// Maps each input variable name to its SqlSymbol in nested scopes, so a variable bound for an
    /// inner statement stops resolving once that statement is closed.
    /// </summary>
    protected SqlSymbolTable symbolTable;

    protected TranslationContext(EntityProviderContext context)
    {
      this.context = context;
    }

    public EntityProviderContext GetContext()
    {
      return context;
    }

    /// <summary>
    /// Each call starts from fresh state, so alias numbering begins again for every query. The lock
    /// keeps two calls on the same instance from sharing that state midway.
    /// </summary>
    public string Generate(DbExpression query)
    {
      lock (this)
      {
        usedNames = new HashSet<string>();
        selectStatementStack = new Stack<SqlSelectStatement>();
        symbolTable = new SqlSymbolTable();
        writer = CreateSqlWriter();
        functionTranslator = CreateFunctionTranslator();
        // Even a bare scan or row at the root comes back as a full statement from
        // VisitExpressionEnsureSqlStatement before it is written.
        VisitExpressionEnsureSqlStatement(query, true).WriteSql(writer);
        return writer.ToString();
      }
    }

    public SqlFragment Translate(DbExpression expression)
    {
      return expression.Accept<SqlFragment>(this);
    }

    public string Quote(string name)
    {
      return writer.QuoteIdentifier(name);
    }

    /// <summary>
    /// The base translation of APPLY, limit and skip throws NotSupportedException naming the node
    /// kind, so a dialect that supports them must override these.
    /// </summary>
    public virtual SqlFragment TranslateApply(ApplyExpression expression)
    {
      throw new NotSupportedException(expression.ExpressionKind.ToString());
    }

    public virtual SqlFragment TranslateLimit(LimitExpression expression)
    {
      throw new NotSupportedException(expression.ExpressionKind.ToString());
    }

    public virtual SqlFragment TranslateSkip(SkipExpression expression)
    {
      throw new NotSupportedException(expression.ExpressionKind.ToString());
    }

    /// <summary>
    /// Kept apart from TranslateConstant so that a dialect can change ordinary literals without
    /// changing date-time literals, which VisitDateTimeLiteral sends straight to TranslateConstant.
    /// </summary>
    public virtual SqlFragment TranslateConstantLiteral(ConstantLiteral expression)
    {
      return TranslateConstant(expression);
    }

    public virtual SqlFragment TranslateConstant(ConstantLiteral expression)
    {
      SqlStringBuilder builder = new SqlStringBuilder();
      WriteConstant(builder, expression.Value);
      return builder;
    }

    /// <summary>
    /// Every statement this class creates comes from here, so a dialect can return its own
    /// SqlSelectStatement subclass.
    /// </summary>
    protected virtual SqlSelectStatement CreateSelectStatement()
    {
      return new SqlSelectStatement();
    }

    /// <summary>
    /// VisitCast passes the operand already translated, and the cast node itself as the target
    /// type.
    /// </summary>
    protected abstract void WriteCast(SqlStringBuilder builder, object value, ITypeDescriptor type);

    protected abstract SqlWriterBase CreateSqlWriter();

    protected abstract FunctionMapperBase GetFunctionMapper();

    protected abstract FunctionTranslatorBase CreateFunctionTranslator();

    /// <summary>
    /// A fragment is written as it is; a value as a SQL literal.
    /// </summary>
    protected void WriteConstant(SqlStringBuilder builder, object value)
    {
      builder.Append(value is SqlFragment ? value : FormatLiteral(value));
    }

    /// <summary>
    /// Examples: the text O'Brien becomes 'O''Brien'; true becomes 1, which the bool check produces
    /// before the fallback could give True; bytes 10 and 27 become X'0A1B'. A Guid is written in
    /// upper case. The F digits drop trailing zeros of the fraction. Numbers use the invariant
    /// culture, so 1.5 keeps its dot.
    /// </summary>
    internal static string FormatLiteral(object value)
    {
      if (value == null)
        return "NULL";
      if (value is string)
        return "'" + ((string)value).Replace("'", "''") + "'";
      if (value is bool)
        return (bool)value ? "1" : "0";
      if (value is DateTime)
        return "'" + ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture) + "'";
      if (value is Guid)
        return "'" + ((Guid)value).ToString().ToUpperInvariant() + "'";
      if (value is byte[])
        return "X'" + Convert.ToHexString((byte[])value) + "'";
      return Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Tells whether a clause of this kind can be added to the statement without changing the
    /// meaning of its existing clauses. Plain means no select list and no GROUP BY yet. Project
    /// needs only plain. Filter also needs no limit, because WHERE would run before the limit.
    /// Limit needs no row limit yet. Every other kind, such as Sort, GroupBy or Skip, also needs an
    /// empty ORDER BY.
    /// </summary>
    protected bool IsCompatible(SqlSelectStatement statement, DbExpressionKind kind)
    {
      bool plain = statement.Select().IsEmpty && statement.GroupBy().IsEmpty;
      switch (kind)
      {
        case DbExpressionKind.Project:
          return plain;
        case DbExpressionKind.Filter:
          return plain && !statement.HasLimit();
        case DbExpressionKind.Limit:
          return !statement.HasRowLimit();
        default:
          return plain && !statement.HasLimit() && statement.OrderBy().IsEmpty;
      }
    }

    /// <summary>
    /// Project, Filter, GroupBy and Sort already return a statement. Any other node is treated as
    /// an input named c in its own scope; for example, a scan of T gives a statement whose FROM is
    /// T AS c, or T AS c1 if c is already taken.
    /// </summary>
    protected SqlSelectStatement VisitExpressionEnsureSqlStatement(DbExpression expression, bool addDefaultColumns)
    {
      switch (expression.ExpressionKind)
      {
        case DbExpressionKind.Project:
        case DbExpressionKind.Filter:
        case DbExpressionKind.GroupBy:
        case DbExpressionKind.Sort:
          return (SqlSelectStatement)Translate(expression);
      }
      SqlSymbol fromSymbol;
      symbolTable.EnterScope();
      SqlSelectStatement result = VisitInputExpression(expression, "c", expression, out fromSymbol);
      AddFromSymbol(result, "c", fromSymbol);
      symbolTable.ExitScope();
      return result;
    }

    /// <summary>
    /// A fragment that is not a statement, such as a quoted table name, becomes the FROM of a new
    /// empty statement. AddFromSymbol adds the alias later. A statement keeps its existing
    /// from-symbol; otherwise a new symbol is made, and it lists the columns only when the input is
    /// a scan.
    /// </summary>
    protected SqlSelectStatement VisitInputExpression(DbExpression inputExpression, string inputVarName, DbExpression inputVarType, out SqlSymbol fromSymbol)
    {
      SqlFragment fragment = Translate(inputExpression);
      SqlSelectStatement result = fragment as SqlSelectStatement;
      if (result == null)
      {
        result = CreateSelectStatement();
        result.From().Append(fragment);
      }
      fromSymbol = result.FromSymbol ?? CreateSymbol(inputVarName, inputVarType);
      return result;
    }

    /// <summary>
    /// Makes the old statement a subquery of a new one. A join's columns are listed under new
    /// names, so that columns of the same name in two inputs stay apart.
    /// </summary>
    protected SqlSelectStatement CreateNewSelectStatement(SqlSelectStatement oldStatement, string inputVarName, DbExpression inputVarType, out SqlSymbol fromSymbol)
    {
      fromSymbol = new SqlSymbol(UniqueName(inputVarName));
      if (!oldStatement.Select().IsEmpty)
        fromSymbol.Columns = oldStatement.OutputColumns.ToList();
      else if (oldStatement.FromSymbol != null && oldStatement.FromSymbol.Children.Count > 0)
        ListJoinColumns(oldStatement, oldStatement.FromSymbol, fromSymbol, fromSymbol.Name);
      else if (oldStatement.FromSymbol != null)
        fromSymbol.Columns = oldStatement.FromSymbol.Columns;
      SqlSelectStatement result = CreateSelectStatement();
      result.From().Append("(").Append(oldStatement).Append(")");
      return result;
    }

    /// <summary>
    /// Example: a join of a with columns Id and Name and b with column Id gets the select items
    /// a.Id AS C1, a.Name AS C2 and b.Id AS C3. Each copied child symbol carries the new alias and
    /// maps its original columns to these C names in Renames. Numbering follows
    /// OutputColumns.Count, so it runs on across all children, and nested joins are walked first.
    /// </summary>
    private void ListJoinColumns(SqlSelectStatement statement, SqlSymbol source, SqlSymbol target, string alias)
    {
      foreach (KeyValuePair<string, SqlSymbol> child in source.Children)
      {
        SqlSymbol copy = new SqlSymbol(alias);
        target.Children[child.Key] = copy;
        ListJoinColumns(statement, child.Value, copy, alias);
        foreach (string column in child.Value.Columns)
        {
          string name = "C" + (statement.OutputColumns.Count + 1);
          AppendSelectItem(statement, new SqlStringBuilder().Append(child.Value).Append(".").Append(Quote(child.Value.GetColumnName(column))), name);
          copy.Columns.Add(column);
          copy.Renames[column] = name;
        }
      }
    }

    /// <summary>
    /// The two-argument form always binds the variable in the current scope.
    /// </summary>
    protected void AddFromSymbol(SqlSelectStatement selectStatement, string inputVarName, SqlSymbol fromSymbol)
    {
      AddFromSymbol(selectStatement, inputVarName, fromSymbol, true);
    }

    /// <summary>
    /// Only the first symbol given to a statement becomes its FROM alias. A statement that already
    /// has one, such as a join whose symbol VisitJoin set, keeps it, and the variable is bound
    /// without a second AS.
    /// </summary>
    protected void AddFromSymbol(SqlSelectStatement selectStatement, string inputVarName, SqlSymbol fromSymbol, bool addToSymbolTable)
    {
      if (selectStatement.FromSymbol == null)
      {
        selectStatement.From().Append(" AS ").Append(fromSymbol);
        selectStatement.FromSymbol = fromSymbol;
      }
      if (addToSymbolTable)
        symbolTable.Add(inputVarName, fromSymbol);
    }

    /// <summary>
    /// New keys are appended after any existing ones, separated by commas, giving for example a.X
    /// ASC, b.Y DESC.
    /// </summary>
    protected void AddSortKeys(SqlStringBuilder orderBy, IList<SortKey> sortKeys)
    {
      foreach (SortKey key in sortKeys)
      {
        if (!orderBy.IsEmpty)
          orderBy.Append(", ");
        orderBy.Append(Translate(key.Expression)).Append(key.Ascending ? " ASC" : " DESC");
      }
    }

    /// <summary>
    /// Only a scan knows its columns at this point; for any other input the symbol starts with an
    /// empty column list.
    /// </summary>
    private SqlSymbol CreateSymbol(string name, DbExpression type)
    {
      SqlSymbol symbol = new SqlSymbol(UniqueName(name));
      ScanExpression scan = type as ScanExpression;
      if (scan != null)
        symbol.Columns = scan.Columns().Select(column => column.PropertyName).ToList();
      return symbol;
    }

    /// <summary>
    /// HashSet.Add returns false for a name already taken. For example, with c and c1 taken, asking
    /// for c tries c1 and then returns c2.
    /// </summary>
    private string UniqueName(string name)
    {
      string result = name;
      for (int i = 1; !usedNames.Add(result); i++)
      {
        result = name + i;
      }
      return result;
    }

    /// <summary>
    /// Keeps the select text and OutputColumns in step: the n-th item is aliased with the n-th
    /// output name, and CreateNewSelectStatement later uses that list as the outer column list.
    /// </summary>
    private void AppendSelectItem(SqlSelectStatement statement, SqlFragment value, string name)
    {
      if (!statement.Select().IsEmpty)
        statement.Select().Append(", ");
      statement.Select().Append(value).Append(" AS ").Append(Quote(name));
      statement.OutputColumns.Add(name);
    }

    private SqlSelectStatement AppendRow(SqlSelectStatement statement, SingleElementListExpression row)
    {
      foreach (ColumnReference item in row.Items)
      {
        AppendSelectItem(statement, Translate(item.Expression), item.VariableName);
      }
      return statement;
    }

    /// <summary>
    /// This is the shared start of Filter, Project, Sort and GroupBy. Each call must be paired with
    /// CloseInput, which closes the scope and pops the stack in reverse order.
    /// </summary>
    private SqlSelectStatement OpenInput(ColumnReference input, DbExpressionKind kind, bool distinct)
    {
      SqlSymbol fromSymbol;
      SqlSelectStatement result = VisitInputExpression(input.Expression, input.VariableName, input.Expression, out fromSymbol);
      // For example, a Sort over a Project is wrapped because the Project's select list is already
      // set, while a Filter over a Sort without a limit goes into the same statement. DISTINCT
      // over a statement that has a limit is also wrapped, so that the limit applies first.
      if (!IsCompatible(result, kind) || (distinct && result.HasLimit()))
        result = CreateNewSelectStatement(result, input.VariableName, input.Expression, out fromSymbol);
      selectStatementStack.Push(result);
      symbolTable.EnterScope();
      AddFromSymbol(result, input.VariableName, fromSymbol);
      return result;
    }

    private SqlSelectStatement CloseInput(SqlSelectStatement statement)
    {
      symbolTable.ExitScope();
      selectStatementStack.Pop();
      return statement;
    }

    public override SqlFragment VisitScan(ScanExpression e)
    {
      return new SqlStringBuilder().Append(Quote(e.TableName()));
    }

    /// <summary>
    /// A second filter on the same statement is combined with AND, so the WHERE becomes, for
    /// example, (p) AND (q).
    /// </summary>
    public override SqlFragment VisitFilter(FilterExpression e)
    {
      SqlSelectStatement result = OpenInput(e.Input, DbExpressionKind.Filter, false);
      if (!result.Where().IsEmpty)
        result.Where().Append(" AND ");
      result.Where().Append(Translate(e.Predicate));
      return CloseInput(result);
    }

    public override SqlFragment VisitProject(ProjectExpression e)
    {
      SingleElementListExpression row = e.Projection as SingleElementListExpression;
      if (row == null)
        throw new NotSupportedException("A projection must be a row.");
      // Distinct is passed to OpenInput so that a statement with a limit is wrapped before
      // DISTINCT is set on it.
      SqlSelectStatement result = AppendRow(OpenInput(e.Input, DbExpressionKind.Project, e.Distinct), row);
      result.IsDistinct = e.Distinct;
      return CloseInput(result);
    }

    /// <summary>
    /// A row that stands as an input is a one-row select without FROM.
    /// </summary>
    public override SqlFragment VisitSingleElementList(SingleElementListExpression e)
    {
      return AppendRow(CreateSelectStatement(), e);
    }

    public override SqlFragment VisitSort(SortExpression e)
    {
      SqlSelectStatement result = OpenInput(e.Input, DbExpressionKind.Sort, false);
      AddSortKeys(result.OrderBy(), e.SortKeys);
      return CloseInput(result);
    }

    /// <summary>
    /// The group variable is bound to the input's symbol, so aggregates reach the input's columns
    /// through either name. Each key goes both into GROUP BY and, under its variable name, into the
    /// select list, so the keys come before the aggregates in the output columns.
    /// </summary>
    public override SqlFragment VisitGroupBy(GroupByExpression e)
    {
      SqlSelectStatement result = OpenInput(e.Source, DbExpressionKind.GroupBy, false);
      symbolTable.Add(e.Source.GroupVariableName, result.FromSymbol);
      foreach (ColumnReference key in e.GroupKeys)
      {
        SqlFragment value = Translate(key.Expression);
        if (!result.GroupBy().IsEmpty)
          result.GroupBy().Append(", ");
        result.GroupBy().Append(value);
        AppendSelectItem(result, value, key.VariableName);
      }
      foreach (ProjectionItem aggregate in e.Aggregates)
      {
        AppendSelectItem(result, functionTranslator.TranslateAggregate(aggregate), aggregate.Name);
      }
      return CloseInput(result);
    }

    /// <summary>
    /// Both inputs share one FROM. The join symbol's children map each input variable to that
    /// input's symbol. Any kind not listed becomes CROSS JOIN. The ON condition is translated after
    /// both inputs are bound in this scope, so it can refer to either one.
    /// </summary>
    public override SqlFragment VisitJoin(JoinExpression e)
    {
      SqlSelectStatement result = CreateSelectStatement();
      SqlSymbol joinSymbol = new SqlSymbol(UniqueName("Join"));
      selectStatementStack.Push(result);
      symbolTable.EnterScope();
      AddJoinInput(result, joinSymbol, e.Left);
      switch (e.ExpressionKind)
      {
        case DbExpressionKind.InnerJoin:
          result.From().Append(" INNER JOIN ");
          break;
        case DbExpressionKind.LeftOuterJoin:
          result.From().Append(" LEFT OUTER JOIN ");
          break;
        case DbExpressionKind.FullOuterJoin:
          result.From().Append(" FULL OUTER JOIN ");
          break;
        default:
          result.From().Append(" CROSS JOIN ");
          break;
      }
      AddJoinInput(result, joinSymbol, e.Right);
      if (e.Condition != null)
        result.From().Append(" ON ").Append(Translate(e.Condition));
      // Set after both inputs have been added, so that a later AddFromSymbol appends no AS alias
      // for the join as a whole.
      result.FromSymbol = joinSymbol;
      return CloseInput(result);
    }

    private void AddJoinInput(SqlSelectStatement result, SqlSymbol joinSymbol, ColumnReference input)
    {
      SqlFragment fragment = Translate(input.Expression);
      SqlSelectStatement statement = fragment as SqlSelectStatement;
      SqlSymbol symbol;
      // A nested join that is still a bare FROM, with no select list, grouping, limit, order or
      // where, is spliced into this FROM and keeps its symbol, so a chain of joins becomes one
      // flat FROM clause.
      if (statement != null && statement.FromSymbol != null && statement.FromSymbol.Children.Count > 0 && IsCompatible(statement, DbExpressionKind.Skip) && statement.Where().IsEmpty)
      {
        result.From().Append(statement.From());
        symbol = statement.FromSymbol;
      }
      else
      {
        if (statement == null)
        {
          result.From().Append(fragment);
          symbol = CreateSymbol(input.VariableName, input.Expression);
        }
        else
        {
          // Any other statement is placed in parentheses as a subquery under a fresh alias.
          result.From().Append(CreateNewSelectStatement(statement, input.VariableName, input.Expression, out symbol).From());
        }
        result.From().Append(" AS ").Append(symbol);
      }
      // The input is recorded as a child of the join symbol so that a property on the join
      // variable can reach it.
      symbolTable.Add(input.VariableName, symbol);
      joinSymbol.Children[input.VariableName] = symbol;
    }

    public override SqlFragment VisitApply(ApplyExpression e)
    {
      return TranslateApply(e);
    }

    public override SqlFragment VisitLimit(LimitExpression e)
    {
      return TranslateLimit(e);
    }

    public override SqlFragment VisitSkip(SkipExpression e)
    {
      return TranslateSkip(e);
    }

    /// <summary>
    /// Returns the bound symbol itself as the fragment. An unbound name throws
    /// InvalidOperationException.
    /// </summary>
    public override SqlFragment VisitTableReference(TableReference e)
    {
      SqlSymbol symbol = symbolTable.Lookup(e.GetName());
      if (symbol == null)
        throw new InvalidOperationException(string.Format("The variable '{0}' is not in scope.", e.GetName()));
      return symbol;
    }

    /// <summary>
    /// On a join symbol, a property that names an input returns that input's symbol, so j.a.Id
    /// resolves in two steps. Otherwise the result is the alias, a dot and the quoted column name.
    /// </summary>
    public override SqlFragment VisitPropertyReference(PropertyExpression e)
    {
      SqlSymbol symbol = Translate(e.Instance) as SqlSymbol;
      if (symbol == null)
        throw new NotSupportedException(string.Format("The property '{0}' is not of a table or a join.", e.PropertyName));
      SqlSymbol child;
      if (symbol.Children.TryGetValue(e.PropertyName, out child))
        return child;
      return new SqlStringBuilder().Append(symbol).Append(".").Append(Quote(symbol.GetColumnName(e.PropertyName)));
    }

    public override SqlFragment VisitConstant(ConstantExpression e)
    {
      return new SqlStringBuilder().Append("NULL");
    }

    public override SqlFragment VisitConstantLiteral(ConstantLiteral e)
    {
      return TranslateConstantLiteral(e);
    }

    public override SqlFragment VisitDateTimeLiteral(DateTimeLiteral e)
    {
      return TranslateConstant(e);
    }

    public override SqlFragment VisitParameterReference(ParameterReferenceExpression e)
    {
      return new SqlStringBuilder().Append("@" + e.ParameterName);
    }

    /// <summary>
    /// EF6 compares a Boolean store function with true; a predicate such as MATCH stands alone, so
    /// the comparison is dropped.
    /// </summary>
    public override SqlFragment VisitComposite(CompositeExpression e)
    {
      // The shortcut applies only to Equals whose first operand is a predicate function and whose
      // last operand is the literal true.
      ConstantLiteral right = e.Expressions[e.Expressions.Count - 1] as ConstantLiteral;
      if (e.ExpressionKind == DbExpressionKind.Equals && functionTranslator.IsPredicate(e.Expressions[0]) && right != null && true.Equals(right.Value))
        return Translate(e.Expressions[0]);
      string op;
      switch (e.ExpressionKind)
      {
        case DbExpressionKind.Equals:
          op = " = ";
          break;
        case DbExpressionKind.NotEquals:
          op = " <> ";
          break;
        case DbExpressionKind.LessThan:
          op = " < ";
          break;
        case DbExpressionKind.LessThanOrEquals:
          op = " <= ";
          break;
        case DbExpressionKind.GreaterThan:
          op = " > ";
          break;
        case DbExpressionKind.GreaterThanOrEquals:
          op = " >= ";
          break;
        case DbExpressionKind.And:
          op = " AND ";
          break;
        case DbExpressionKind.Or:
          op = " OR ";
          break;
        case DbExpressionKind.Plus:
          op = " + ";
          break;
        case DbExpressionKind.Minus:
          op = " - ";
          break;
        case DbExpressionKind.Multiply:
          op = " * ";
          break;
        case DbExpressionKind.Divide:
          op = " / ";
          break;
        case DbExpressionKind.Modulo:
          op = " % ";
          break;
        default:
          return VisitUnsupported(e);
      }
      // All operands go inside one pair of parentheses joined by the operator, for example (a AND
      // b AND c). A kind not listed above throws in VisitUnsupported.
      SqlStringBuilder builder = new SqlStringBuilder().Append("(");
      for (int i = 0; i < e.Expressions.Count; i++)
      {
        builder.Append(i > 0 ? op : "").Append(Translate(e.Expressions[i]));
      }
      return builder.Append(")");
    }

    public override SqlFragment VisitNot(NotExpression e)
    {
      return new SqlStringBuilder().Append("NOT (").Append(Translate(e.Argument)).Append(")");
    }

    public override SqlFragment VisitIsNull(IsNullExpression e)
    {
      return new SqlStringBuilder().Append("(").Append(Translate(e.Argument)).Append(" IS NULL)");
    }

    public override SqlFragment VisitNegate(NegateExpression e)
    {
      return new SqlStringBuilder().Append("(-").Append(Translate(e.Argument)).Append(")");
    }

    public override SqlFragment VisitExists(ExistsExpression e)
    {
      // The argument is turned into a full statement in its own scope, even when it is a bare
      // scan.
      return new SqlStringBuilder().Append("EXISTS (").Append(VisitExpressionEnsureSqlStatement(e.Argument, false)).Append(")");
    }

    public override SqlFragment VisitScalarSubquery(ScalarSubqueryExpression e)
    {
      return new SqlStringBuilder().Append("(").Append(VisitExpressionEnsureSqlStatement(e.Argument, false)).Append(")");
    }

    public override SqlFragment VisitCase(CaseExpression e)
    {
      SqlStringBuilder builder = new SqlStringBuilder().Append("CASE");
      // WHEN and THEN items are paired by index. Without ELSE, a row that matches no branch gives
      // NULL.
      for (int i = 0; i < e.WhenExpressions.Count; i++)
      {
        builder.Append(" WHEN ").Append(Translate(e.WhenExpressions[i])).Append(" THEN ").Append(Translate(e.ThenExpressions[i]));
      }
      if (e.ElseExpression != null)
        builder.Append(" ELSE ").Append(Translate(e.ElseExpression));
      return builder.Append(" END");
    }

    public override SqlFragment VisitCast(CastExpression e)
    {
      SqlStringBuilder builder = new SqlStringBuilder();
      WriteCast(builder, Translate(e.Operand), e);
      return builder;
    }

    public override SqlFragment VisitLike(LikeExpression e)
    {
      // Gives, for example, (x NOT LIKE p ESCAPE e), with the ESCAPE part only when an escape is
      // present.
      SqlStringBuilder builder = new SqlStringBuilder().Append("(").Append(Translate(e.Input()));
      builder.Append(e.IsNegated() ? " NOT LIKE " : " LIKE ").Append(Translate(e.Pattern()));
      if (e.Escape() != null)
        builder.Append(" ESCAPE ").Append(Translate(e.Escape()));
      return builder.Append(")");
    }

    public override SqlFragment VisitInList(InExpression e)
    {
      // Gives, for example, (x IN (a, b)).
      SqlStringBuilder builder = new SqlStringBuilder().Append("(").Append(Translate(e.Argument())).Append(" IN (");
      for (int i = 0; i < e.Items().Count; i++)
      {
        builder.Append(i > 0 ? ", " : "").Append(Translate(e.Items()[i]));
      }
      return builder.Append("))");
    }

    public override SqlFragment VisitFunction(FunctionCall e)
    {
      return functionTranslator.Translate(e);
    }
  }
}
