/*
 * Empty SQLite subclasses of the shared scripting types, with single shared instances of functions
 * and provider settings.
 */
using Devart.Common.Entity;

namespace Devart.Data.SQLite.Entity
{
  internal class SQLiteNameBuilder : NameBuilder
  {
  }

  internal class SQLiteFunctions : ProviderFunctions
  {
    public static readonly SQLiteFunctions Instance = new SQLiteFunctions();
  }

  internal class SQLiteProviderSettings : DatabaseInfoProvider
  {
    public static readonly SQLiteProviderSettings Instance = new SQLiteProviderSettings();
  }
}
