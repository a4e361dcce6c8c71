using System.Collections.Generic;
using System.Data.Entity.Core.Common;

namespace Devart.Common.Entity
{
  /// <summary>
  /// The provider's services as EF6 sees them; the SQL generators reach them through this type.
  /// </summary>
  public abstract class EntityProviderContext : DbProviderServices
  {
    internal abstract DataTypesProvider GetDataTypes();

    internal abstract DmlGeneratorBase CreateDmlGenerator();

    internal abstract EntityProviderContext WithManifestToken(string manifestToken);
  }

  /// <summary>
  /// The provider contexts by schema name.
  /// </summary>
  internal class Registry
  {
    public static readonly Registry Instance = new Registry();

    private Dictionary<string, EntityProviderContext> schemas = new Dictionary<string, EntityProviderContext>();

    public void Register(string name, EntityProviderContext context)
    {
      lock (schemas)
        schemas[name] = context;
    }

    public EntityProviderContext GetSchema(string name)
    {
      lock (schemas)
        return schemas[name];
    }
  }

  internal abstract class DataTypesProvider
  {
    public abstract string GetStoreTypeName(PrimitiveTypeKind typeKind);

    public abstract PrimitiveTypeKind GetTypeKind(string storeTypeName);
  }
}
