/*
 * Resolves the folder layout the program uses: the install folder, a per-user config folder under
 * roaming application data, driver folders, and default working folders under the user's documents
 * folder. The config and driver data getters create their folder on first use. The document folder
 * getters only combine paths and never touch the disk.
 */
using System;
using System.IO;
using NLog;


namespace BRADENO.ServiceLayer.DataService.Concrete
{
    public class PathInfo
    {
        private static readonly Logger Logger = LogManager.GetLogger("PathInfo");
        

        /// <summary>
        /// Returns AppContext.BaseDirectory. If that is null or empty, it logs an error and returns
        /// an empty string, and DriverDirectory then combines "Drivers" onto that empty value.
        /// </summary>
        public static string ProgramDirectory()
        {
            var programDirectory = AppContext.BaseDirectory;
            if (string.IsNullOrEmpty(programDirectory))
            {
                Logger.Error("Program directory is empty!");
                return string.Empty;
            }
            return programDirectory;
        }

        public static string ConfigDirectory()
        {
            // DoNotVerify returns the path even when the folder does not exist yet, so
            // CreateDirectory below can build the whole chain of subfolders in one call.
            var config = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "Belrenex", "BRADENO");
            if (!Directory.Exists(config))
            {
                Logger.Debug("Creating config directory: " + config);
                Directory.CreateDirectory(config);
            }
            return config;
        }

        /// <summary>
        /// The driver folder next to the program is only looked up, never created. Callers get null
        /// rather than a path when it is missing, so they must check before combining file names
        /// onto it.
        /// </summary>
        public static string DriverDirectory()
        {
            var dir = Path.Combine(ProgramDirectory(), "Drivers");
            if (!Directory.Exists(dir))
            {
                Logger.Error("Driver directory not found!");
                return null;
            }
            return dir;
        }

        public static string DriverDataDirectory()
        {
            // Going through ConfigDirectory first means the config folder exists before this
            // subfolder is checked and created inside it.
            var dir = Path.Combine(ConfigDirectory(), "Drivers");
            if (!Directory.Exists(dir))
            {
                Logger.Debug("Creating driver data directory: " + dir);
                Directory.CreateDirectory(dir);
            }
            return dir;
        }

        public static string FilenameConfig()
        {
            return Path.Combine(ConfigDirectory(), "BRADENO.xml");
        }

        public static string DefaultDirectory()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.DoNotVerify), "Belrenex", "BRADENO");
        }

        public static string DefaultDataDirectory()
        {
            return Path.Combine(DefaultDirectory(), "Data");
        }

        public static string DefaultExportDirectory()
        {
            return Path.Combine(DefaultDirectory(), "Export");
        }
        public static string DefaultHKVerticalDirectory()
        {
            return Path.Combine(DefaultDirectory(), "HKVertical");
        }

        public static string DefaultLogDirectory()
        {
            return Path.Combine(DefaultDirectory(), "Logs");
        }
    }
}
