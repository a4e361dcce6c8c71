/*
 * Translates canonical function calls into SQLite SQL text. A static constructor fills shared
 * lookup tables once per application domain: plain renames, per-function translation handlers,
 * predicate handlers, aggregate renames and date-difference unit names, and the protected
 * overrides hand those tables to FunctionTranslatorBase. Each handler gets the translation context
 * and the call, starts a builder with CreateBuilder, appends fixed SQL and the arguments rendered
 * by AppendExpression, and returns the builder as the fragment.
 */
using System.Collections.Generic;
using Devart.Common.Entity;

namespace Devart.Data.SQLite.Entity
{
  internal class SqliteFunctionTranslator : FunctionTranslatorBase
  {
    /// <summary>
    /// The tables are static, so every translator instance shares them; they are filled only in the
    /// static constructor.
    /// </summary>
    private static Dictionary<string, string> simpleFunctionNames;
    private static Dictionary<string, TranslationHandler> functionTranslators;
    private static Dictionary<string, TranslationHandler> predicateTranslators;
    private static Dictionary<string, string> aggregateNames;
    private static List<string> diffFunctionNames;
    private static List<string> unsupportedNames;

    internal SqliteFunctionTranslator(SQLiteSqlGenerator generator)
      : base(generator)
    {
    }

    /// <summary>
    /// Dictionary.Add throws on a duplicate key, so registering a name twice here would make the
    /// type's initialization fail and the translator unusable.
    /// </summary>
    static SqliteFunctionTranslator()
    {
      simpleFunctionNames = new Dictionary<string, string>();

      functionTranslators = new Dictionary<string, TranslationHandler>();

      predicateTranslators = new Dictionary<string, TranslationHandler>();

      aggregateNames = new Dictionary<string, string>();

      diffFunctionNames = new List<string>();

      // No names are added to this list, so it stays empty.
      unsupportedNames = new List<string>();


      // SQLite specific BigCount function: 'COUNT' instead of 'COUNT_BIG'
      aggregateNames.Add("BigCount", "count");

      // SQLite specific functions
      simpleFunctionNames.Add("ToLower", "ToLower");
      simpleFunctionNames.Add("ToUpper", "ToUpper");
      // Substring maps to SQLite's substr; TruncateTime, registered further down in the same
      // table, maps to date, which keeps only the date part, e.g. '2020-03-05 14:30:00' gives
      // '2020-03-05'.
      simpleFunctionNames.Add("Substring", "substr");

      functionTranslators.Add("CurrentDateTime", TryTranslateCurrentDateTime);
      functionTranslators.Add("CurrentUtcDateTime", TryTranslateCurrentUtcDateTime);
      functionTranslators.Add("Concat", TryTranslateConcat);
      functionTranslators.Add("Left", TryTranslateLeft);
      functionTranslators.Add("Right", TryTranslateRight);
      functionTranslators.Add("Year", TryTranslateYear);
      functionTranslators.Add("Month", TryTranslateMonth);
      functionTranslators.Add("Day", TryTranslateDay);
      functionTranslators.Add("Hour", TryTranslateHour);
      functionTranslators.Add("Minute", TryTranslateMinute);
      functionTranslators.Add("Second", TryTranslateSecond);
      simpleFunctionNames.Add("TruncateTime", "date");
      functionTranslators.Add("DayOfYear", TryTranslateDayOfYear);
      functionTranslators.Add("StartsWith", TryTranslateStartsWith);
      functionTranslators.Add("Contains", TryTranslateContains);
      functionTranslators.Add("EndsWith", TryTranslateEndsWith);
      functionTranslators.Add("Truncate", TryTranslateTruncate);


      // Only the units from hours down to nanoseconds are listed.
      diffFunctionNames.Add("DiffHours");
      diffFunctionNames.Add("DiffMinutes");
      diffFunctionNames.Add("DiffSeconds");
      diffFunctionNames.Add("DiffMilliseconds");
      diffFunctionNames.Add("DiffMicroseconds");
      diffFunctionNames.Add("DiffNanoseconds");

      // Predicate handlers are keyed by operator name rather than function name; the match key
      // comes from SQLiteOperators.Match.
      predicateTranslators.Add("like", TranslateLike);
      predicateTranslators.Add(SQLiteOperators.Match, TryTranslateMatch);
    }

    /// <summary>
    /// Each override returns the shared static table itself, not a copy, so changes made through it
    /// affect every instance.
    /// </summary>
    protected override Dictionary<string, string> SimpleFunctionMap
    {
      get { return simpleFunctionNames; }
    }

    protected override Dictionary<string, TranslationHandler> TranslatorMap
    {
      get { return functionTranslators; }
    }

    protected override Dictionary<string, TranslationHandler> PredicateMap
    {
      get { return predicateTranslators; }
    }

    protected override Dictionary<string, string> AggregateMap
    {
      get { return aggregateNames; }
    }

    protected override List<string> DiffUnitNameList
    {
      get { return diffFunctionNames; }
    }

    protected override List<string> UnsupportedNameList
    {
      get { return unsupportedNames; }
    }

