using System;
using Devart.Common.Entity;
using Devart.Common.Entity.Migrations;

namespace Devart.Data.SQLite.Entity.Migrations
{
  internal class SqliteMigrationBuilder : MigrationBuilderBase
  {
    /// <summary>
    /// The timestamp is handed unchanged to the base builder.
    /// </summary>
    internal SqliteMigrationBuilder(DateTime now) :
      base(now)
    {
    }

    protected override MigrationSqlGenerator BuildStatement(MigrationOperation node)
    {
      return new SQLiteMigrationSqlGenerator((SQLiteProviderServices)(object)node);
    }

    protected override SqlScript BuildTableStatement(MigrationOperation node)
    {
      // Passes the case-sensitivity, command-timeout, native auto-increment and query-history
      // settings from the base builder into the generator.
      return new SQLiteColumnCollation((SQLiteProviderServices)(object)node, CaseSensitive(), CommandTimeout(), NativeAutoIncrement(), SupportsQueryHistory());
    }
  }
}
