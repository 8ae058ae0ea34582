// Stand-in for the EM2S runtime engine's FendaVia.Em2s.Metadata namespace (not available as a package).
namespace FendaVia.Em2s.Metadata;

public interface IMetadataApplication { }

public interface IModelMetadata { TypeMetadataBase GetTypeMetadata(Type type); }

public abstract class TypeMetadataBase(Type clrType)
{
    public Type ClrType { get; } = clrType;
    public abstract IReadOnlyCollection<TypeMetadataBase> DerivedTypes { get; }
}

public class ModelMetadata : IModelMetadata
{
    readonly Dictionary<Type, TypeMetadata> metadata;

    public ModelMetadata(IEnumerable<Type> types, bool strict)
    {
        metadata = types.Distinct().ToDictionary(t => t, t => new TypeMetadata(t));
        foreach (var typeMetadata in metadata.Values)
        {
            NearestRegisteredAncestor(typeMetadata.ClrType)?.Children.Add(typeMetadata);
        }
    }

    public TypeMetadataBase GetTypeMetadata(Type type) => type != null && metadata.TryGetValue(type, out var typeMetadata) ? typeMetadata : null;

    TypeMetadata NearestRegisteredAncestor(Type type)
    {
        for (var baseType = type.BaseType; baseType != null; baseType = baseType.BaseType)
        {
            if (metadata.TryGetValue(baseType, out var typeMetadata))
                return typeMetadata;
        }
        return null;
    }

    sealed class TypeMetadata(Type clrType) : TypeMetadataBase(clrType)
    {
        public List<TypeMetadataBase> Children { get; } = new();
        public override IReadOnlyCollection<TypeMetadataBase> DerivedTypes => Children;
    }
}
