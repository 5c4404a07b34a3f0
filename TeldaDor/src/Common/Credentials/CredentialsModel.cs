/*
 * Holds a point-of-sale's credentials (id, secret key, public key, HTTPS flag, status, timestamp)
 * and saves them as JSON, or as hex text of AES-encrypted JSON once Init has set a key. That key
 * is a static field shared by every instance, so Init must run before Load or Save for encryption
 * to take effect. Load first lets a valid INI temporary file replace the stored file, then reads
 * the stored file through Read, and otherwise imports the INI file, saves the result and deletes
 * the INI file once the save succeeds. Read accepts both plain and encrypted files and re-saves
 * plain ones through Save. In demo mode the class neither reads the stored file during Load nor
 * writes or deletes any file.
 */
using System;
using System.IO;
using System.Text;
using IniParser;
using IniParser.Model;
using TeldaDor.ServicePart.Utils.Security;
using Newtonsoft.Json;

namespace TeldaDor.Common.Credentials
{
    public class CredentialsModel
    {
        private static readonly string TAG = "CredentialsModel";

        [JsonIgnore]
        private string _fileName;
        [JsonProperty("pos_id")]
        public string PosId { get; private set; }

        [JsonProperty("pos_secret_key")]
        public string PosSecretKey { get; private set; }

        [JsonProperty("use_https")]
        public bool IsUseHttps { get; private set; }

        [JsonProperty("status")]
        public CredentialStatus CredentialsStatus { get; set; }

        [JsonProperty("publicKey")]
        public string PosPublicKey { get; set; }

        [JsonProperty("timestamp")]
        public long TimeStamp { get; private set; }

        // Производные поля состояния
        [JsonIgnore]
        public bool Set
        {
            // True when a public key is present, or when both the id and the secret key are
            // present, because && binds tighter than ||; e.g. id "7" with no secret and no public
            // key gives false.
            get { return !String.IsNullOrEmpty(PosPublicKey) || !String.IsNullOrEmpty(PosId) && !String.IsNullOrEmpty(PosSecretKey); }
        }

        /// <summary>
        /// Null until Init receives a key; while null, Save writes plain JSON and Read cannot
        /// decrypt.
        /// </summary>
        private static byte[] _encryptionKey = null;

        public static void Init()
        {
            // The key is the UTF-8 bytes of the first 16 characters of the device GUID string;
            // Substring throws if that string is shorter than 16 characters.
            Init(Common.Configuration.Config.DeviceGuid.Substring(0, 16));
        }

        // Encryption key
        private static void Init(string encKey)
        {
            Log.Info(TAG, "Init FileModelManager");
            // With a null key, _encryptionKey stays null and Save writes plain JSON instead of encrypting.
            if (encKey != null)
            {
                _encryptionKey = Encoding.UTF8.GetBytes(encKey);
                Log.Info(TAG, "Key length is " + _encryptionKey.Length);
            }
        }

        //if we have valid temporary credentials - replace credentials file
        private static void CheckForNewTempCredentials(string modelFileName, string tempModelFileName)
        {
            // If both files exist and the temporary one has a non-empty posid and a secret or access
            // key, the stored file is deleted, so Load falls through to importing the temporary file.
            if (VersionControl.IsDemo) return;
            var credentialsModelPath = AppPaths.GetCredentialsModelPath(modelFileName);
            var tempCredentialsModelPath = AppPaths.GetCredentialsModelPath(tempModelFileName);
            if (File.Exists(credentialsModelPath) && File.Exists(tempCredentialsModelPath))
            {
                if (IsTempValid(tempCredentialsModelPath))
                {
                    File.Delete(credentialsModelPath);
                }
            }
        }

