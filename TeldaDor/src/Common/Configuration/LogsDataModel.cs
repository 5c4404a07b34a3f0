using System;
using System.Collections.Generic;
using IniParser.Model;

namespace TeldaDor.Common.Configuration
{
    public class LogsDataModel
    {
        /// <summary>
        /// Default levels when the section or the "level" key is absent. Debug is left out unless
        /// listed.
        /// </summary>
        private readonly List<LogLevel> _logLevels = new List<LogLevel>
        {
             LogLevel.Error, LogLevel.Fatal, LogLevel.Warn, LogLevel.Info
        };

        private const long BytesInMegaByte = 1048576L;
        private readonly long _maxFileSize = 100L * BytesInMegaByte;

        public enum LogLevel
        {
            Info = 0,
            Warn = 1,
            Error = 2,
            Fatal = 3,
            Debug = 4
        }

        public List<LogLevel> LogLevels
        {
            get { return _logLevels; }
        }

        public long MaxFileSize
        {
            get { return _maxFileSize; }
        }

        private LogsDataModel(string logLevels, string maxFileSize)
        {
            if (!string.IsNullOrEmpty(logLevels))
            {
                try
                {
                    // Names are separated by '|' and are case-sensitive, for example "Info|Debug".
                    // One bad name resets the whole list to the defaults.
                    string[] localLogLevels = logLevels.Split('|');
                    _logLevels = new List<LogLevel>();
                    for (int i = 0; i < localLogLevels.Length; i++)
                    {
                        _logLevels.Add((LogLevel)Enum.Parse(typeof(LogLevel), localLogLevels[i]));
                    }
                }
                catch (Exception)
                {
                    _logLevels = new List<LogLevel> { LogLevel.Error, LogLevel.Fatal, LogLevel.Warn, LogLevel.Info };
                }
            }
            else
                _logLevels = new List<LogLevel> { LogLevel.Error, LogLevel.Fatal, LogLevel.Warn, LogLevel.Info };

            // Error and Fatal are always added, even when the configured list leaves them out.
            if (!_logLevels.Contains(LogLevel.Error)) _logLevels.Add(LogLevel.Error);
            if (!_logLevels.Contains(LogLevel.Fatal)) _logLevels.Add(LogLevel.Fatal);

            if (!string.IsNullOrEmpty(maxFileSize))
            {
                try
                {
                    // The value is taken as bytes, not megabytes. The default is 100 * 1048576 =
                    // 104857600.
                    _maxFileSize = long.Parse(maxFileSize);
                }
                catch (Exception)
                {
                    _maxFileSize = 100L * BytesInMegaByte;
                }
            }
            else
                _maxFileSize = 100L * BytesInMegaByte;
        }

        public static LogsDataModel Load(KeyDataCollection iniLogs)
        {
            if (iniLogs == null)
            {
                return new LogsDataModel(null, null);
            }

            return new LogsDataModel(iniLogs["level"], iniLogs["max_file_size"]);
        }
    }
}
