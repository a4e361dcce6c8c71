/*
 * Adapter whose command tree factory wraps the source given to the constructor in a new
 * AdaptedCommandTree on each call.
 */
using Devart.Common.Entity;

namespace System.Data.Common.CommandTrees
{
  internal class DbCommandTreeAdapter : CommandTreeAdapterBase
  {
    public DbCommandTreeAdapter(CommandTreeSource source)
      : base(source)
    {
    }

    protected override CommandTreeBase CreateCommandTree() => new AdaptedCommandTree(this.GetSource());
  }
}