        private static bool IsTempValid(string file)
        {
            try
            {
                var parser = new FileIniDataParser();
                var data = parser.ReadFile(file);
                // Each failed check throws so that the one catch turns it into false; a missing or
                // unreadable file ends there too.
                if (!data.Sections.ContainsSection("credentials")) throw new FormatException("No credentials section");

                var ini = data["credentials"];
                if (String.IsNullOrEmpty(ini["posid"])) throw new FormatException("Empty PosID");
                // A file with only an access key passes, and Load imports that key as
                // PosPublicKey.
                if (String.IsNullOrEmpty(ini["ultramegasecret"]) && String.IsNullOrEmpty(ini["accesskey"])) throw new FormatException("No secret or access key");
                return true;

            }
            catch (Exception)
            {
                return false;
            }
        }

        public static CredentialsModel Load(string fileName, string tempFileName)
        {
            // Must run before Read, since deleting the stored file here is what sends Load into
            // the import branch below.
            CheckForNewTempCredentials(fileName, tempFileName);

            CredentialsModel loaded = null;
            // Read returns object, hence the cast; in demo mode the model always comes from the
            // temporary file.
            if (!VersionControl.IsDemo) loaded = (CredentialsModel)Read(fileName);
            string posId = null;
            string posSecretKey = null;
            string posPublicKey = null;
            // HTTPS stays on when the INI file has no https key or cannot be read.
            var useHttps = true;
            var tempModelFilePath = AppPaths.GetCredentialsModelPath(tempFileName);
            if (loaded == null)
            {
                if (!File.Exists(tempModelFilePath))
                {
                    Log.Info(TAG, "Temporary credentials file not found, working without credentials");
                }
                else
                {
                    try
                    {
                        var parser = new FileIniDataParser();
                        var ini = parser.ReadFile(tempModelFilePath);
                        var data = ini["credentials"];
                        if (data == null) throw new FormatException("No credentials section");
                        posId = data["posid"];
                        posSecretKey = data["ultramegasecret"];
                        posPublicKey = data["accesskey"];
                        // An empty secret is stored as null.
                        if (string.IsNullOrEmpty(posSecretKey)) posSecretKey = null;
                        var use = data["https"];
                        // Boolean.Parse accepts only "true" or "false" in any letter case; a value
                        // such as "yes" throws, the catch logs it, and the values already read
                        // above are kept with HTTPS left on.
                        if (use != null) useHttps = Boolean.Parse(use);
                    }
                    catch (Exception exception)
                    {
                        Log.Error(TAG, "Failed to load " + fileName + "credentials from temporary file: " + exception.Message);
                    }

                }

                Log.Info(TAG, "Failed to load credentials model from file " + fileName + ", using posid: " + posId);
                // Built even when nothing was imported, so Load never returns null; TimeStamp
                // stays 0 until UpdateTimestamp is called.
                loaded = new CredentialsModel
                {
                    PosId = posId,
                    PosSecretKey = posSecretKey,
                    PosPublicKey = posPublicKey,
                    IsUseHttps = useHttps,
                    TimeStamp = 0,
                    _fileName = fileName,
                };

                if (loaded.Set)
                {
                    Log.Info(TAG, "Full credentials loaded from " + fileName + ", converting.");
                    // The temporary file is removed only after a full import is saved; a partial
                    // import or a failed save keeps it for a later attempt.
                    if (loaded.Save() && !VersionControl.IsDemo) File.Delete(tempModelFilePath);
                }
                else
                {
                    Log.Info(TAG, fileName + " model created, but not full, so configure via monitor");
                }
            }
            else
            {
                // After a successful read any leftover temporary file is removed; File.Delete does
                // nothing when the file is absent.
                File.Delete(tempModelFilePath);
            }

            return loaded;
        }

        public void SetPosId(string posid)
        {
            PosId = posid;
        }

        public void SetPosSecretKey(string possecret)
        {
            PosSecretKey = possecret;

        }

        public void SetUseHttps(bool https)
        {
            IsUseHttps = https;
        }

        public void UpdateTimestamp()
        {
            // Milliseconds since the Unix epoch in UTC, as JavaSystem computes them.
            TimeStamp = JavaSystem.CurrentTimeMillis();
        }

