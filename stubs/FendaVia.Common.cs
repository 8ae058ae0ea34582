// Stand-in for the EM2S runtime engine's FendaVia.Common namespace (not available as a package).
using System.Diagnostics;
using System.Reflection;

namespace FendaVia.Common;

public static class EnumerableExtensions
{
    public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
    {
        foreach (var item in source)
            action(item);
    }
}

public static class TraceSourceRegistry
{
    private const BindingFlags StaticMembers = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
    private static readonly List<TraceSource> Registered = new();

    public static IEnumerable<TraceSource> TraceSources
    {
        get { lock (Registered) return Registered.ToArray(); }
    }

    public static void RegisterAllTraceSourcesFromAssembly(Assembly assembly)
    {
        foreach (var type in GetLoadableTypes(assembly).Where(t => !t.ContainsGenericParameters))
        {
            foreach (var traceSource in GetStaticTraceSources(type))
                Register(traceSource);
        }
    }

    internal static void Register(TraceSource traceSource)
    {
        if (traceSource is null)
            return;
        lock (Registered)
        {
            if (!Registered.Contains(traceSource))
                Registered.Add(traceSource);
        }
    }

    private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
    {
        try
        {
            return assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException e)
        {
            return e.Types.Where(t => t is not null);
        }
    }

    // Reading a type's members or static values may fail (missing dependency, failing type initializer): such types are skipped.
    private static List<TraceSource> GetStaticTraceSources(Type type)
    {
        try
        {
            var fields = type.GetFields(StaticMembers)
                .Where(f => typeof(TraceSource).IsAssignableFrom(f.FieldType))
                .Select(f => f.GetValue(null));
            var properties = type.GetProperties(StaticMembers)
                .Where(p => p.GetMethod is not null && p.GetIndexParameters().Length == 0 && typeof(TraceSource).IsAssignableFrom(p.PropertyType))
                .Select(p => p.GetValue(null));
            return fields.Concat(properties).OfType<TraceSource>().ToList();
        }
        catch (Exception e) when (e is TargetInvocationException or TypeInitializationException or TypeLoadException or FileNotFoundException or FileLoadException or NotSupportedException or MemberAccessException)
        {
            return new List<TraceSource>();
        }
    }
}
