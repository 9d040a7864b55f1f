namespace GeckoEngine.Dependencies;

public interface IStoresDependencyContainer
{
    IDependencyContainer Dependencies { get; }

    /// <summary>Where lookups go on to when this container lacks a type; null at the root.</summary>
    IStoresDependencyContainer ParentDependencyContainer { get; }
}
