/*
 * Contracts for building form metadata through builder callbacks and for mapping entity types to
 * icon CSS classes. The lookup by type may yield null, while the lookup by entity instance is
 * declared non-null.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Metadata;

namespace Lordetro.Em2s.Configuration.Services;

public interface IFormMetadataBuilder
{
    void Configure(IFormMetadataService service);
}

public interface IFormMetadataService
{
    FormMetadataBuilder<T> ForType<T>(AllFieldsBehavior allFieldsBehavior = AllFieldsBehavior.Visible);
    BaseFormMetadataBuilder ForType(Type type);
    void CheckRequiredObject(IModelMetadata modelMetadata);
}

public interface IEntitiesIconCssClassContainer
{
    void RegisterIconCssClass(Type entityType, string cssClass);
    string GetIconCssClass(IEntityBase entity);
    string? GetIconCssClass(Type entityType);
}
