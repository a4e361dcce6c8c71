/*
 * Translates query expression trees into SQLite SELECT statements, using one generator that is
 * created on first use from the registered SQLite schema. Skip and limit nodes both end up in a
 * single SQLiteLimitClause on the statement, and each keeps the part the other has already set, so
 * when they land on the same statement the clause carries both values. Apply joins are rejected,
 * casts get SQLite type names, and the writer, function mapper and function translator are SQLite
 * versions.
 */
using Devart.Common.Entity;
using System;

namespace Devart.Data.SQLite.Entity
{
  internal partial class SQLiteSqlGenerator : TranslationContext
  {
    public SQLiteSqlGenerator(EntityProviderContext context)
      : base(context)
    {
    }

    internal static SQLiteSqlGenerator GetInstance()
    {
      // Creates the generator on the first call and caches it in the static field; later calls
      // return the cached instance.
      return SQLiteSqlGenerator.instance ?? (SQLiteSqlGenerator.instance = new SQLiteSqlGenerator(Registry.Instance.GetSchema("SQLite")));
    }

    public override SqlFragment TranslateApply(ApplyExpression expression)
    {
      string applyName;
      // Both apply kinds end in NotSupportedException, while any other kind throws
      // ArgumentException.
      if (expression.ExpressionKind == DbExpressionKind.OuterApply)
      {
        applyName = "OUTER APPLY";
      }
      else
      {
        if (expression.ExpressionKind != DbExpressionKind.CrossApply)
          throw new ArgumentException(string.Format("Unexpected expression kind '{0}'", expression.ExpressionKind));
        applyName = "CROSS APPLY";
      }
      throw new NotSupportedException(string.Format("{0} is not supported by SQLite.", applyName));
    }

    public override SqlFragment TranslateLimit(LimitExpression expression)
    {
      SQLiteSelectStatement statement = (SQLiteSelectStatement) this.VisitExpressionEnsureSqlStatement(expression.Argument(), false);
      SqlSymbol fromSymbol;
      // When the statement cannot take a limit as it stands, it is wrapped in a new select aliased
      // "top".
      if (!this.IsCompatible(statement, expression.ExpressionKind))
      {
        statement = (SQLiteSelectStatement) this.CreateNewSelectStatement(statement, "top", expression.Argument(), out fromSymbol);
        this.AddFromSymbol(statement, "top", fromSymbol, false);
      }
      SQLiteLimitClause limitClause;
      // A new clause replaces the old one. For example, a statement with skip 10 and no limit,
      // given Limit 5, ends with skip 10 and limit 5.
      if (statement.LimitClause() == null)
        limitClause = new SQLiteLimitClause(null, base.Translate(expression.Limit()));
      else
        limitClause = new SQLiteLimitClause(statement.LimitClause().Skip(), base.Translate(expression.Limit()));
      statement.SetLimitClause(limitClause);
      return statement;
    }

    public override SqlFragment TranslateConstantLiteral(ConstantLiteral expression)
    {
      return base.TranslateConstant(expression);
    }

    public override SqlFragment TranslateSkip(SkipExpression expression)
    {
      SqlSymbol fromSymbol;
      // Builds the statement from the input under its variable name; fromSymbol is needed if sort
      // keys are added below.
      SQLiteSelectStatement statement = (SQLiteSelectStatement) this.VisitInputExpression(expression.Input().Expression, expression.Input().VariableName, expression.Input().Expression, out fromSymbol);
      if (!this.IsCompatible(statement, expression.ExpressionKind))
        statement = (SQLiteSelectStatement) this.CreateNewSelectStatement(statement, expression.Input().VariableName, expression.Input().Expression, out fromSymbol);
      // Sort keys are resolved with this statement on top of the stack and in a fresh symbol scope
      // that holds the input's name; both are undone afterwards so later translation sees the
      // earlier state.
      if (expression.SortKeys().Count > 0)
      {
        selectStatementStack.Push(statement);
        symbolTable.EnterScope();
        this.AddFromSymbol(statement, expression.Input().VariableName, fromSymbol);
        this.AddSortKeys(statement.OrderBy(), expression.SortKeys());
        symbolTable.ExitScope();
        selectStatementStack.Pop();
      }
      SQLiteLimitClause limitClause;
      // Mirrors TranslateLimit: the count becomes the skip, and any limit already on the statement
      // is kept.
      if (statement.LimitClause() == null)
        limitClause = new SQLiteLimitClause(base.Translate(expression.Count()), null);
      else
        limitClause = new SQLiteLimitClause(base.Translate(expression.Count()), statement.LimitClause().Limit());
      statement.SetLimitClause(limitClause);
      return statement;
    }

    protected override SqlSelectStatement CreateSelectStatement()
    {
      // TranslateLimit and TranslateSkip cast statements to SQLiteSelectStatement, which holds for
      // statements created here.
      return new SQLiteSelectStatement(this);
    }

    protected override void WriteCast(
      SqlStringBuilder builder,
      object value,
      ITypeDescriptor type)
    {
      // Kinds not listed in the switch leave typeName null.
      string typeName = null;
      switch (type.GetTypeKind())
      {
        case PrimitiveTypeKind.Binary:
          typeName = "blob";
          break;
        case PrimitiveTypeKind.String:
          typeName = "text";
          break;
        case PrimitiveTypeKind.DateTime:
          typeName = "datetime";
          break;
        case PrimitiveTypeKind.Single:
          typeName = "real";
          break;
        case PrimitiveTypeKind.Double:
          typeName = "double";
          break;
        case PrimitiveTypeKind.Decimal:
          typeName = "numeric";
          break;
        case PrimitiveTypeKind.Byte:
        case PrimitiveTypeKind.SByte:
          typeName = "TINYINT";
          break;
        case PrimitiveTypeKind.Int16:
          typeName = "smallint";
          break;
        case PrimitiveTypeKind.Int32:
          typeName = "int32";
          break;
        case PrimitiveTypeKind.Int64:
          typeName = "bigint";
          break;
        case PrimitiveTypeKind.Boolean:
          typeName = "boolean";
          break;
        case PrimitiveTypeKind.Guid:
          typeName = "guid";
          break;
      }
      // For example, Int32 writes " CAST(<constant> AS int32)", with WriteConstant rendering the
      // constant.
      builder.Append(" CAST(");
      this.WriteConstant(builder, value);
      builder.Append(" AS ");
      builder.Append(typeName);
      builder.Append(")");
    }

    protected override SqlWriterBase CreateSqlWriter()
    {
      return new SQLiteSqlWriter(this.GetProviderContext());
    }

    protected override FunctionMapperBase GetFunctionMapper()
    {
      // Returns a shared mapper instance, whereas CreateFunctionTranslator builds a new translator
      // tied to this generator on each call.
      return SQLiteFunctionMapper.Instance;
    }

    protected override FunctionTranslatorBase CreateFunctionTranslator()
    {
      return new SqliteFunctionTranslator(this);
    }

    internal SQLiteProviderContext GetProviderContext()
    {
      return (SQLiteProviderContext) this.GetContext();
    }
  }
}
