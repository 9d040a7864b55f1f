/*
 * Adds MustGet, a lookup through the container chain that throws InvalidOperationException where
 * TryGet would return false.
 */
using GeckoEngine.Dependencies;

namespace GeckoEngine.Extensions;

public static class DependencyContainerExtensions
{
    public static T MustGet<T>(this IDependencyContainer container) =>
        container.TryGet(out T dependency)
            ? dependency
            : throw new InvalidOperationException($"No {typeof(T).Name} is registered up the dependency chain.");
}
