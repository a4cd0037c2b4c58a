/*
 * Holds the remote data source settings and a name constant, and finds the first source flagged as
 * default.
 */
using System.Linq;

namespace CALLATIA.DataTransfer
{
    public class DataSourcesConfiguration
    {
        public const string DataSources = "DataSources";

        public DataSourcesConfigurationRemote? Remote { get; set; }

        // First source marked as default, or null
        public RemoteDataSource GetDefaultDatabaseSource()
        {
            // The null-conditional chain also yields null when Remote or its Sources list is
            // missing.
            return this.Remote?.Sources?.FirstOrDefault(x => x.IsDefault);
        }
    }
}