    /// <summary>
    /// SQLite's datetime('now') is in UTC, so the localtime modifier is what turns it into the
    /// local time of the machine running SQLite; the UTC variant below omits it.
    /// </summary>
    private static SqlFragment TryTranslateCurrentDateTime(TranslationContext sqlgen, FunctionCall e)
    {
      SqlStringBuilder tsqlResult = CreateBuilder(sqlgen);
      tsqlResult.Append("datetime('now','localtime')");
      return tsqlResult;
    }

    private static SqlFragment TryTranslateCurrentUtcDateTime(TranslationContext sqlgen, FunctionCall e)
    {
      SqlStringBuilder tsqlResult = CreateBuilder(sqlgen);
      tsqlResult.Append("datetime('now')");
      return tsqlResult;
    }

    /// <summary>
    /// Year and its siblings below pass one strftime part letter each: Y year, m month, d day, H
    /// hour, M minute, S second; only the first argument is used.
    /// </summary>
    private static SqlFragment TryTranslateYear(TranslationContext sqlgen, FunctionCall e)
    {
      return TryTranslateDatePart("Y", sqlgen, e.Arguments[0]);
    }

    private static SqlFragment TryTranslateMonth(TranslationContext sqlgen, FunctionCall e)
    {
      return TryTranslateDatePart("m", sqlgen, e.Arguments[0]);
    }

    private static SqlFragment TryTranslateDay(TranslationContext sqlgen, FunctionCall e)
    {
      return TryTranslateDatePart("d", sqlgen, e.Arguments[0]);
    }

    private static SqlFragment TryTranslateHour(TranslationContext sqlgen, FunctionCall e)
    {
      return TryTranslateDatePart("H", sqlgen, e.Arguments[0]);
    }

    private static SqlFragment TryTranslateMinute(TranslationContext sqlgen, FunctionCall e)
    {
      return TryTranslateDatePart("M", sqlgen, e.Arguments[0]);
    }

    private static SqlFragment TryTranslateSecond(TranslationContext sqlgen, FunctionCall e)
    {
      return TryTranslateDatePart("S", sqlgen, e.Arguments[0]);
    }

    /// <summary>
    /// Emits strftime('%&lt;part&gt;', &lt;arg&gt;). For example, part "Y" on '2020-03-05' gives
    /// the text '2020', and part "m" gives '03'; the text times 1 makes the result a number.
    /// </summary>
    private static SqlFragment TryTranslateDatePart(string partName, TranslationContext sqlgen, DbExpression arg)
    {
      SqlStringBuilder tsqlResult = CreateBuilder(sqlgen);
      tsqlResult.Append("strftime('%");
      tsqlResult.Append(partName);
      tsqlResult.Append("'");
      tsqlResult.Append(SqlSyntax.Instance.ParameterSeparator);
      AppendExpression(arg, sqlgen, tsqlResult);
      tsqlResult.Append(")");
      // The multiplication follows the closing parenthesis, so it applies to the whole strftime
      // result.
      tsqlResult.Append(SqlSyntax.Instance.Multiplication);
      tsqlResult.Append("1");
      return tsqlResult;
    }

    /// <summary>
    /// Emits the first argument, the concatenation operator, then the second; only the first two
    /// arguments are read.
    /// </summary>
    private static SqlFragment TryTranslateConcat(TranslationContext sqlgen, FunctionCall e)
    {
      SqlStringBuilder tsqlResult = CreateBuilder(sqlgen);
      AppendExpression(e.Arguments[0], sqlgen, tsqlResult);
      tsqlResult.Append(SqlSyntax.Instance.Concatenation);
      AppendExpression(e.Arguments[1], sqlgen, tsqlResult);
      return tsqlResult;
    }

    /// <summary>
    /// SQLite's substr counts from 1, so Left(s, n) becomes substr(s, 1, n); Left('abcdef', 3)
    /// gives 'abc'.
    /// </summary>
    private static SqlFragment TryTranslateLeft(TranslationContext sqlgen, FunctionCall e)
    {
      SqlStringBuilder tsqlResult = CreateBuilder(sqlgen);
      tsqlResult.Append("substr(");
      AppendExpression(e.Arguments[0], sqlgen, tsqlResult);
      tsqlResult.Append(SqlSyntax.Instance.ParameterSeparator);
      tsqlResult.Append("1");
      tsqlResult.Append(SqlSyntax.Instance.ParameterSeparator);
      AppendExpression(e.Arguments[1], sqlgen, tsqlResult);
      tsqlResult.Append(")");
      return tsqlResult;
    }

