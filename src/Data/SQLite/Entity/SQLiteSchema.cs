using Devart.Common.Entity;

namespace Devart.Data.SQLite.Entity
{
  internal enum SQLiteCollationSequence
  {
    None,
    Binary,
    Nocase,
    Rtrim
  }

  internal enum SQLiteTableType
  {
    Ordinary,
    Fts3,
    Fts4
  }

  internal enum SQLiteFtsTokenizer
  {
    None,
    Simple,
    Porter
  }

  /// <summary>
  /// A column with its collation. An identity column's generator clause makes it SQLite's
  /// autoincrementing row id.
  /// </summary>
  internal class SQLiteColumnCollation : ColumnDefinition
  {
    private SQLiteCollationSequence collation;
    private string customCollation;

    public SQLiteColumnCollation(string name, TableDefinition table)
      : base(name, table)
    {
    }

    public SQLiteCollationSequence GetCollation()
    {
      return collation;
    }

    public void SetCollation(SQLiteCollationSequence value)
    {
      collation = value;
    }

    public string GetCustomCollation()
    {
      return customCollation;
    }

    public void SetCustomCollation(string value)
    {
      customCollation = value;
    }

    public string GetGenerator()
    {
      return IsIdentity ? "PRIMARY KEY AUTOINCREMENT" : null;
    }
  }

  /// <summary>
  /// A table that is an ordinary table or, with a table type, a full-text table.
  /// </summary>
  internal class SQLiteVirtualTable : TableDefinition
  {
    private SQLiteTableType tableType;

    public SQLiteTableType GetTableType()
    {
      return tableType;
    }

    public void SetTableType(SQLiteTableType value)
    {
      tableType = value;
    }

    public SQLiteFtsTokenizer Tokenizer { get; set; }

    public override PropertyExpression AddColumn(string name)
    {
      SQLiteColumnCollation column = new SQLiteColumnCollation(name, this);
      ColumnDefinitions().Add(column);
      return column;
    }
  }
}
