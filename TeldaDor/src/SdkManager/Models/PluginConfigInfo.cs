/*
 * Loads a plugin's XML configuration from the data directory during construction, creating and
 * saving a default instance when no file exists. The result is exposed as a state plus the config
 * object: Loaded with a config, or Damaged with no config when creation or deserialization failed.
 * The plugin type serves both as the XmlSerializer type and as the type constructed for defaults.
 */
using TeldaDor.Common;
using VelsaRo.SDK;

using System;
using System.IO;
using System.Xml.Serialization;

namespace TeldaDor.SdkManager.Models
{
    internal class PluginConfigInfo
    {
        public enum ConfigState { Loaded, Damaged }

        private readonly Type _type;
        private readonly AppDomain _domain;
        private IPluginConfig _config;
        private readonly string _configFilePath;
        private readonly ILog _logger;
        /// <summary>
        /// Starts as Loaded and can only move to Damaged, which happens only inside LoadConfig.
        /// </summary>
        private ConfigState _configState = ConfigState.Loaded;

        public PluginConfigInfo(Type type, AppDomain domain, ILog logger)
        {
            // The file name drops the prefix "VelsaRo.Plugin.". For example,
            // VelsaRo.Plugin.Foo.Config gives plugin.Foo.Config.xml.
            string typeName = type.FullName;
            // IndexOf finds the prefix anywhere in the name, so X.VelsaRo.Plugin.Foo also becomes
            // X.Foo.
            int indexOfPrefix = typeName.IndexOf("VelsaRo.Plugin.", StringComparison.InvariantCulture);

            if (indexOfPrefix != -1)
                typeName = typeName.Remove(indexOfPrefix, "VelsaRo.Plugin.".Length);

            _configFilePath = Path.Combine(AppPaths.DataDirectory, "plugin." + typeName + ".xml");
            _type = type;
            _domain = domain;
            _logger = logger;

            LoadConfig();
        }

        public ConfigState GetState()
        {
            return _configState;
        }

        public IPluginConfig GetConfig()
        {
            // Null when the state is Damaged.
            return _config;
        }

        private void LoadConfig()
        {
            if (!File.Exists(_configFilePath))
            {
                // Config does not exist. Try to make a new config using standard constructor.
                try
                {
                    _config = (IPluginConfig) Activator.CreateInstanceFrom(
                        _domain,
                        _type.Assembly.ManifestModule.FullyQualifiedName,
                        _type.FullName
                        ).Unwrap();
                    //...and save new config.
                    Save();
                }
                catch (Exception e)
                {
                    _logger.Error(this, "Error while creating config instance: " + e.Message);
                    _configState = ConfigState.Damaged;
                }
            }
            else
            {
                try
                {
                    _logger.Info(this, "Trying to read file:" + _configFilePath);
                    using (Stream stream = new FileStream(_configFilePath, FileMode.Open))
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            var xmlSerializer = new XmlSerializer(_type);
                            // A file whose content does not match the plugin's config type throws
                            // here and marks the config Damaged.
                            _config = (IPluginConfig)xmlSerializer.Deserialize(reader);
                        }
                    }
                }
                catch (Exception e)
                {

                    _logger.Info(this, "Error while trying to deserialize config (" + e.Message + "), mark as damaged");
                    // XmlSerializer wraps parse errors in an outer exception, so the inner message
                    // carries the detail.
                    if (e.InnerException != null)
                        _logger.Info(this, "Inner :" + e.InnerException.Message);
                    _configState = ConfigState.Damaged;
                }
            }
        }

        private void Save()
        {
            // Nothing is written when creating the default config failed.
            if (_config == null)
                return;
            
            // A failed save keeps the default config in memory with the state still Loaded.
            try
            {
                // FileMode.Create overwrites any existing file.
                using (Stream stream = new FileStream(_configFilePath, FileMode.Create))
                {
                    XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                    // Mapping an empty prefix to an empty namespace keeps the xsi and xsd
                    // declarations off the root element.
                    ns.Add("", "");
                    var xmlSerializer = new XmlSerializer(_type);
                    xmlSerializer.Serialize(stream, _config, ns);
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }
}
