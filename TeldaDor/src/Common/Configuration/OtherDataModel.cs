using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows.Forms;
using IniParser;
using IniParser.Model;
using TeldaDor.ServicePart.Models.Server;

namespace TeldaDor.Common.Configuration
{
    public class OtherDataModel
    {
        private static readonly object SyncRoot = new Object();

        private readonly FileIniDataParser _parser;
        private string _oChequesDate;
        private int _oChequesCount;
        private int _iconPosX;
        private int _iconPosY;

        private readonly IniData _iniFile;
        private readonly string _originalFilePath;
        private readonly string _backupFilePath;
        private static volatile OtherDataModel _instance;

        /// <summary>
        /// Профиль пользовательской конфигурации, полученной с сервера
        /// </summary>
        public PosProfileResponseModel PosProfile { get; private set; }

        /// <summary>
        /// Lazily created singleton using double-checked locking. The field is volatile so other
        /// threads see the fully built instance.
        /// </summary>
        public static OtherDataModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (SyncRoot)
                    {
                        if (_instance == null)
                            _instance = new OtherDataModel();
                    }
                }
                return _instance;
            }
        }

        private OtherDataModel()
        {
            _parser = new FileIniDataParser();
            _originalFilePath = AppPaths.OtherDataFile;
            _backupFilePath = AppPaths.OtherDataBackupFile;

            if (!File.Exists(_originalFilePath))
            {
                Log.Info(this, "Other config file not exists, creating...");
                try
                {
                    // An empty file is created so that the first read has something to parse.
                    File.Create(_originalFilePath).Dispose();
                }
                catch (IOException)
                {
                    // ignored
                }
            }

            try
            {
                _iniFile = _parser.ReadFile(_originalFilePath);
            }
            catch (Exception)
            {
                // If the first read fails, the backup is copied over the original and the file is
                // read again below.
                RestoreFromBackup();
            }

            try
            {
                _iniFile = _parser.ReadFile(_originalFilePath);
            }
            catch (Exception ex)
            {
                // If the read still fails, the file is truncated and read as empty. The backup is
                // then deleted, so the damaged state is not restored again.
                Log.Error(this, "Failed to create ini file. File will be erased. Reason: " + ex.Message);
                try
                {
                    File.Create(_originalFilePath).Dispose();
                    _iniFile = _parser.ReadFile(_originalFilePath);
                }
                catch (Exception e2)
                {
                    Log.Error(this, "Failed to clear ini file: " + e2.Message);
                }

                File.Delete(_backupFilePath);
            }

            // A null _iniFile means nothing could be read, so all later saves become no-ops.
            if (_iniFile == null)
            {
                _oChequesCount = 0;
                _oChequesDate = GetCurrentDate();
            }
            else
            {
                KeyDataCollection data = _iniFile["cdata"];

                string ocheques = "0";
                string odate = GetCurrentDate();

                if (data != null)
                {
                    ocheques = data["o_cheques_count"] ?? "0";
                    odate = data["o_cheques_date"] ?? GetCurrentDate();
                }

                try
                {
                    _oChequesCount = Int32.Parse(ocheques);
                    _oChequesDate = odate;
                    // Resets the count straight away if the stored date is not today.
                    CheckChequesCount(null, null);
                }
                catch (Exception)
                {
                    _oChequesCount = 0;
                    _oChequesDate = GetCurrentDate();
                }

                try
                {
                    // This throws when the [cdata] section is absent, since data is then null. The
                    // catch turns that into position 0,0.
                    _iconPosX = Int32.Parse(data["iconPositionX"]);
                    _iconPosY = Int32.Parse(data["iconPositionY"]);
                }
                catch (Exception)
                {
                    _iconPosX = 0;
                    _iconPosY = 0;
                }
            }

            // PosProfile is loaded last, so the GetCurrentDate calls above do not yet apply the
            // server delta.
            PosProfile = PosProfileResponseModel.Load(_iniFile);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SavePosProfile(bool saveDriver)
        {
            if (_iniFile == null)
            {
                Log.Info(this, "Nowhere to save PosProfile - iniFile is null");
                return;
            }

            // Save pos profile
            CreateBackup();
            PosProfile.Save(_parser, _iniFile, AppPaths.OtherDataFile, saveDriver);
            Log.Info(this, "POS profile cached, save driver: " + saveDriver);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SetPosProfile(PosProfileResponseModel m)
        {
            // Set local POS profile
            PosProfile = m;
        }

        /// <summary>
        /// Start timer that counts time, needed to reset number of cheques captured via Gift/Incoming (without KKM)
        /// </summary>
        public void StartTimeChecker()
        {
            // The timer is never stopped and no reference to it is kept. Each call adds another
            // 30-second check.
            var timer = new System.Timers.Timer();
            timer.Elapsed += new ElapsedEventHandler(CheckChequesCount);
            timer.Interval = 30000;
            timer.Start();
        }

        /// <summary>
        /// Uses local-time "dd/MM/yyyy" shifted by the server delta. A day change is detected by
        /// comparing these strings, so the format must not change.
        /// </summary>
        private string GetCurrentDate()
        {
            long timestamp = JavaSystem.CurrentTimeMillis();

            // Consider server timestamp if available
            if (PosProfile != null) timestamp += PosProfile.Delta;

            var localDateTime = JavaSystem.Jan1St1970.AddMilliseconds(timestamp).ToLocalTime();
            return localDateTime.ToString("dd/MM/yyyy");
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        [SuppressMessage("ReSharper", "CompareOfFloatsByEqualityOperator")]
        public int NotifyChequeCaptured(long amount)
        {
            // The date check runs first so that the first cheque of a new day starts from zero.
            CheckChequesCount(null, null);
            // A zero amount changes nothing, a positive one counts up and a negative one counts
            // down. The count can go below zero.
            if (amount != 0)
            {
                if (amount > 0) _oChequesCount++;
                else _oChequesCount--;
            }

            Save();
            return _oChequesCount;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        [SuppressMessage("ReSharper", "CompareOfFloatsByEqualityOperator")]
        public int NotifyChequeCaptured(double amount)
        {
            CheckChequesCount(null, null);
            if (amount != 0)
            {
                if (amount > 0) _oChequesCount++;
                else _oChequesCount--;
            }

            Save();
            return _oChequesCount;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void CheckChequesCount(object source, ElapsedEventArgs e)
        {
            string dateToday = GetCurrentDate();
            if (string.Equals(dateToday, _oChequesDate)) return;

            Log.Info(this, "Difference between dates, resetting cheques");
            ResetCheques();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public int ResetCheques()
        {
            _oChequesCount = 0;
            _oChequesDate = GetCurrentDate();
            Save();
            return _oChequesCount;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public int GetChequesCount()
        {
            return _oChequesCount;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public int GetIconPositionX()
        {
            return _iconPosX;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public int GetIconPositionY()
        {
            return _iconPosY;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SetIconPosition(int x, int y)
        {
            _iconPosX = x;
            _iconPosY = y;
            SaveIcon();
        }

        /// <summary>
        /// Writes only the icon keys. Returns false when there is no file or the write fails.
        /// </summary>
        private bool SaveIcon()
        {
            if (_iniFile == null) return false;

            CreateBackup();

            if (!_iniFile.Sections.ContainsSection("cdata"))
            {
                _iniFile.Sections.AddSection("cdata");
            }

            _iniFile["cdata"]["iconPositionX"] = Convert.ToString(_iconPosX);
            _iniFile["cdata"]["iconPositionY"] = Convert.ToString(_iconPosY);

            try
            {
                _parser.WriteFile(_originalFilePath, _iniFile);
            }
            catch (Exception e)
            {
                Log.Error(this, "Failed to save " + _originalFilePath + ": " + e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Saves the count, date and icon position together. Returns false when there is no file or
        /// the write fails.
        /// </summary>
        private bool Save()
        {
            if (_iniFile == null) return false;

            CreateBackup();

            if (!_iniFile.Sections.ContainsSection("cdata"))
            {
                _iniFile.Sections.AddSection("cdata");
            }

            _iniFile["cdata"]["o_cheques_count"] = Convert.ToString(_oChequesCount);
            _iniFile["cdata"]["o_cheques_date"] = _oChequesDate;
            _iniFile["cdata"]["iconPositionX"] = Convert.ToString(_iconPosX);
            _iniFile["cdata"]["iconPositionY"] = Convert.ToString(_iconPosY);

            try
            {
                _parser.WriteFile(_originalFilePath, _iniFile);
            }
            catch (Exception e)
            {
                Log.Error(this, "Failed to save " + _originalFilePath + ": " + e.Message);
                return false;
            }

            return true;
        }

        private void RestoreFromBackup()
        {
            Log.Info(this, "Original file seems damaged, restroring from backup");
            if (!File.Exists(_backupFilePath))
            {
                Log.Error(this, "Backup not found!");
            }
            else
            {
                try
                {
                    // Deletes first because File.Copy without overwrite fails if the target
                    // exists.
                    File.Delete(_originalFilePath);
                    File.Copy(_backupFilePath, _originalFilePath);
                    Log.Info(this, "Backup restored");
                }
                catch (Exception ex)
                {
                    Log.Error(this, "Error while restoring backup file: " + ex.Message);
                }
            }
        }

        private void CreateBackup()
        {
            try
            {
                File.Delete(_backupFilePath);
                File.Copy(_originalFilePath, _backupFilePath);
            }
            catch (Exception ex)
            {
                Log.Error(this, "Error while creating backup file: " + ex.Message);
            }
        }
    }
}
