namespace GeckoEngine.Dependencies;

public interface IDependencyContainer
{
    /// <summary>Adds a dependency under its type; throws when one of that type is held already.</summary>
    void Add<T>(T dependency);
    bool Contains<T>();
    void Remove<T>();

    /// <summary>Looks in this container, then in its parents' up to the root.</summary>
    bool TryGet<T>(out T dependency);
}
