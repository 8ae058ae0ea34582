/*
 * Builds an in-memory configuration tree. Each registered builder receives the service in its
 * constructor and adds nodes and per-type hierarchy builders, which are then read through Nodes
 * and Hierarchies. Nodes sit in a flat list linked only by ParentId, with no lookup of the parent,
 * so a child can be added before its parent. Node properties have internal setters, so other
 * assemblies change them only through the fluent builders.
 */
using FendaVia.Em2s;

namespace Lordetro.Em2s.Configuration.Services.ConfigurationTree;

public interface IConfigurationTreeServiceBuilder
{
    void Configure(IConfigurationTreeService service);
}

public interface IConfigurationTreeService
{
    void AddNode(ConfigurationTreeNode node, Guid? parentId = null);
    TypeHierarchyBuilder HierarchyForType<T>();
}

public class ConfigurationTreeService : IConfigurationTreeService
{
    private readonly List<ConfigurationTreeNode> nodes = new();
    private readonly Dictionary<Type, TypeHierarchyBuilder> hierarchies = new();

    /// <summary>
    /// All builders run during construction, in the order the sequence yields them. An exception in
    /// any builder stops the service from being created.
    /// </summary>
    public ConfigurationTreeService(IEnumerable<IConfigurationTreeServiceBuilder> builders)
    {
        foreach (var builder in builders)
            builder.Configure(this);
    }

    public IReadOnlyList<ConfigurationTreeNode> Nodes => nodes;
    public IReadOnlyDictionary<Type, TypeHierarchyBuilder> Hierarchies => hierarchies;

    public void AddNode(ConfigurationTreeNode node, Guid? parentId = null)
    {
        // Overwrites any ParentId already on the node, and omitting parentId makes the node a
        // root. Adding the same node twice lists it twice.
        node.ParentId = parentId;
        nodes.Add(node);
    }

    public TypeHierarchyBuilder HierarchyForType<T>()
    {
        // Creates the builder on the first request and returns that same builder afterwards. Two
        // builders that both call HierarchyForType<T>() therefore add to one shared child list.
        if (!hierarchies.TryGetValue(typeof(T), out var builder))
        {
            builder = new TypeHierarchyBuilder(typeof(T));
            hierarchies[typeof(T)] = builder;
        }
        return builder;
    }
}

public class TypeHierarchyBuilder
{
    private readonly List<Type> childTypes = new();

    internal TypeHierarchyBuilder(Type type) => Type = type;

    public Type Type { get; }
    public IReadOnlyList<Type> ChildTypes => childTypes;

    public TypeHierarchyBuilder AddChildInHierarchy<TChild>()
    {
        // A duplicate child type is ignored, so adding the same type twice keeps one entry, at the
        // position of its first addition.
        if (!childTypes.Contains(typeof(TChild)))
            childTypes.Add(typeof(TChild));
        return this;
    }
}

public abstract class ConfigurationTreeNode
{
    /// <summary>
    /// Each node gets a fresh random id at creation unless WithId replaces it, so ids differ
    /// between runs unless fixed.
    /// </summary>
    public Guid Id { get; internal set; } = Guid.NewGuid();
    public string Name { get; internal set; } = string.Empty;
    public LocalizableString? DisplayName { get; internal set; }
    public string? IconCssClass { get; internal set; }
    public Guid? ParentId { get; internal set; }
}

public class NodeContainerNode : ConfigurationTreeNode
{
    internal NodeContainerNode() { }

    public static NodeContainerNodeBuilder Create() => new();
}

public class NodeContainerNodeBuilder
{
    private readonly NodeContainerNode node = new();

    internal NodeContainerNodeBuilder() { }

    public NodeContainerNodeBuilder WithId(Guid id)
    {
        node.Id = id;
        return this;
    }

    public NodeContainerNodeBuilder WithDisplayName(LocalizableString displayName)
    {
        node.DisplayName = displayName;
        return this;
    }

    public NodeContainerNodeBuilder WithName(string name)
    {
        node.Name = name;
        return this;
    }

    public NodeContainerNodeBuilder WithIconCssClass(string iconCssClass)
    {
        node.IconCssClass = iconCssClass;
        return this;
    }

    /// <summary>
    /// Returns the node being edited, not a copy. A With call made after Build still changes the
    /// built node, and calling Build twice gives the same instance.
    /// </summary>
    public NodeContainerNode Build() => node;
}

public class EntityContainerNode : ConfigurationTreeNode
{
    internal EntityContainerNode(Type entityType) => EntityType = entityType;

    public Type EntityType { get; }
    public bool AllowEntityCreation { get; internal set; } = true;
    public bool AllowEntityDeletion { get; internal set; } = true;

    /// <summary>
    /// EntityContainerNodeBuilder has no WithId, so these nodes always keep the random id assigned
    /// at creation. Creation and deletion stay allowed unless the builder turns them off.
    /// </summary>
    public static EntityContainerNodeBuilder Create<T>() => new(new EntityContainerNode(typeof(T)));
}

public class EntityContainerNodeBuilder
{
    private readonly EntityContainerNode node;

    internal EntityContainerNodeBuilder(EntityContainerNode node) => this.node = node;

    public EntityContainerNodeBuilder WithDisplayName(LocalizableString displayName)
    {
        node.DisplayName = displayName;
        return this;
    }

    public EntityContainerNodeBuilder WithName(string name)
    {
        node.Name = name;
        return this;
    }

    public EntityContainerNodeBuilder AllowEntityCreation(bool allow)
    {
        node.AllowEntityCreation = allow;
        return this;
    }

    public EntityContainerNodeBuilder AllowEntityDeletion(bool allow)
    {
        node.AllowEntityDeletion = allow;
        return this;
    }

    public EntityContainerNode Build() => node;
}
