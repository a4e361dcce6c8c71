using System;
using System.Collections.Generic;

namespace Devart.Common.Entity
{
  internal delegate SqlFragment TranslationHandler(TranslationContext sqlgen, FunctionCall e);

  /// <summary>
  /// Writes a function call through the maps of the engine's translator: an unsupported name
  /// throws, a predicate or translator handler writes the call, a simple name renames it, a
  /// difference unit computes it from julianday, and any other call is written as it stands.
  /// </summary>
  internal abstract class FunctionTranslatorBase
  {
    private TranslationContext context;

    protected FunctionTranslatorBase(TranslationContext context)
    {
      this.context = context;
    }

    protected abstract Dictionary<string, string> SimpleFunctionMap { get; }

    protected abstract Dictionary<string, TranslationHandler> TranslatorMap { get; }

    protected abstract Dictionary<string, TranslationHandler> PredicateMap { get; }

    protected abstract Dictionary<string, string> AggregateMap { get; }

    protected abstract List<string> DiffUnitNameList { get; }

    protected abstract List<string> UnsupportedNameList { get; }

    public SqlFragment Translate(FunctionCall e)
    {
      if (UnsupportedNameList.Contains(e.Name))
        throw new NotSupportedException(string.Format("The function '{0}' is not supported by SQLite.", e.Name));
      TranslationHandler handler;
      if (PredicateMap.TryGetValue(e.Name, out handler) || TranslatorMap.TryGetValue(e.Name, out handler))
        return handler(context, e);
      string name;
      if (SimpleFunctionMap.TryGetValue(e.Name, out name))
        return WriteCall(name, false, e.Arguments);
      if (DiffUnitNameList.Contains(e.Name))
        return TranslateDiff(e);
      return WriteCall(e.Name, false, e.Arguments);
    }

    public bool IsPredicate(DbExpression e)
    {
      FunctionCall call = e as FunctionCall;
      return call != null && PredicateMap.ContainsKey(call.Name);
    }

    public SqlFragment TranslateAggregate(ProjectionItem aggregate)
    {
      string name;
      if (!AggregateMap.TryGetValue(aggregate.FunctionName, out name))
        name = aggregate.FunctionName;
      return WriteCall(name, aggregate.Distinct, aggregate.Arguments);
    }

    private SqlFragment WriteCall(string name, bool distinct, List<DbExpression> arguments)
    {
      SqlStringBuilder builder = CreateBuilder(context).Append(name).Append(distinct ? "(DISTINCT " : "(");
      for (int i = 0; i < arguments.Count; i++)
      {
        if (i > 0)
          builder.Append(SqlSyntax.Instance.ParameterSeparator);
        AppendExpression(arguments[i], context, builder);
      }
      return builder.Append(")");
    }

    /// <summary>
    /// DiffHours(a, b) is the number of whole hours from a to b; the day fraction is rounded to
    /// three places first, so that an exact hour is not cut to the one below.
    /// </summary>
    private SqlFragment TranslateDiff(FunctionCall e)
    {
      string factor;
      switch (e.Name.Substring("Diff".Length))
      {
        case "Hours":
          factor = "24";
          break;
        case "Minutes":
          factor = "1440";
          break;
        case "Seconds":
          factor = "86400";
          break;
        case "Milliseconds":
          factor = "86400000";
          break;
        case "Microseconds":
          factor = "86400000000";
          break;
        default:
          factor = "86400000000000";
          break;
      }
      SqlStringBuilder builder = CreateBuilder(context).Append("CAST(ROUND((julianday(");
      AppendExpression(e.Arguments[1], context, builder);
      builder.Append(") - julianday(");
      AppendExpression(e.Arguments[0], context, builder);
      return builder.Append(")) * ").Append(factor).Append(", 3) AS INTEGER)");
    }

    protected static SqlStringBuilder CreateBuilder(TranslationContext sqlgen)
    {
      return new SqlStringBuilder();
    }

    protected static void AppendExpression(DbExpression expression, TranslationContext sqlgen, SqlStringBuilder builder)
    {
      builder.Append(sqlgen.Translate(expression));
    }

    protected static SqlFragment TranslateLike(TranslationContext sqlgen, FunctionCall e)
    {
      SqlStringBuilder builder = CreateBuilder(sqlgen).Append("(");
      AppendExpression(e.Arguments[0], sqlgen, builder);
      builder.Append(" LIKE ");
      AppendExpression(e.Arguments[1], sqlgen, builder);
      return builder.Append(")");
    }
  }
}
