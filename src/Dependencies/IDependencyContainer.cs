/*
 * The contract for per-type registration and lookup that DependencyContainer implements.
 */
namespace GeckoEngine.Dependencies;

public interface IDependencyContainer
{
    void Add<T>(T dependency);
    bool Contains<T>();
    void Remove<T>();

    bool TryGet<T>(out T dependency);
}
