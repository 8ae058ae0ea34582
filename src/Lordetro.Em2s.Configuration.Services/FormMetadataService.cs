/*
 * Collects per-type form layout rules and checks them against model metadata. The service runs
 * each registered builder at construction and keeps one builder per CLR type, created on first
 * request. FormMetadataBuilder<T> records fields from property lambdas, while the base class keeps
 * the open group stack and the advanced-section flag and stamps both onto each field as it is set.
 * CheckRequiredObject sees only fields set before it is called, and throws when a visible required
 * field of abstract or interface type has no concrete class in the model metadata.
 */
using System.Linq.Expressions;
using System.Reflection;
using FendaVia.Em2s.Metadata;

namespace Lordetro.Em2s.Configuration.Services;

public enum AllFieldsBehavior
{
    Visible,
    Hidden
}

public static class FormMetadataResources
{
    public static string DataManagement => "Data management";
    public static string AdditionalTimeSeries => "Additional time series";
    public static string Thresholds => "Thresholds";
}

public record FormGroup(string Name, bool Collapsed);

public record FieldMetadata(
    string Name,
    bool Visible,
    bool Required,
    bool ReadOnly,
    IReadOnlyList<FormGroup> Groups,
    bool Advanced,
    int? Order);

public class FormMetadataService : IFormMetadataService
{
    private readonly Dictionary<Type, BaseFormMetadataBuilder> types = new();

    public FormMetadataService(IEnumerable<IFormMetadataBuilder> builders)
    {
        foreach (var builder in builders)
            builder.Configure(this);
    }

    public IReadOnlyDictionary<Type, BaseFormMetadataBuilder> Types => types;

    public FormMetadataBuilder<T> ForType<T>(AllFieldsBehavior allFieldsBehavior = AllFieldsBehavior.Visible)
    {
        var builder = (FormMetadataBuilder<T>)ForType(typeof(T));
        // The cast above holds because ForType(Type) always creates FormMetadataBuilder<type>.
        // Only Hidden is applied, so passing Visible later never resets a type already set to
        // Hidden; Visible means "leave as is".
        if (allFieldsBehavior != AllFieldsBehavior.Visible)
            builder.AllFieldsBehavior = allFieldsBehavior;
        return builder;
    }

    public BaseFormMetadataBuilder ForType(Type type)
    {
        if (!types.TryGetValue(type, out var builder))
        {
            // Reflection with nonPublic: true is needed because FormMetadataBuilder<T> has only an
            // internal constructor. The result is cached, so every later request for the type gets
            // this same builder.
            builder = (BaseFormMetadataBuilder)Activator.CreateInstance(typeof(FormMetadataBuilder<>).MakeGenericType(type), nonPublic: true)!;
            types[type] = builder;
        }
        return builder;
    }

    public void CheckRequiredObject(IModelMetadata modelMetadata)
    {
        foreach (var builder in types.Values)
        {
            foreach (var field in builder.Fields.Where(f => f.Visible && f.Required))
            {
                var propertyType = builder.Type.GetProperties().FirstOrDefault(p => p.Name == field.Name)?.PropertyType;
                // A field whose name matches no public property, or whose property type is
                // concrete, needs no check. For example, a required string property is passed
                // over.
                if (propertyType is null || !(propertyType.IsAbstract || propertyType.IsInterface))
                    continue;

                var typeMetadata = modelMetadata.GetTypeMetadata(propertyType);
                // Missing metadata for the abstract type counts as having no concrete type, so it
                // throws too.
                if (typeMetadata is null || !HasConcreteType(typeMetadata))
                    throw new InvalidOperationException(
                        $"Field '{field.Name}' of type '{builder.Type.Name}' is required but its abstract type '{propertyType.Name}' has no registered concrete derived type.");
            }
        }
    }

    /// <summary>
    /// Recursive. The result is true when the type itself is a non-abstract class, or when any
    /// derived type at any depth is. For abstract A with abstract B derived from it and concrete C
    /// derived from B, A to B to C returns true.
    /// </summary>
    private static bool HasConcreteType(TypeMetadataBase typeMetadata) =>
        typeMetadata.ClrType is { IsClass: true, IsAbstract: false }
        || typeMetadata.DerivedTypes.Any(HasConcreteType);
}

public class BaseFormMetadataBuilder
{
    private readonly List<FieldMetadata> fields = new();
    private readonly List<FormGroup> groups = new();
    /// <summary>
    /// Shared between the section calls and SetField. It stays on until EndAdvancedSection, and the
    /// calls do not nest, so one End closes any number of Begins.
    /// </summary>
    private bool inAdvancedSection;

    internal BaseFormMetadataBuilder(Type type) => Type = type;

