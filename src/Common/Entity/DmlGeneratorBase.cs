namespace Devart.Common.Entity
{
  internal abstract class DmlGeneratorBase
  {
    private EntityProviderContext context;

    protected DmlGeneratorBase(EntityProviderContext context)
    {
      this.context = context;
    }

    public EntityProviderContext GetContext()
    {
      return context;
    }
  }
}
