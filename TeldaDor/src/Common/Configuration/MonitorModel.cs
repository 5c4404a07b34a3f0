using System;
using IniParser.Model;
using TeldaDor.ServicePart;

namespace TeldaDor.Common.Configuration
{
    public class MonitorModel
    {
        public static readonly int Timeout_NotSet = -1;

        private MonitorModel(bool mEnabled, MonitoringTypes type, int timeout)
        {
            // In demo builds monitoring is always off, whatever the ini says.
            IsEnabled = VersionControl.IsDemo ? false : mEnabled; // in demo monitoring is disabled
            Type = type;
            Timeout = timeout;
        }

        /// <summary>
        /// Monitoring enabled
        /// </summary>
        public bool IsEnabled { get; private set; }
        /// <summary>
        /// Monitoring type
        /// </summary>
        public MonitoringTypes Type { get; private set; }
        /// <summary>
        /// Monitoring request send interval
        /// </summary>
        public int Timeout { get; private set; }

        public enum MonitoringTypes
        {
            Socket = 0,

            IO = 1,

            SIO = 3
        }

        /// <summary>
        /// Load from ini
        /// </summary>
        /// <param name="inimonitor"></param>
        /// <returns></returns>
        public static MonitorModel Load(KeyDataCollection inimonitor)
        {
            // SIO is the fallback when the type is missing or unknown. Enum.TryParse also accepts
            // numeric strings, so "2" would give a value outside the named members.
            MonitoringTypes type = MonitoringTypes.SIO;

            if (inimonitor.ContainsKey("type"))
            {
                bool parsed = Enum.TryParse(inimonitor["type"], out type);
                if (!parsed) type = MonitoringTypes.SIO;
            }

            // -1 (Timeout_NotSet) means no interval was configured or the value failed to parse.
            int timeout = Timeout_NotSet;
            if (inimonitor.ContainsKey("timeout"))
            {
                bool parsed = Int32.TryParse(inimonitor["timeout"], out timeout);
                if (!parsed) timeout = Timeout_NotSet;
            }

            // Boolean.Parse throws if "enabled" is missing or not true/false, so that key is
            // required.
            return new MonitorModel(Boolean.Parse(inimonitor["enabled"]), type, timeout);
        }
    }
}
