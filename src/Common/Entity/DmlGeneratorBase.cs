/*
 * Writes the SQL for one row's insert, update or delete from a modification command tree, followed
 * by a select that reads back store-generated values. Generate writes each value as a parameter
 * when given a command, or as a literal otherwise, and records the SQL it wrote for each column in
 * the statement context. The subclass finishes through WriteStatement, which can call
 * WriteReturningSelect to match the row by those recorded values. Subclasses supply quoting,
 * parameters, the identity function and the optional features; the global alias makes
 * TableExpressionBase mean ScanExpression across the project.
 */
global using TableExpressionBase = Devart.Common.Entity.ScanExpression;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace Devart.Common.Entity
{
  /// <summary>
  /// One statement's state: whether values go in as parameters (for commands) or as literals (for
  /// script text), the command that takes the parameters, and the SQL of each value written for a
  /// column, which the returning select matches the row by.
  /// </summary>
  internal class DmlStatementContext
  {
    /// <summary>
    /// Maps a column name to the SQL written for its value; a later write for the same column
    /// replaces the earlier one.
    /// </summary>
    private Dictionary<string, string> memberValues = new Dictionary<string, string>();

    public DmlStatementContext(StringBuilder builder, ModificationCommandTree tree, bool useParameters)
    {
      UseParameters = useParameters;
    }

    public bool UseParameters { get; private set; }

    public DbCommand Command { get; set; }

    public Dictionary<string, string> MemberValues
    {
      get { return memberValues; }
    }
  }

  /// <summary>
  /// Writes INSERT, UPDATE and DELETE of one row, each followed by the select that reads back the
  /// values the store generated.
  /// </summary>
  internal abstract class DmlGeneratorBase
  {
    private EntityProviderContext context;

    protected DmlGeneratorBase(EntityProviderContext context)
    {
      this.context = context;
    }

    public EntityProviderContext GetContext()
    {
      return context;
    }

    internal abstract string QuoteIdentifier(string name);

    internal abstract DbParameterBase CreateParameter();

    protected abstract TableExpressionBase CreateTableDefinition();

    protected abstract DmlStatementContext CreateStatementContext(StringBuilder builder, ModificationCommandTree tree, bool useParameters);

    protected abstract string GetIdentityFunction(PrimitiveTypeKind typeKind);

    protected abstract void WriteStatement(StringBuilder builder, ModificationCommandTree tree, DmlStatementContext context, DbExpression returning);

    /// <summary>
    /// Optional features, off unless a subclass overrides them.
    /// </summary>
    protected virtual bool SupportsMultiRowInsert() => false;

    protected virtual bool SupportsDefaultValues() => false;

    protected virtual bool SupportsReturningIdentity() => false;

    protected virtual List<KeyValuePair<string, string>> GetChangeCountColumns(ModificationCommandTree tree, DmlStatementContext context)
    {
      return new List<KeyValuePair<string, string>>();
    }

    protected virtual bool WriteDefaultValuesInsert(InsertCommandTree tree, DbCommand command, DmlStatementContext context, StringBuilder builder)
    {
      return false;
    }

    /// <summary>
    /// Parses by name, so Int32 becomes DbType.Int32; Default, the kind of non-primitive values,
    /// becomes DbType.Object.
    /// </summary>
    internal static DbType GetDbType(PrimitiveTypeKind typeKind)
    {
      return typeKind == PrimitiveTypeKind.Default ? DbType.Object : (DbType)Enum.Parse(typeof(DbType), typeKind.ToString());
    }

    /// <summary>
    /// The statement's text; with a command its values go in as the command's parameters, without
    /// one as literals.
    /// </summary>
    public string Generate(ModificationCommandTree tree, DbCommand command)
    {
      StringBuilder builder = new StringBuilder();
      // Values become parameters exactly when a command is given.
      DmlStatementContext context = CreateStatementContext(builder, tree, command != null);
      context.Command = command;
      string table = QuoteIdentifier(tree.Table.TableName());
      if (tree is InsertCommandTree)
      {
        builder.Append("INSERT INTO ").Append(table);
        // With no set clauses, a subclass that supports a default-values insert and writes one
        // supplies the text through the command rather than through builder.
        if (tree.SetClauses.Count == 0 && SupportsDefaultValues() && WriteDefaultValuesInsert((InsertCommandTree)tree, command, context, builder))
          return command.CommandText;
        // The column list and the value list come from the same clause order, so each value lines
        // up with its column.
        builder.Append(" (").Append(string.Join(", ", tree.SetClauses.Select(clause => QuoteIdentifier(clause.Key)))).Append(") VALUES (");
        builder.Append(string.Join(", ", tree.SetClauses.Select(clause => WriteValue(clause.Key, clause.Value, context)))).Append(")");
      }
      else if (tree is UpdateCommandTree)
      {
        builder.Append("UPDATE ").Append(table).Append(" SET ");
        builder.Append(string.Join(", ", tree.SetClauses.Select(clause => QuoteIdentifier(clause.Key) + " = " + WriteValue(clause.Key, clause.Value, context))));
        // Writing the predicate through WriteExpression records any key equality, such as Id =
        // @p1, in MemberValues for the returning select.
        builder.Append(" WHERE ").Append(WriteExpression(tree.Predicate, context));
      }
      else
      {
        builder.Append("DELETE FROM ").Append(table).Append(" WHERE ").Append(WriteExpression(tree.Predicate, context));
      }
      // The subclass closes the statement, and returning is passed as given, null included.
      WriteStatement(builder, tree, context, tree.Returning());
      return builder.ToString();
    }

    /// <summary>
    /// SELECT the returned columns of the row that the statement changed: every change-count
    /// condition holds, and each key equals the value written for it or, when the store generated
    /// it, the identity function.
    /// </summary>
    protected void WriteReturningSelect(StringBuilder builder, ModificationCommandTree tree, DmlStatementContext context, DbExpression returning)
    {
      if (returning == null)
        return;
      // The select is a second statement in the same text, after a semicolon.
      builder.Append("; SELECT ");
      builder.Append(string.Join(", ", ((SingleElementListExpression)returning).Items.Select(item => QuoteIdentifier(((PropertyExpression)item.Expression).PropertyName))));
      builder.Append(" FROM ").Append(QuoteIdentifier(tree.Table.TableName())).Append(" WHERE ");
      // Change-count conditions come first, each written as column = value.
      List<string> conditions = GetChangeCountColumns(tree, context).Select(pair => pair.Key + " = " + pair.Value).ToList();
      foreach (PropertyExpression key in tree.KeyColumns)
      {
        string value;
        // Inserting melon writes only Name and Count, so Id is not in MemberValues and is matched
        // against the identity function's SQL instead.
        if (!context.MemberValues.TryGetValue(key.PropertyName, out value))
          value = GetIdentityFunction(key.PrimitiveTypeKind);
        conditions.Add(QuoteIdentifier(key.PropertyName) + " = " + value);
      }
      builder.Append(string.Join(" AND ", conditions));
    }

    private string WriteValue(string column, DbExpression value, DmlStatementContext context)
    {
      string sql = WriteExpression(value, context);
      // Recorded so WriteReturningSelect can match the row by the same SQL.
      context.MemberValues[column] = sql;
      return sql;
    }

    private string WriteExpression(DbExpression e, DmlStatementContext context)
    {
      switch (e.ExpressionKind)
      {
        case DbExpressionKind.Property:
          return QuoteIdentifier(((PropertyExpression)e).PropertyName);
        case DbExpressionKind.Null:
          return "NULL";
        case DbExpressionKind.Constant:
          ConstantLiteral constant = (ConstantLiteral)e;
          // Without parameters, the constant is written inline as a literal.
          if (!context.UseParameters)
            return TranslationContext.FormatLiteral(constant.Value);
          DbParameterBase parameter = CreateParameter();
          // Names run p0, p1 and so on from the command's current parameter count, so they follow
          // the order in which values are written.
          parameter.ParameterName = "p" + context.Command.Parameters.Count;
          parameter.DbType = GetDbType(constant.PrimitiveTypeKind);
          parameter.Value = constant.Value;
          context.Command.Parameters.Add(parameter);
          return "@" + parameter.ParameterName;
        case DbExpressionKind.IsNull:
          return "(" + WriteExpression(((IsNullExpression)e).Argument, context) + " IS NULL)";
        case DbExpressionKind.Not:
          return "NOT (" + WriteExpression(((NotExpression)e).Argument, context) + ")";
        case DbExpressionKind.And:
        case DbExpressionKind.Or:
          List<DbExpression> operands = ((CompositeExpression)e).Expressions;
          // Only the first two operands are written, which is all that a binary And or Or carries
          // when built by Convert.
          return "(" + WriteExpression(operands[0], context) + (e.IsKind(DbExpressionKind.And) ? " AND " : " OR ") + WriteExpression(operands[1], context) + ")";
        case DbExpressionKind.Equals:
          List<DbExpression> sides = ((CompositeExpression)e).Expressions;
          PropertyExpression column = sides[0] as PropertyExpression;
          // With a column on the left, the right side goes through WriteValue, so the column's
          // value is recorded for the key match.
          return "(" + WriteExpression(sides[0], context) + " = " + (column != null ? WriteValue(column.PropertyName, sides[1], context) : WriteExpression(sides[1], context)) + ")";
      }
      // Any other node, such as a function call, cannot be written in a modification statement and
      // throws.
      throw new NotSupportedException(string.Format("The expression kind '{0}' is not supported in a modification statement.", e.ExpressionKind));
    }
  }
}
