using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace CALLATIA.DataTransfer
{
    /// <summary>
    /// All public methods in this static extension type can be used to add remote data source registration and configuration to the service injection container.
    /// </summary>
    public static class RemoteDataSourceConfigurationExtension
    {
        /// <summary>
        /// Adds the supplied remote data sources to the remote data source registry in the service injection container.
        /// </summary>
        public static IServiceCollection AddRemoteDataSourcesToRegistry(this IServiceCollection serviceCollection, IEnumerable<RemoteDataSource> dataSources)
        {
            // An empty or null list registers nothing, so no registry singleton is added.
            if (dataSources is null || !dataSources.Any()) {
                return serviceCollection;
            }
            // Builds a temporary provider only to find a registry already registered; services it
            // creates are disposed with the scope.
            using (IServiceScope serviceCollectionScope = serviceCollection.BuildServiceProvider().CreateScope()) {
                // When no registry exists yet, the default key is the first source marked
                // IsDefault, otherwise the first source.
                IRemoteDataSourceRegistry<RemoteDataSource> dataSourcesRegistry = serviceCollectionScope.ServiceProvider.GetService<IRemoteDataSourceRegistry<RemoteDataSource>>() ?? new RemoteDataSourceRegistry<RemoteDataSource>(defaultDataSourceKey: (dataSources.FirstOrDefault(x => x.IsDefault) ?? dataSources.First())?.Key);
                foreach (RemoteDataSource dataSource in dataSources) {
                    // TryAdd keeps the first source for a key and silently ignores later
                    // duplicates, compared without case.
                    dataSourcesRegistry.TryAdd(dataSource.Key, dataSource);
                }
                // Replace registers the filled instance, also in place of a registry registered by
                // type or factory, whose instance above came from the temporary provider.
                serviceCollection.Replace(ServiceDescriptor.Singleton(dataSourcesRegistry));
            }
            return serviceCollection;
        }

        /// <summary>
        /// Adds the supplied remote data source configuration items to the remote data source registry in the service injection container.
        /// </summary>
        public static IServiceCollection AddRemoteDataSourcesToRegistry(this IServiceCollection serviceCollection, IEnumerable<RemoteDataSourcesConfigurationItem> dataSourceConfigurationItems)
        {
            if (dataSourceConfigurationItems is null || !dataSourceConfigurationItems.Any())
            {
                return serviceCollection;
            }
            using (IServiceScope serviceCollectionScope = serviceCollection.BuildServiceProvider().CreateScope()) {
                // The default key is chosen from the items in the same way as in the overload
                // above.
                IRemoteDataSourceRegistry<RemoteDataSource> dataSourcesRegistry = serviceCollectionScope.ServiceProvider.GetService<IRemoteDataSourceRegistry<RemoteDataSource>>() ?? new RemoteDataSourceRegistry<RemoteDataSource>(defaultDataSourceKey: (dataSourceConfigurationItems.FirstOrDefault(x => x.IsDefault) ?? dataSourceConfigurationItems.First())?.Key);
                foreach (RemoteDataSourcesConfigurationItem dataSourceConfigurationItem in dataSourceConfigurationItems) {
                    // Sets the item's Authentication property; the RemoteDataSource built from the
                    // item below carries the same authentication.
                    dataSourceConfigurationItem.GenerateRemoteDataSourceAuthentication();
                    // The RemoteDataSource built from the item is stored, with its query strings
                    // parsed into DataAccessParams and UrlSubstitutionParams.
                    dataSourcesRegistry.TryAdd(dataSourceConfigurationItem.Key, new RemoteDataSource(dataSourceConfigurationItem));
                }
                serviceCollection.Replace(ServiceDescriptor.Singleton(dataSourcesRegistry));
            }
            return serviceCollection;
        }
    }
}