    /// <summary>
    /// Builds CASE WHEN LENGTH(s) &gt; (n) THEN SUBSTR(s, -(n), n) ELSE s END. A negative start
    /// counts from the end, so Right('abcdef', 2) takes 'ef'; when n is at least the length, e.g.
    /// Right('ab', 5), the whole string is returned. Both arguments are written into the SQL three
    /// times each.
    /// </summary>
    private static SqlFragment TryTranslateRight(TranslationContext sqlgen, FunctionCall e)
    {
      SqlStringBuilder tsqlResult = CreateBuilder(sqlgen);

      tsqlResult.Append("(CASE WHEN LENGTH(");
      AppendExpression(e.Arguments[0], sqlgen, tsqlResult);
      tsqlResult.Append(")");
      tsqlResult.Append(SqlSyntax.Instance.GreaterThan);
      tsqlResult.Append("(");
      AppendExpression(e.Arguments[1], sqlgen, tsqlResult);
      tsqlResult.Append(") THEN ");

      tsqlResult.Append("SUBSTR(");
      AppendExpression(e.Arguments[0], sqlgen, tsqlResult);
      tsqlResult.Append(SqlSyntax.Instance.ParameterSeparator);
      tsqlResult.Append("-(");
      AppendExpression(e.Arguments[1], sqlgen, tsqlResult);
      tsqlResult.Append(")");
      tsqlResult.Append(SqlSyntax.Instance.ParameterSeparator);
      AppendExpression(e.Arguments[1], sqlgen, tsqlResult);
      tsqlResult.Append(")");
      tsqlResult.Append(" ELSE ");

      AppendExpression(e.Arguments[0], sqlgen, tsqlResult);
      tsqlResult.Append(" END)");

      return tsqlResult;
    }

    /// <summary>
    /// strftime's %j gives the day of the year padded to three digits, so '2020-03-05' yields
    /// '065', and the multiply by 1 turns it into 65.
    /// </summary>
    private static SqlFragment TryTranslateDayOfYear(TranslationContext sqlgen, FunctionCall e)
    {
      return TryTranslateDatePart("j", sqlgen, e.Arguments[0]);
    }

    /// <summary>
    /// Writes the arguments in reverse order, the second before the first. StartsWith is not a core
    /// SQLite function, so the SQL runs only where a function by that name is registered; Contains
    /// and EndsWith below follow the same pattern.
    /// </summary>
    private static SqlFragment TryTranslateStartsWith(TranslationContext sqlgen, FunctionCall e)
    {
      SqlStringBuilder tsqlResult = CreateBuilder(sqlgen);
      tsqlResult.Append("StartsWith(");
      AppendExpression(e.Arguments[1], sqlgen, tsqlResult);
      tsqlResult.Append(SqlSyntax.Instance.ParameterSeparator);
      AppendExpression(e.Arguments[0], sqlgen, tsqlResult);
      tsqlResult.Append(")");
      return tsqlResult;
    }

    private static SqlFragment TryTranslateContains(TranslationContext sqlgen, FunctionCall e)
    {
      SqlStringBuilder tsqlResult = CreateBuilder(sqlgen);
      tsqlResult.Append("Contains(");
      AppendExpression(e.Arguments[1], sqlgen, tsqlResult);
      tsqlResult.Append(SqlSyntax.Instance.ParameterSeparator);
      AppendExpression(e.Arguments[0], sqlgen, tsqlResult);
      tsqlResult.Append(")");
      return tsqlResult;
    }

    private static SqlFragment TryTranslateEndsWith(TranslationContext sqlgen, FunctionCall e)
    {
      SqlStringBuilder tsqlResult = CreateBuilder(sqlgen);
      tsqlResult.Append("EndsWith(");
      AppendExpression(e.Arguments[1], sqlgen, tsqlResult);
      tsqlResult.Append(SqlSyntax.Instance.ParameterSeparator);
      AppendExpression(e.Arguments[0], sqlgen, tsqlResult);
      tsqlResult.Append(")");
      return tsqlResult;
    }

    /// <summary>
    /// A missing second argument becomes 0, so Truncate(x) is emitted as Truncate(x, 0); with two
    /// or more arguments only the second is added.
    /// </summary>
    private static SqlFragment TryTranslateTruncate(TranslationContext sqlgen, FunctionCall e)
    {
      SqlStringBuilder tsqlResult = CreateBuilder(sqlgen);
      tsqlResult.Append("Truncate(");
      AppendExpression(e.Arguments[0], sqlgen, tsqlResult);
      if (e.Arguments.Count > 1)
      {
        tsqlResult.Append(SqlSyntax.Instance.ParameterSeparator);
        AppendExpression(e.Arguments[1], sqlgen, tsqlResult);
      }
      else
      {
        tsqlResult.Append(SqlSyntax.Instance.ParameterSeparator);
        tsqlResult.Append("0");
      }
      tsqlResult.Append(")");
      return tsqlResult;
    }

    /// <summary>
    /// Emits the infix form left MATCH right without surrounding parentheses.
    /// </summary>
    private static SqlFragment TryTranslateMatch(TranslationContext sqlgen, FunctionCall e)
    {
      SqlStringBuilder tsqlResult = CreateBuilder(sqlgen);
      AppendExpression(e.Arguments[0], sqlgen, tsqlResult);
      tsqlResult.Append(" MATCH ");
      AppendExpression(e.Arguments[1], sqlgen, tsqlResult);

      return tsqlResult;
    }
  }
}
