using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace CALLATIA.DataTransfer
{
    /// <summary>
    /// Provides the ability to register multiple remote data sources by key, and allows you to retrieve a named or default registry item at any time.
    /// This class supports concurrent registration of multiple data sources, and holds an HttpClientFactory for data source connections.
    /// </summary>
    public sealed class RemoteDataSourceRegistry<T> : IEnumerable<KeyValuePair<string, RemoteDataSource>>, IRemoteDataSourceRegistry<T> where T : RemoteDataSource
    {
        /// <summary>
        /// Sets the registry key that should be used internally to identify the default data source.
        /// This makes it possible for all of the member functions to provide their normal functionality without the need to provide an explicit key.
        /// When the registry key is left empty, the registry instance will use String.Empty as the default regiestry item key.
        /// Calling any member function that is designed to work with a specific registry item without providing an explicit registry key will result in the registry instance attempting to retrieve the registry
        /// item identified by the DefaultDataSourceKey. There are valid use cases where the DefaultConnectioKey will not be set. In these cases, member functions that are called without an explicit registry
        /// key will internally registry item a String.Empty key value for the registry item, bypassing null key situations.
        /// </summary>
        public string? DefaultDataSourceKey { get; set; } = null;

        /// <summary>
        /// Represents the HttpClientFactory that will be provided to related registry objects for building HttpClients. 
        /// If the RemoteDataSource object requires authentication, then the HttpClientFactory must be available and properly configured to support the required
        /// data source authentication.
        /// </summary>
        public IHttpClientFactory? HttpClientFactory { get; set; } = null;

        /// <summary>
        /// Gets the data source instance registered as <see cref="DefaultDataSourceKey"/>.
        /// </summary>
        public T? DefaultDataSource { get => (TryGet(DefaultDataSourceKey, out RemoteDataSource? dataSourceInstance) ? dataSourceInstance as T : null); }

        /// <summary>
        /// Internal registry object holding all registry items.
        /// </summary>
        private readonly IDictionary<string, RemoteDataSource> _registry = new ConcurrentDictionary<string, RemoteDataSource>(StringComparer.OrdinalIgnoreCase);

        /// <inheritdoc/>
        public RemoteDataSourceRegistry(string? defaultDataSourceKey = null, IHttpClientFactory? httpClientFactory = null)
        {
            // The default key is not checked against the registry; it may name a key that is never
            // added.
            DefaultDataSourceKey = defaultDataSourceKey;
            HttpClientFactory = httpClientFactory;
        }

        /// <summary>
        /// Gets the number of registry items registered in this registry instance.
        /// </summary>
        public int Count { get => _registry.Count; }

        /// <summary>
        /// Gets or sets the <seealso cref="RemoteDataSource"/> instance at the supplied key.
        /// </summary>
        /// <param name="key">Key value of the <seealso cref="RemoteDataSource"/> instance to get or set.</param>
        /// <returns> <seealso cref="RemoteDataSource"/> instance inside the instantiated registry instance registered at the supplied key value. </returns>
        public RemoteDataSource this[string key]
        {
            // Throws KeyNotFoundException for an unknown key and ArgumentNullException for a null
            // key.
            get { return _registry[key]; }
            private set { _registry[key] = value; }
        }

        /// <summary>
        /// The concurrent-only operations below need the ConcurrentDictionary API, which
        /// IDictionary does not expose.
        /// </summary>
        private ConcurrentDictionary<string, RemoteDataSource> GetRegistryOrThrowIfNotConcurrentType()
        {
            if (_registry is ConcurrentDictionary<string, RemoteDataSource> concurrentDictionaryRegistry)
            {
                return concurrentDictionaryRegistry;
            }
            throw new InvalidOperationException("This RemoteDataSourceRegistry is not configured for concurrent operations. This exception should never be thrown in production code as the only public constructors create RemoteDataSourceRegistry instances of the correct form.");
        }

        /// <summary>
        /// Adds a data source registry item to the registry.
        /// </summary>
        /// <param name="key">Key that will be used to identify the and retrieve the new registry item.</param>
        /// <param name="registryItem">Registry item of type RemoteDataSource to be added to the registry.</param>
        /// <exception cref="Exception"/>
        public void Add(string key, RemoteDataSource registryItem)
        {
            // Through IDictionary this throws if the key already exists, unlike TryAdd.
            _registry.Add(key, registryItem);
        }

        /// <summary>
        /// Adds a registry item to the registry.
        /// </summary>
        /// <param name="key">Key that will be used to identify the and retrieve the new registry item.</param>
        /// <param name="registryItem">Registry item of type RemoteDataSource to be added to the registry.</param>
        /// <returns>true if the element is successfully added; otherwise false.</returns>
        /// <exception cref="InvalidOperationException"/>
        public bool TryAdd(string key, RemoteDataSource registryItem)
        {
            return GetRegistryOrThrowIfNotConcurrentType().TryAdd(key, registryItem);
        }

        /// <summary>
        /// Gets the registry item for the supplied key. If the supplied key is not registered, this function throws a KeyNotFoundException.
        /// </summary>
        /// <param name="key">Registry item key as supplied at registry item registration time. If no key is supplied, the default key for the registry is used to identify the registry item.</param>
        /// <returns>RemoteDataSource registered at the supplied key.</returns>
        public RemoteDataSource? Get(string? key = null)
        {
            // A null key falls back to the default key, then to "", and throws
            // KeyNotFoundException if nothing is registered there.
            return _registry[key ?? DefaultDataSourceKey ?? ""];
        }

        /// <summary>
        /// Gets all registry items of type RemoteDataSource registered in the registry.
        /// </summary>
        /// <remarks>
        /// Supported on all target framework versions.
        /// </remarks>
        /// <returns>
        /// List&lt;RemoteDataSource&gt; containing all registry items registered in the registry.
        /// </returns>
        public List<RemoteDataSource>? GetAll()
        {
            // Values is a snapshot of the concurrent dictionary, so the list does not change with
            // later registrations.
            ICollection<RemoteDataSource> resultSet = _registry.Values;
            return (resultSet is not null ? resultSet.ToList() : null);
        }

        /// <summary>
        /// Determines whether the registry contains a specific registry item associated with the supplied key.
        /// </summary>
        /// <remarks>
        /// Supported on all target framework versions.
        /// </remarks>
        /// <param name="key">Registry item key as supplied at registry item registration time. If no key is supplied, the default key for the registry is used to identify the registry item.</param>
        /// <param name="registryItem">If the supplied key corresponds to a connection that exists in the registry, the value associated with that registry item's key is stored in this variable.</param>
        /// <returns>True if the registry contains a connection registered at the supplied key; otherwise false. This function is true/false safe and will return false if the supplied key does not have a matching connection in the registry.</returns>
        /// <exception cref="InvalidOperationException"/>
        public bool TryGet(string? key, out RemoteDataSource? registryItem)
        {
            // A null key resolves in the same order as Get, but a missing entry returns false
            // instead of throwing.
            return _registry.TryGetValue(key ?? DefaultDataSourceKey ?? "", out registryItem);
        }

        /// <summary>
        /// Removes all of the registry items in the registry.
        /// </summary>
        /// <remarks>
        /// Supported on all target framework versions.
        /// </remarks>
        /// <exception cref="Exception"/>
        public void Clear()
        {
            _registry.Clear();
        }

        /// <summary>
        /// Determines whether the registry contains a registry item associated with the supplied key.
        /// </summary>
        /// <remarks>
        /// Supported on all target framework versions.
        /// WILL throw an exception if key is null.
        /// </remarks>
        /// <param name="key">Registry item key as supplied at registry item registration time.</param>
        /// <returns>True if a registry item exists in the registry for the supplied key; otherwise false.</returns>
        /// <exception cref="Exception"/>
        public bool ContainsKey(string key)
        {
            return _registry.ContainsKey(key);
        }

        /// <summary>
        /// Removes the first registry item encountered with a matching key as supplied.
        /// </summary>
        /// <remarks>
        /// Supported on all target framework versions.
        /// WILL throw an exception if any parameter is null.
        /// </remarks>
        /// <param name="key">Registry item key as supplied at registry item registration time.</param>
        /// <returns>True if the registry item is successfully removed from the registry; otherwise false.
        /// This function returns false if the supplied key does not match a registry item in the registry.</returns>
        /// <exception cref="Exception"/>
        public bool Remove(string key)
        {
            return _registry.Remove(key);
        }

        /// <summary>
        /// Removes a connection from the registry for the supplied key if such a connection has been registered. When successful, the "registryItem" parameter will contain the connection that was removed.
        /// </summary>
        /// <remarks>
        /// Supported on all target framework versions.
        /// WILL throw an exception if any parameter is null.
        /// </remarks>
        /// <param name="key">Registry item key as supplied at registry item registration time.</param>
        /// <param name="registryItem">If the supplied key corresponds to a connection that is registered in the registry, the value associated with that registry item's key is stored in this variable.</param>
        /// <returns>true if the connection that was associated with the supplied key is successfully removed from the registry; otherwise false. This function returns false if the supplied key does not match a registered registry item.</returns>
        /// <exception cref="Exception"/>
        public bool TryRemove(string key, out RemoteDataSource? registryItem)
        {
            return GetRegistryOrThrowIfNotConcurrentType().TryRemove(key, out registryItem);
        }

        /// <summary>
        /// Compares an existing RemoteDataSource registry item in the registry against a supplied RemoteDataSource registry item.
        /// If they're the same, updates previously compared connection key in the registry with a new connection registry item. Returns false if they're not the same.
        /// </summary>
        /// <remarks>
        /// Supported on all target framework versions.
        /// Use this method to swap the connection in a registry item.
        /// </remarks>
        /// <param name="key">Registry item key as supplied at registry item registration time.</param>
        /// <param name="newRegistryItem">New connection registry item relative to comparisonRegistryItem that will replace the existing connection registry item that was registered at the supplied key if it's the same as the supplied comparisonRegistryItem.</param>
        /// <param name="comparisonRegistryItem">Existing/Prior connection registry item that the currently registered connection registry item within the registry will be compared against.</param>
        /// <returns>True if the registered connection is successfully updated; otherwise false.
        /// This function returns false if the supplied comparisonRegistryItem parameter and currently registered connection registry item are not the same.</returns>
        /// <exception cref="InvalidOperationException"/>
        public bool TryUpdate(string key, RemoteDataSource newRegistryItem, RemoteDataSource comparisonRegistryItem)
        {
            return GetRegistryOrThrowIfNotConcurrentType().TryUpdate(key, newRegistryItem, comparisonRegistryItem);
        }

        /// <summary>
        /// Adds a registry item to the registry by supplying a factory function that will be used to generate a new registry item of registry item.
        /// </summary>
        /// <remarks>
        /// Supported on all target framework versions.
        /// This function WILL throw an exception if the supplied factory function is null.
        /// </remarks>
        /// <param name="key">Registry item key as supplied at registry item registration time.</param>
        /// <param name="registryItemFactory">Factory function to be called to create a new registry item instance.</param>
        /// <returns>Newly created registry item instance.</returns>
        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="OverflowException"/>
        public RemoteDataSource GetOrAdd(string key, Func<string, RemoteDataSource> registryItemFactory)
        {
            // The factory may run more than once under contention, though only one result is
            // stored.
            return GetRegistryOrThrowIfNotConcurrentType().GetOrAdd(key, (k) => registryItemFactory(k));
        }

        /// <summary>
        /// Adds a registry item to the registry if one is not yet associated with the supplied registry item key.
        /// </summary>
        /// <remarks>
        /// Supported on all target framework versions.
        /// This function WILL throw an exception if the supplied connection is null.
        /// </remarks>
        /// <param name="key">Registry item key as supplied at registry item registration time.</param>
        /// <param name="registryItem">Registry item to add if no registry item with the supplied key is already registered in the registry.</param>
        /// <returns>
        /// The item registered in this registry with the supplied registry item key value.
        /// If the key value does not exist in the registry prior to this function call, the value of newRegistryItem is returned.
        /// </returns>
        /// <exception cref="ArgumentNullException"/>
        public RemoteDataSource GetOrAdd(string key, RemoteDataSource registryItem)
        {
            return GetRegistryOrThrowIfNotConcurrentType().GetOrAdd(key, registryItem);
        }

        /// <summary>
        /// Uses the specified functions to add a registry item to the registry if the key does not already exist, or to update a registry item if the key does not already exist.
        /// </summary>
        /// <remarks>
        /// Supported on all target framework versions.
        /// This function WILL throw an exception if the supplied connection key is null.
        /// This function WILL throw an exception if the supplied addRegistryItemFactory function is null.
        /// This function WILL throw an exception if the supplied updateConnectionFactory function is null.
        /// </remarks>
        /// <param name="key">The registry item key to be added or whose value should be updated.</param>
        /// <param name="addRegistryItemFactory">The function used to generate a registry item for an absent key.</param>
        /// <param name="updateRegistryItemFactory">The function used to generate a new registry item for an existent key based on the key's existing registry item.</param>
        /// <returns>The new value for the registry item at the key. This will either be registryItem (if the key was absent) or the result of updateConnectionFactory (if the key was present).</returns>
        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="OverflowException"/>
        /// <exception cref="Exception"/>
        public RemoteDataSource AddOrUpdate(string key, Func<string, RemoteDataSource> addRegistryItemFactory, Func<string, RemoteDataSource, RemoteDataSource> updateRegistryItemFactory)
        {
            // Under contention either factory may run more than once for the same key.
            return GetRegistryOrThrowIfNotConcurrentType().AddOrUpdate(key, (k) => addRegistryItemFactory(k), (k, existingItem) => updateRegistryItemFactory(k, existingItem));
        }

        /// <summary>
        /// Uses the specified functions to add a registry item to the registry if the key does not already exist, or to update a registry item if the key does not already exist.
        /// </summary>
        /// <remarks>
        /// Supported on all target framework versions.
        /// This function WILL throw an exception if the supplied connection key is null.
        /// This function WILL throw an exception if the supplied addRegistryItemFactory connection is null.
        /// This function WILL throw an exception if the supplied updateConnectionFactory function is null.
        /// </remarks>
        /// <param name="key">The registry item key to be added or whose value should be updated.</param>
        /// <param name="addRegistryItem">Registry item to use as the replacement value/registry item if the supplied registry item key value does not exist in the registry already.</param>
        /// <param name="updateRegistryItemFactory">The function used to generate a new registry item for an existent key based on the key's existing registry item.</param>
        /// <returns>The new value for the registry item at the key. This will either be dbElement (if the key was absent) or the result of updateConnectionFactory (if the key was present).</returns>
        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="OverflowException"/>
        /// <exception cref="Exception"/>
        public RemoteDataSource AddOrUpdate(string key, RemoteDataSource addRegistryItem, Func<string, RemoteDataSource, RemoteDataSource> updateRegistryItemFactory)
        {
            return GetRegistryOrThrowIfNotConcurrentType().AddOrUpdate(key, addRegistryItem, (k, existingItem) => updateRegistryItemFactory(k, existingItem));
        }

        /// <summary>
        /// Gets a new enumeration instance against the connection registry that exposes the <see cref="IEnumerator{KeyValuePair}"/> interface.
        /// This function is redirected to the Enumerator behaviour in the internal registry object.
        /// </summary>
        /// <returns>A new <see cref="IEnumerator{T}"/> that can enumerate this registry instance internal registry.</returns>
        public IEnumerator<KeyValuePair<string, RemoteDataSource>> GetEnumerator() => _registry.GetEnumerator();


        /// <summary>
        /// Gets a new enumeration instance against the connection registry that exposes the <see cref="IEnumerator{KeyValuePair}"/> interface.
        /// This function is redirected to the Enumerator behaviour in the internal registry object.
        /// </summary>
        /// <returns>A new <see cref="IEnumerator{T}"/> that can enumerate this registry instance internal registry.</returns>
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    }
}
