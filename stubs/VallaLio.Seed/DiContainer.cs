// Stand-in for the maker's VallaLio.Seed.Dependency container: one factory per type, given the requested name.
namespace VallaLio.Seed.Dependency
{
    using System;
    using System.Collections.Generic;

    public static class DiContainerFactory
    {
        public static DiContainer RootContainer { get; set; }
    }

    public class DiContainer : IDisposable
    {
        private readonly Dictionary<Type, Func<string, object>> factories;

        public DiContainer() : this(new Dictionary<Type, Func<string, object>>())
        {
        }

        private DiContainer(Dictionary<Type, Func<string, object>> factories)
        {
            this.factories = factories;
        }

        public DiContainer Register<T>(Func<string, T> factory)
        {
            this.factories[typeof(T)] = name => factory(name);
            return this;
        }

        public DiContainer BeginScope() => new DiContainer(this.factories);

        public T Resolve<T>() => this.Resolve<T>(null);

        public T Resolve<T>(string name) => (T)this.factories[typeof(T)](name);

        public void Dispose()
        {
        }
    }
}
