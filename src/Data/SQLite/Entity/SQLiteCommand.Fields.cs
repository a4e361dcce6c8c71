/*
 * Declares two fields of the partial SQLiteCommand class: a batch size and a provider context.
 */
namespace Devart.Data.SQLite.Entity
{
  internal partial class SQLiteCommand
  {
    private int batchSize;
    private SQLiteProviderContext entityContext;
  }
}
