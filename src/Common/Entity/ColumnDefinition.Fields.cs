/*
 * Per-column state: primary key, identity and computed flags, and a default value.
 */
namespace Devart.Common.Entity
{
  internal partial class ColumnDefinition
  {
    private bool isPrimaryKey;
    private bool isIdentity;
    private bool isComputed;
    private string defaultValue;
  }
}
