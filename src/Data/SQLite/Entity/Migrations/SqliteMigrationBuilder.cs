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

    protected override MigrationSqlGenerator CreateGenerator(MigrationOperation operation)
    {
      return new SQLiteMigrationSqlGenerator((SQLiteProviderServices)GetProviderServices());
    }

    protected override SqlScript CreateTableGenerator(MigrationOperation operation)
    {
      // Builds the generator with the builder's services; no builder setting is read by a generator.
      return new SQLiteMigrationSqlGenerator((SQLiteProviderServices)GetProviderServices());
    }
  }
}
