using System;
using System.Collections.Generic;
using IniParser;
using IniParser.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TeldaDor.ServicePart.Models.Server
{
    /// <summary>
    /// Terminal profile from the POSProfile result; cached (delta, GUI flag, pos map,
    /// driver) in the [profile] section of other_data.ini, and never Loaded when read back from there.
    /// </summary>
    public class PosProfileResponseModel
    {
        private const string Section = "profile";

        public enum ProfileState
        {
            NotLoaded,
            Loaded
        }

        public class GuiProfileModel
        {
            [JsonProperty("id")]
            public string Id { get; set; }

            [JsonProperty("secret")]
            public string Secret { get; set; }

            [JsonProperty("publicKey")]
            public string PublicKey { get; set; }
        }

        public class PosMapItem
        {
            [JsonProperty("posId")]
            public string PosId { get; set; }

            [JsonProperty("publicKey")]
            public string PublicKey { get; set; }
        }

        public ProfileState State { get; set; }

        /// <summary>
        /// Server time minus local time at the request start, in milliseconds.
        /// </summary>
        public long Delta { get; private set; }

        public GuiProfileModel GuiProfile { get; private set; }

        public string PublicKey { get; private set; }

        public bool IsWithGui { get; private set; }

        public string DriverId { get; private set; }

        /// <summary>
        /// Keyed by the POS external id a cheque carries.
        /// </summary>
        private Dictionary<string, PosMapItem> _posMap = new Dictionary<string, PosMapItem>();

        public string GetPosIdFromPosMap(string posExtId)
        {
            PosMapItem item;
            return _posMap.TryGetValue(posExtId, out item) ? item.PosId : null;
        }

        public string GetPublicKeyFromPosMap(string posExtId)
        {
            PosMapItem item;
            return _posMap.TryGetValue(posExtId, out item) ? item.PublicKey : null;
        }

        /// <summary>
        /// Builds the profile from the POSProfile result object; "ts" is the server time in ms.
        /// </summary>
        public static PosProfileResponseModel Process(object result, long queryStartMs)
        {
            var o = (JObject)result;
            var m = new PosProfileResponseModel
            {
                Delta = (long)o["ts"] - queryStartMs,
                PublicKey = (string)o["publicKey"],
                IsWithGui = (bool?)o["withGui"] ?? false,
                DriverId = (string)o["driverId"],
                GuiProfile = o["gui"]?.ToObject<GuiProfileModel>(),
                _posMap = o["posMap"]?.ToObject<Dictionary<string, PosMapItem>>() ?? new Dictionary<string, PosMapItem>()
            };
            return m;
        }

        public static PosProfileResponseModel Load(IniData ini)
        {
            var m = new PosProfileResponseModel();
            var data = ini == null ? null : ini[Section];
            if (data == null) return m;

            long delta;
            if (long.TryParse(data["delta"], out delta)) m.Delta = delta;
            m.IsWithGui = "true".Equals(data["with_gui"]);
            m.DriverId = data["driver_id"];
            if (!string.IsNullOrEmpty(data["pos_map"]))
                m._posMap = JsonConvert.DeserializeObject<Dictionary<string, PosMapItem>>(data["pos_map"]);
            return m;
        }

        /// <summary>
        /// Writes the profile into its section; the driver id only when saveDriver is set.
        /// </summary>
        public void Save(FileIniDataParser parser, IniData ini, string file, bool saveDriver)
        {
            if (!ini.Sections.ContainsSection(Section))
                ini.Sections.AddSection(Section);

            var data = ini[Section];
            data["delta"] = Convert.ToString(Delta);
            data["with_gui"] = IsWithGui ? "true" : "false";
            data["pos_map"] = JsonConvert.SerializeObject(_posMap);
            if (saveDriver)
                data["driver_id"] = DriverId ?? "";

            parser.WriteFile(file, ini);
        }
    }
}
