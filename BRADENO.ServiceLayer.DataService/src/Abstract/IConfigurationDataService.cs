using BRADENO.BusinessObjects;
using System.Threading.Tasks;

namespace BRADENO.ServiceLayer.DataService.Abstract
{
    /// <summary>
    /// Supplies the configuration and the folders data services read and write.
    /// </summary>
    public interface IConfigurationDataService
    {
        /// <summary>
        /// Load the configuration.json
        /// </summary>
        Task<Configuration> GetAsync(bool reload);

        /// <summary>
        /// Load the configuration.json
        /// </summary>
        Configuration Get(bool reload = false);

        /// <summary>
        /// Save the config file and send a <see cref="BRADENO.BusinessObjects.Messages.ConfigurationMesssage" />
        /// </summary>
        void Save(Configuration configuration);

        /// <summary>
        /// Save the config file and send a <see cref="BRADENO.BusinessObjects.Messages.ConfigurationMesssage" />
        /// </summary>
        Task SaveAsync(Configuration configuration);

        string GetDataDirectory();

        /// <summary>
        /// Root folder under which the tunnel service keeps one subfolder per tunnel.
        /// </summary>
        string GetHKVerticalDataDirectory();
        string GetExportDirectory();

        string GetLogDirectory();

    }
} 
