using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace CALLATIA.DataTransfer
{
    public static class DataSourceConfigurationExtension
    {
        public static IServiceCollection AddDataSourcesToRegistry(
            this IServiceCollection serviceCollection,
            IEnumerable<RemoteDataSource>? dataSources)
        {
            // Empty or null input returns early, so no registry is created or registered.
            if (dataSources == null || !dataSources.Any())
                return serviceCollection;

            // A temporary provider is built only to look up an existing registry; its scoped
            // instances are disposed when the scope ends.
            using (var scope = serviceCollection.BuildServiceProvider().CreateScope())
            {
                // Try resolve an existing registry
                var registry = scope.ServiceProvider.GetService<IRemoteDataSourceRegistry<RemoteDataSource>>();

                if (registry == null)
                {
                    // Pick a sensible default
                    var defaultKey = (dataSources.FirstOrDefault(x => x.IsDefault) ?? dataSources.First())?.Key;

                    registry = new RemoteDataSourceRegistry<RemoteDataSource>(
                        defaultKey
                    );
                }

                // Register each configured source
                foreach (var ds in dataSources)
                {
                    // TryAdd decides whether a duplicate key is kept.
                    registry.TryAdd(ds.Key, ds);
                }

                // Replace registers this instance, which holds the sources, also in place of a
                // registry registered by type or factory, whose instance above was a temporary one.
                serviceCollection.Replace(ServiceDescriptor.Singleton<IRemoteDataSourceRegistry<RemoteDataSource>>(registry));
            }

            return serviceCollection;
        }
    }
}
