/*
 * Describes a string-keyed registry of remote data sources with a default entry and a shared
 * IHttpClientFactory. Its members follow the ConcurrentDictionary shape (GetOrAdd, AddOrUpdate,
 * TryRemove, TryUpdate with a comparison value), so implementations can offer the same atomic add
 * and update forms.
 */
using System.Collections.Generic;
using System.Net.Http;

namespace CALLATIA.DataTransfer
{
    /// <summary>
    /// T only types DefaultDataSource. Every other member works on the base RemoteDataSource, so
    /// callers need a cast to reach T.
    /// </summary>
    public interface IRemoteDataSourceRegistry<T> where T : RemoteDataSource
    {
        string DefaultDataSourceKey { get; }
        T DefaultDataSource { get; }
        IHttpClientFactory HttpClientFactory { get; }
        RemoteDataSource this[string key] { get; }
        int Count { get; }
        void Add(string key, RemoteDataSource registryItem);
        RemoteDataSource AddOrUpdate(string key, RemoteDataSource addRegistryItem, System.Func<string, RemoteDataSource, RemoteDataSource> updateRegistryItemFactory);
        RemoteDataSource AddOrUpdate(string key, System.Func<string, RemoteDataSource> addRegistryItemFactory, System.Func<string, RemoteDataSource, RemoteDataSource> updateRegistryItemFactory);
        void Clear();
        bool ContainsKey(string key);
        /// <summary>
        /// When omitted, key is default(string), which is null.
        /// </summary>
        RemoteDataSource Get(string key = default);
        List<RemoteDataSource> GetAll();
        IEnumerator<KeyValuePair<string, RemoteDataSource>> GetEnumerator();
        RemoteDataSource GetOrAdd(string key, RemoteDataSource registryItem);
        RemoteDataSource GetOrAdd(string key, System.Func<string, RemoteDataSource> registryItemFactory);
        bool Remove(string key);
        bool TryAdd(string key, RemoteDataSource registryItem);
        bool TryGet(string key, out RemoteDataSource registryItem);
        bool TryRemove(string key, out RemoteDataSource registryItem);
        bool TryUpdate(string key, RemoteDataSource newRegistryItem, RemoteDataSource comparisonRegistryItem);
    }
}