        /// <summary>
        /// False when the file could not be written; the error is logged.
        /// </summary>
        public bool Save()
        {
            if (VersionControl.IsDemo)
            {
                Log.Info(TAG, "Write not executed - demo mode");
                return false;
            }
            Log.Info(TAG, "Write");
            var file = AppPaths.GetCredentialsModelPath(_fileName);
            try
            {
                string toWrite;
                if (_encryptionKey != null)
                {
                    var c = new AesBouncyCastle();
                    c.SetKey(_encryptionKey);
                    // The JSON is encoded as UTF-8, encrypted, and written as lowercase hex, which
                    // Read recognises by its failure to parse as JSON.
                    toWrite = ByteArrayToHexstring(c.Encrypt(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(this))));
                }
                else
                {
                    toWrite = JsonConvert.SerializeObject(this);
                }
                File.WriteAllText(file, toWrite);
                return true;
            }
            catch (Exception e)
            {
                Log.Error(TAG, "Save encrypted error: " + e);
                return false;
            }
        }

        public static object Read(string fileName)
        {
            var file = AppPaths.GetCredentialsModelPath(fileName);
            Log.Info(TAG, "Loading model from file " + file);
            if (!File.Exists(file))
            {
                Log.Info(TAG, "File " + file + " not found!");
                return null;
            }

            try
            {
                var clearFs = File.ReadAllText(file);
                // Пытаемся считать как есть
                try
                {
                    // Text that parses as JSON is taken as unencrypted; an empty file deserializes
                    // to null, so the _fileName assignment throws into the outer catch and Read
                    // returns null.
                    var model = JsonConvert.DeserializeObject<CredentialsModel>(clearFs);
                    Log.Info(TAG, "file " + file + " is clear text, crypt it!");
                    model._fileName = fileName;
                    // Rewrites the file through Save so it is stored encrypted when a key is set;
                    // the result of Save is ignored, so the model is returned even if the write
                    // fails.
                    model.Save();
                    return model;
                }
                catch (JsonReaderException)
                {
                    if (_encryptionKey != null)
                    {
                        Log.Info(TAG, "JSONException during parse " + file + " try to decrypt");
                        // Если ошибка произошла дешифруем
                        try
                        {
                            var c = new AesBouncyCastle();
                            c.SetKey(_encryptionKey);
                            // Hex text of odd length makes HexstringToByteArray throw, and a wrong
                            // key or damaged data fails in Decrypt or in parsing; each case is
                            // logged by the catch below and Read returns null.
                            var enc = HexstringToByteArray(clearFs);
                            var decClear = c.Decrypt(enc);
                            clearFs = Encoding.UTF8.GetString(decClear);
                            var decryptedModel = JsonConvert.DeserializeObject<CredentialsModel>(clearFs);
                            decryptedModel._fileName = fileName;
                            Log.Info(TAG, "file " + file + " decrypted and loaded, file name: " + decryptedModel._fileName);
                            return decryptedModel;
                        }
                        catch (Exception e)
                        {
                            Log.Error(TAG, "Decryption " + file + " error: " + e);
                        }
                    }
                    else
                    {
                        Log.Fatal(TAG, "Filed to load model file " + file + " syntax error or crypted");
                    }
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e);
                Log.Error(TAG, "Try to decryption error: " + e);
            }
            // Every failure path ends here with null, which Load treats as no stored credentials.
            return null;
        }
        private static string ByteArrayToHexstring(byte[] ba)
        {
            // Two lowercase hex digits per byte, e.g. {0x0A, 0xFF} gives "0aff".
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }

        private static byte[] HexstringToByteArray(string hex)
        {
            var numberChars = hex.Length;
            var bytes = new byte[numberChars / 2];
            // Reads the text two characters at a time as base-16 bytes, e.g. "0aff" gives {10,
            // 255}; a non-hex pair makes Convert.ToByte throw.
            for (var i = 0; i < numberChars; i += 2)
            {
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            }
            return bytes;
        }
    }
}
