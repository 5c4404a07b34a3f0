/*
 * Loads the INI configuration into static models and keeps a ".back" copy beside it. Init must run
 * first: it checks write permission, parses the file, falls back to the backup on a parse error or
 * missing sections, resolves the device id, builds the models from sections and credential files,
 * then refreshes the backup. Later calls such as SaveKkmData, ModifyData and SetPosProfile work on
 * the same in-memory _ini and file path. Every method touching that shared state is marked
 * Synchronized, which on static methods locks on the type, so these calls run one at a time.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using IniParser;
using IniParser.Exceptions;
using IniParser.Model;
using TeldaDor.Common;
using TeldaDor.ServicePart.Models.Server;
using TeldaDor.ServicePart.Utils;
using TeldaDor.Common.Configuration.ScreenModes;
using System.Security.AccessControl;
using System.Security.Principal;
using TeldaDor.Common.Credentials;
using System.Runtime.CompilerServices;

namespace TeldaDor.Common.Configuration
{
    public static class Config
    {
        /// <summary>
        /// Passing false means no byte-order mark is written when the parser saves the file.
        /// </summary>
        public static readonly System.Text.Encoding Encoding =
            new UTF8Encoding(false);

        // Config parser
        static readonly FileIniDataParser Parser = new FileIniDataParser();
        
        // Filename

        static string _file;
        /// <summary>
        /// Set by Init to the config path plus ".back"; it stays null until then, so backup and
        /// restore need Init first.
        /// </summary>
        static string _backupFile;

        // Config

        static IniData _ini;
        
        /// <summary>
        /// These models get values only inside Init, so they stay unset until Init has run.
        /// </summary>
        public static KkmDataModel KkmData { get; private set; }
        public static CredentialsModel ServiceCredentials { get; private set; }
        public static CredentialsModel GuiCredentials { get; private set; }
        public static MonitorModel Monitor { get; private set; }
        public static ProxyModel Proxy { get; private set; }
        public static GuiDataModel Gui { get; private set; }
        public static string DeviceGuid { get; private set; }        

        /// <summary>
        /// Starts from a model loaded with no section, so Logs has a value before Init replaces it
        /// with one built from [logs].
        /// </summary>
        static LogsDataModel _logs = LogsDataModel.Load(null);
        public static LogsDataModel Logs
        {
            get
            {
                return _logs;
            }
        }

        /// <summary>
        /// Reads both explicit and inherited ACL rules as SIDs and counts rules for every identity,
        /// not only the current user. The result is true only if some rule allows Write and none
        /// denies it. Example: Users allowed Modify plus Everyone denied Write gives false.
        /// </summary>
        private static bool HasWritePermissionOnDir(string path)
        {
            var writeAllow = false;
            var writeDeny = false;
            DirectorySecurity accessControlList;
            try
            {
                accessControlList = Directory.GetAccessControl(path);
            }
            catch (PlatformNotSupportedException)
            {
                // No ACLs here (Mono): the file only has to be writable.
                return !new FileInfo(path).IsReadOnly;
            }
            if (accessControlList == null)
                return false;
            var accessRules = accessControlList.GetAccessRules(true, true,
                                        typeof(SecurityIdentifier));
            if (accessRules == null)
                return false;

            foreach (FileSystemAccessRule rule in accessRules)
            {
                // FileSystemRights.Write is a combined flag, so a rule granting only WriteData
                // lacks the other Write bits and is skipped.
                if ((FileSystemRights.Write & rule.FileSystemRights) != FileSystemRights.Write)
                    continue;

                if (rule.AccessControlType == AccessControlType.Allow)
                    writeAllow = true;
                else if (rule.AccessControlType == AccessControlType.Deny)
                    writeDeny = true;
            }
            return writeAllow && !writeDeny;
        }
        
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void Init(string f)
        {
            // Checked before any state changes, so a refused Init leaves the previous file, _ini
            // and models in place.
            if (!HasWritePermissionOnDir(f))
                throw new System.Security.SecurityException("Ошибка прав доступа к данным");
            
            Log.Info("Config", "Loading config from file: " + f);
            
            Valid = true;
            _file = f;
            // Example: "config_service.ini" gets the backup "config_service.ini.back".
            _backupFile = f + ".back";

            try
            {
                _ini = Parser.ReadFile(_file, Encoding);
            }
            catch (ParsingException e)
            {
                Log.Error("Config", "Parse error (" + e.Message + "), let's try to restore from backup");
                // After a successful restore the file is read again once. A second
                // ParsingException from that read is not caught here. If no backup could be
                // restored, the original error is rethrown.
                bool restored = RestoreFromBackup();
                if (restored)
                {
                    _ini = Parser.ReadFile(_file, Encoding);
                }
                else
                {
                    throw;
                }
            }
            
            // A section missing from the INI gives null here, which is what the check below tests.
            KeyDataCollection idata = _ini["kkm"];
            KeyDataCollection mdata = _ini["monitor"];
            KeyDataCollection pdata = _ini["proxy"];
            KeyDataCollection gdata = _ini["gui"];
            KeyDataCollection ldata = _ini["logs"];

            // Logging settings are applied before the section check and are not re-read after a
            // restore, so they come from the file as first parsed.
            _logs = LogsDataModel.Load(ldata);
            Log.UpdateMaxFileSize(_logs.MaxFileSize);
            Log.UpdateLogLevels(_logs.LogLevels);

            // Only kkm, monitor and gui are required; a missing proxy section is passed on to
            // ProxyModel.Load as null.
            if (idata == null || mdata == null || gdata == null)
            {
                var restored = RestoreFromBackup();
                if (restored)
                {
                    //перечитаем конфиг
                    _ini = Parser.ReadFile(_file, Encoding);

                    idata = _ini["kkm"];
                    mdata = _ini["monitor"];
                    pdata = _ini["proxy"];
                    gdata = _ini["gui"];
                }
                // Checked again because the restored file may also lack a section, or no restore
                // may have happened at all.
                if (idata == null || mdata == null || gdata == null)
                    throw new FormatException("В конфигурации отсутсвуют секции kkm, gui или monitor");
            }


            try
            {
                // The id extracted from the system wins; [device_new] guid is only a fallback, and
                // it must be at least 16 characters, so a 15-character value is rejected.
                DeviceGuid = SystemOperations.Instance.ExtractDeviceId();
                if (string.IsNullOrEmpty(DeviceGuid))
                {
                    KeyDataCollection deviceIdData = _ini["device_new"];
                    if (deviceIdData == null)
                        throw new FormatException("Не удалось прочесть GUID из файла. Установите значение 'guid' в секции [device_new] в файле конфигурации");

                    DeviceGuid = deviceIdData["guid"];
                    if (string.IsNullOrEmpty(DeviceGuid))
                        throw new FormatException("Не удалось прочесть GUID из файла. Установите значение 'guid' в секции [device_new] в файле конфигурации");

                    if (DeviceGuid.Length < 16)
                        throw new FormatException("Guid должен быть не меньше 16 символов");
                }                

                // Initialize other settings here
                KkmData = KkmDataModel.Load(idata);
                if (KkmData.LogDisabled)
                {
                    Log.Info("Config", "Logging disabled in config!");
                    Log.Disable();
                }

                CredentialsModel.Init();
                ServiceCredentials = CredentialsModel.Load("CredentialsModel", "credentials.ini");
                //set timestamp if not set yet
                if (ServiceCredentials.TimeStamp == 0)
                {
                    ServiceCredentials.UpdateTimestamp();
                    ServiceCredentials.Save();
                }

                GuiCredentials = CredentialsModel.Load("GuiCredentialsModel", "credentials_gui.ini");
                Monitor = MonitorModel.Load(mdata);

                Proxy = ProxyModel.Load(pdata);

                Gui = GuiDataModel.Load(gdata);

                // The backup is refreshed only after every model loaded, so a file that fails any
                // step above never overwrites the last good backup.
                CreateBackup();

                if (ServiceCredentials.Set)
                    SavePosId(ServiceCredentials.PosId);
            }
            catch (Exception e)
            {
                // Failures are logged and rethrown; models assigned before the failure keep their
                // new values.
                Log.Error("Config", "constructor: " + e);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void SetPosProfile(PosProfileResponseModel m)
        {
            Log.Info("Config", "Updated POS profile received");

            // An id and secret from the server are adopted only when no GUI credentials are set
            // yet, so existing ones are never overwritten.
            if(m.GuiProfile != null && !GuiCredentials.Set)
            {
                Log.Info("Config", "Received Gui profile from web!");
                GuiCredentials.SetPosId(m.GuiProfile.Id);
                GuiCredentials.SetPosSecretKey(m.GuiProfile.Secret);
                GuiCredentials.Save();
            }

            if (m.GuiProfile != null)
            {
                // Independent of the block above: a single call can take the id, secret and public
                // key together, saving twice. The key is filled only while empty locally and
                // present in the response.
                if (String.IsNullOrEmpty(GuiCredentials.PosPublicKey) && !String.IsNullOrEmpty(m.GuiProfile.PublicKey))
                {
                    Log.Info("Config", "Gui profile can be updated with public key");
                    GuiCredentials.PosPublicKey = m.GuiProfile.PublicKey;
                    GuiCredentials.Save();
                }                
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void SaveKkmData()
        {            
            // The backup is taken from the file on disk before KkmData writes, so it holds the
            // state before this save.
            CreateBackup();
            KkmData.Save(Parser, _ini, _file);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static bool ModifyData(string sectionName, string keyName, string keyValue)
        {
            // Runs before the null check, so the backup is attempted even when nothing can be
            // changed.
            CreateBackup();
            if (_ini == null)
                return false;

            // каталог не существует: создадим
            if (!_ini.Sections.ContainsSection(sectionName))
                _ini.Sections.Add(new SectionData(sectionName));            

            // Returns true when an existing key is overwritten, otherwise whatever AddKey reports.
            // Nothing is written to disk here; the edit reaches the file only when some other
            // method writes _ini.
            if (_ini[sectionName].ContainsKey(keyName))
            {
                _ini[sectionName][keyName] = keyValue;
                return true;
            }

            return _ini[sectionName].AddKey(keyName, keyValue);
        }        
        

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static bool Create(string path)
        {
            try
            {
                // File.Create truncates an existing file, so calling Create on a present config
                // replaces it with the defaults below.
                File.Create(path).Dispose();                
                IniData ini = new IniData();

                // Секция "kkm"
                ini.Sections.Add(new SectionData("kkm"));

                // Секция "Monitor"
                ini.Sections.Add(new SectionData("monitor"));

                // Секция "GUI"
                ini.Sections.Add(new SectionData("gui"));

                // Значения по умолчанию                
                ini["kkm"]["type"] = "5";
                ini["monitor"]["enabled"] = "true";
                ini["gui"]["camera_width"] = "640";
                ini["gui"]["icon_position"] = "left";

                Parser.WriteFile(path, ini, Encoding);

                return true;
            }
            catch (Exception e)
            {
                // Any failure is logged and reported as false instead of thrown.
                Log.Error("Config", "Create exception: " + e.Message);                
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private static void ValidateConfigFile(string file)
        {
            // Each check throws its own exception type; the only caller, CreateBackup, catches all
            // of them and skips the backup.
            if (!File.Exists(file))
                throw new FileNotFoundException("File not found");            

            string content = File.ReadAllText(file).Trim();            
            if (string.IsNullOrEmpty(content))
                throw new FormatException("Empty string");

            try
            {
                Parser.ReadFile(file); // make sure it can be parsed
            }
            catch (Exception e)
            {
                throw new FormatException("Parse exception: " + e.Message, e);
            }
        }
                
        [MethodImpl(MethodImplOptions.Synchronized)]
        private static void CreateBackup()
        {
            try
            {
                ValidateConfigFile(_file);

                // File.Copy without overwrite throws if the target exists, hence the delete.
                // Deleting a missing file does not throw. If the copy fails after the delete, no
                // backup remains.
                File.Delete(_backupFile); // we want new content in new file, so delete old file
                File.Copy(_file, _backupFile);
                
                Log.Info("Config", "Backup file created successfully from " + _file + " to " + _backupFile);
            }
            catch (Exception e)
            {
                // Errors are swallowed, so callers go on even when no backup was made.
                Log.Error("Config", "Error while creating backup file: " + e.Message);
            }
        }
        
        /// <summary>
        /// Init sets this true once the permission check passes, before anything is parsed.
        /// </summary>
        public static bool Valid { get; set; }
        
        [MethodImpl(MethodImplOptions.Synchronized)]
        private static void SavePosId(string actualPosId)
        {
            try
            {
                // Three cases: no [profile] section, a section with no posid, or a stale posid.
                // Each writes the whole _ini, which also saves any pending ModifyData edits. A
                // matching posid writes nothing.
                if (!_ini.Sections.ContainsSection("profile"))
                {
                    Log.Info("ConfigBackward", "Profile not exists, have to set in config for backward compability");
                    _ini.Sections.Add(new SectionData("profile"));        
                    _ini["profile"]["posid"] = actualPosId;
                    Parser.WriteFile(_file, _ini, Encoding);
                    return;   
                }
                else
                {
                    if (!_ini["profile"].ContainsKey("posid"))
                    {
                        _ini["profile"]["posid"] = actualPosId;
                        Log.Info("ConfigBackward", "PosId not exists, have to set in config for backward compability");
                        Parser.WriteFile(_file, _ini, Encoding);
                        return;
                    }

                    var posIdFromConfig = _ini["profile"]["posid"];
                    if (!actualPosId.Equals(posIdFromConfig))
                    {
                        Log.Info("ConfigBackward", "PosId changed, have to update in config for backward compability");
                        _ini["profile"]["posid"] = actualPosId;
                        Parser.WriteFile(_file, _ini, Encoding);
                    }
                }                
            }
            catch (Exception e)
            {                
                // Failures are logged at Info level and swallowed, so Init is never stopped by
                // this step.
                Log.Info("ConfigBackward", "Error while saving old config" + e.Message);
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private static bool RestoreFromBackup()
        {            
            Log.Info("Config", "Original file seems damaged, restroring from backup");
            if (!File.Exists(_backupFile))
            {
                Log.Fatal("Config", "Backup not found!");
                return false;
            }

            try
            {
                // The order is: delete the damaged file, copy the backup over it, then delete the
                // backup. Init's later CreateBackup makes a new one. If the copy fails, the
                // original is gone but the backup stays and false is returned.
                File.Delete(_file);
                File.Copy(_backupFile, _file);
                File.Delete(_backupFile);

                Log.Info("Config", "Restored backup from " + _backupFile + " to " + _file);
                return true;
            }
            catch (Exception e)
            {
                Log.Fatal("Config", "Error while restoring backup file: " + e.Message);
                return false;
            }
        }
    }
}
