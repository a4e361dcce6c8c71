/*
 * Declares the partial SQLiteSqlGenerator's static instance field.
 */
namespace Devart.Data.SQLite.Entity
{
  internal partial class SQLiteSqlGenerator
  {
    private static SQLiteSqlGenerator instance;
  }
}
