/*
 * Reads and writes string entries in the appSettings section of a .NET configuration file, either
 * the running executable's own config or one named by path. Each call opens the file afresh and
 * holds no state between calls. A setter adds a key that is absent or overwrites one that exists,
 * then saves and refreshes the cached section. A getter returns an empty string for a missing key,
 * so callers cannot tell a missing key from one stored as empty.
 */
using System.Configuration;

namespace SOLRINIX.Base
{
    public class AppSettings
    {
       
        /// <summary>
		/// 设置配置项
		/// </summary>
		/// <param name="key">键</param>
		/// <param name="value">值</param>
        public static void SetValue(string key, string value)
		{
            // Opens the running executable's own config file.
            Configuration localConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // The indexer yields null for an absent key; calling Add on a key that already exists
            // would instead append a second value, so the branch keeps one value per key.
            if (localConfig.AppSettings.Settings[key] == null)
            {
                localConfig.AppSettings.Settings.Add(key, value);
            }
            else
            {
                localConfig.AppSettings.Settings[key].Value = value;
            }

            // Modified saves only what changed; RefreshSection then drops the process's cached
            // appSettings, so later ConfigurationManager.AppSettings reads see the new value.
            localConfig.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");

		}

        /// <summary>
		 /// 获取配置项
		 /// </summary>
		 /// <param name="key">键</param>
		 /// <returns></returns>
        public static string GetValue(string key)
		 {
             Configuration localConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

		     if (localConfig.AppSettings.Settings[key] == null)
		     {
		         // A missing key gives an empty string instead of null, so callers can use the
		         // result without a null check.
		         return "";
		     }
		  		
			return localConfig.AppSettings.Settings[key].Value;
		}

		
        ///<summary>
		/// 根据配置文件路径设置配置参数
		 /// </summary>
		/// <param name="key">键</param>
		/// <param name="value">值</param>
		/// <param name="configName">配置文件路径</param>
        public static void SetValue(string key, string value,string configName)
        {
            ExeConfigurationFileMap filemap = new ExeConfigurationFileMap();
            // The mapped file is treated as if it were the executable's config, so the same
            // AppSettings API works on any config file by path.
            filemap.ExeConfigFilename = configName;
            Configuration localConfig = ConfigurationManager.OpenMappedExeConfiguration(filemap, ConfigurationUserLevel.None);
            if (localConfig.AppSettings.Settings[key] == null)
            {
                localConfig.AppSettings.Settings.Add(key, value);
            }
            else
            {
                localConfig.AppSettings.Settings[key].Value = value;
            }

            localConfig.Save(ConfigurationSaveMode.Modified);
            // The refresh targets the running application's cached appSettings section.
            ConfigurationManager.RefreshSection("appSettings");

        }

        /// <summary>
        /// 根据配置文件路径获取配置参数
        /// </summary>
        /// <param name="key">键</param>
        /// <param name="configName">配置文件路径</param>
        /// <returns></returns>
        public static string GetValue(string key, string configName)
        {
            ExeConfigurationFileMap filemap = new ExeConfigurationFileMap();
            filemap.ExeConfigFilename = configName;
            Configuration localConfig = ConfigurationManager.OpenMappedExeConfiguration(filemap, ConfigurationUserLevel.None);
            // A missing key gives an empty string, as in the single-argument getter.
            if (localConfig.AppSettings.Settings[key] == null)
            {
                return "";
            }

            return localConfig.AppSettings.Settings[key].Value;
        }
    }
}
