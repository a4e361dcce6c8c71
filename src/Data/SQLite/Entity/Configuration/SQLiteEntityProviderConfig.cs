namespace Devart.Data.SQLite.Entity.Configuration
{
  internal enum DeleteDatabaseBehaviour
  {
    ModelObjectsOnly,
    AllSchemaObjects
  }

  /// <summary>
  /// The provider's settings for the database script: the collation of string columns and what
  /// the database checks count.
  /// </summary>
  internal class SQLiteEntityProviderConfig
  {
    public static readonly SQLiteEntityProviderConfig Instance = new SQLiteEntityProviderConfig();

    public DatabaseScriptSettings DatabaseScript { get; } = new DatabaseScriptSettings();

    internal class DatabaseScriptSettings
    {
      public ColumnSettings Column { get; } = new ColumnSettings();

      public DeleteDatabaseBehaviour DeleteDatabaseBehaviour { get; set; }
    }

    internal class ColumnSettings
    {
      public SQLiteCollationSequence StringColumnCollation { get; set; }

      public string StringColumnCustomCollationName { get; set; }
    }
  }
}
