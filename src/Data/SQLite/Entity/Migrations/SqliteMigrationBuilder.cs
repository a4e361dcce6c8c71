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
      return new SQLiteMigrationSqlGenerator((SQLiteProviderServices)GetProviderServices());
    }

    protected override SqlScript BuildTableStatement(MigrationOperation node)
    {
      // Builds the generator with the builder's services; no builder setting is read by a generator.
      return new SQLiteMigrationSqlGenerator((SQLiteProviderServices)GetProviderServices());
    }
  }
}
