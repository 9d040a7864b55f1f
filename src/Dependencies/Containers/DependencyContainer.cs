/*
 * Maps each type argument to one object; a lookup that misses is passed to the owner's parent
 * container, so lookups climb the tree until one matches or a container has no parent.
 */
namespace GeckoEngine.Dependencies.Containers;

public class DependencyContainer(IStoresDependencyContainer owner) : IDependencyContainer
{
    private readonly Dictionary<Type, object> _dependencies = new();

    public void Add<T>(T dependency)
    {
        // A second Add with the same T throws rather than replacing the first.
        if (!_dependencies.TryAdd(typeof(T), dependency))
            throw new InvalidOperationException($"A {typeof(T).Name} is already registered.");
    }

    public bool Contains<T>() => _dependencies.ContainsKey(typeof(T));

    public void Remove<T>() => _dependencies.Remove(typeof(T));

    public bool TryGet<T>(out T dependency)
    {
        if (_dependencies.TryGetValue(typeof(T), out object value))
        {
            dependency = (T)value;
            return true;
        }

        // Read at lookup time, so a drawable sees its parents once attached.
        IDependencyContainer parent = owner.ParentDependencyContainer?.Dependencies;
        dependency = default;
        return parent != null && parent.TryGet(out dependency);
    }
}
