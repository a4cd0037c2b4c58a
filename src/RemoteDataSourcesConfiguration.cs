/*
 * Wraps a configured list of remote data sources; GetDefaultDatabaseSource returns the first
 * source with IsDefault set, or null if none is set or the list is missing.
 */
using System.Collections.Generic;
using System.Linq;

namespace CALLATIA.DataTransfer
{
    public class RemoteDataSourcesConfiguration
    {
        public const string DataSources = "DataSources";

        public DataSourcesConfigurationRemote? Remote { get; set; } = null;

        public RemoteDataSource? GetDefaultDatabaseSource()
        {
            return Remote?.Sources?.FirstOrDefault(x => x.IsDefault);
        }
    }

    public class DataSourcesConfigurationRemote
    {
        public List<RemoteDataSource>? Sources { get; set; } = null;
    }
}