    public Type Type { get; }
    public AllFieldsBehavior AllFieldsBehavior { get; internal set; }
    public IReadOnlyList<FieldMetadata> Fields => fields;
    public bool ShowsAttachedProperties { get; protected set; }
    public bool IsDropDownList { get; protected set; }
    public bool UsesTableModeInArray { get; protected set; }
    public bool IsCompactInEntityCreation { get; protected set; }
    public bool IsCompactInCollectionEditing { get; protected set; }

    /// <summary>
    /// Takes the field name as unchecked text. For an existing field of that name it also resets
    /// required, read-only and order.
    /// </summary>
    public BaseFormMetadataBuilder Show(string name)
    {
        SetField(name, visible: true, required: false, readOnly: false, order: null);
        return this;
    }

    public BaseFormMetadataBuilder BeginAdvancedSection()
    {
        inAdvancedSection = true;
        return this;
    }

    public BaseFormMetadataBuilder EndAdvancedSection()
    {
        inAdvancedSection = false;
        return this;
    }

    /// <summary>
    /// Groups form a stack: BeginGroupCore pushes a group, and EndGroupCore pops the innermost one.
    /// Popping with no group open makes RemoveAt(-1) throw ArgumentOutOfRangeException.
    /// </summary>
    protected void BeginGroupCore(string name, bool collapsed) => groups.Add(new FormGroup(name, collapsed));

    protected void EndGroupCore() => groups.RemoveAt(groups.Count - 1);

    protected void SetField(string name, bool visible, bool required, bool readOnly, int? order)
    {
        // The group stack is copied, so later Begin and End calls do not change fields already
        // set. A field set after BeginGroup("A") and then BeginGroup("B") gets groups [A, B],
        // outermost first.
        var field = new FieldMetadata(name, visible, required, readOnly, groups.ToArray(), inAdvancedSection, order);
        // Setting a name again replaces the earlier entry at its position, so the last call wins
        // for visibility, required, groups and order.
        var index = fields.FindIndex(f => f.Name == name);
        if (index >= 0)
            fields[index] = field;
        else
            fields.Add(field);
    }
}

public class FormMetadataBuilder<T> : BaseFormMetadataBuilder
{
    internal FormMetadataBuilder() : base(typeof(T)) { }

    public FormMetadataBuilder<T> ShowAttachedProperties()
    {
        ShowsAttachedProperties = true;
        return this;
    }

    public new FormMetadataBuilder<T> BeginAdvancedSection()
    {
        base.BeginAdvancedSection();
        return this;
    }

    public new FormMetadataBuilder<T> EndAdvancedSection()
    {
        base.EndAdvancedSection();
        return this;
    }

    public FormMetadataBuilder<T> BeginGroup(string name, bool collapsed = false)
    {
        BeginGroupCore(name, collapsed);
        return this;
    }

    public FormMetadataBuilder<T> EndGroup()
    {
        EndGroupCore();
        return this;
    }

    public FormMetadataBuilder<T> Show<TP>(Expression<Func<T, TP>> property, int? order = null, bool readOnly = false)
    {
        SetField(GetMemberName(property), visible: true, required: false, readOnly, order);
        return this;
    }

    public FormMetadataBuilder<T> ShowRequired<TP>(Expression<Func<T, TP>> property)
    {
        SetField(GetMemberName(property), visible: true, required: true, readOnly: false, order: null);
        return this;
    }

    public FormMetadataBuilder<T> ShowReadOnly<TP>(Expression<Func<T, TP>> property)
    {
        SetField(GetMemberName(property), visible: true, required: false, readOnly: true, order: null);
        return this;
    }

    public FormMetadataBuilder<T> Hide<TP>(Expression<Func<T, TP>> property)
    {
        SetField(GetMemberName(property), visible: false, required: false, readOnly: false, order: null);
        return this;
    }

    public FormMetadataBuilder<T> UseTableModeInArray(bool isCompactInEntityCreation, bool isCompactInCollectionEditing)
    {
        UsesTableModeInArray = true;
        IsCompactInEntityCreation = isCompactInEntityCreation;
        IsCompactInCollectionEditing = isCompactInCollectionEditing;
        return this;
    }

    public FormMetadataBuilder<T> AsDropDownList()
    {
        IsDropDownList = true;
        return this;
    }

    private static string GetMemberName<TP>(Expression<Func<T, TP>> property)
    {
        // When TP differs from the property type, as with Show<object>(x => x.Count), the lambda
        // body arrives wrapped in a Convert node. That node is unwrapped to reach the member.
        var body = property.Body is UnaryExpression { NodeType: ExpressionType.Convert or ExpressionType.ConvertChecked } unary
            ? unary.Operand
            : property.Body;
        // Any other body, such as a method call, fails this cast with InvalidCastException. For a
        // path like x => x.A.B, the outermost member, B, is used.
        return ((MemberExpression)body).Member.Name;
    }
}
