/*
 * Turns the key collection of the [gui] section into an immutable GuiDataModel through the static
 * Load, which is the only way to build one because the constructor is private. Load expects a
 * non-null collection; Config.Init calls it only after confirming [gui] exists. Each option is
 * checked on its own: icon position, screen mode, key bindings, the boolean flags, the
 * silentcheque override and the rotation sequence. Every invalid value is logged, clears the
 * shared Config.Valid flag and is replaced by a default, so a bad entry never stops loading.
 */
using IniParser.Model;
using TeldaDor.Common.Configuration.ScreenModes;
using TeldaDor.Keyboard;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TeldaDor.Common.Configuration
{
    /// <summary>
    /// Gui options parsed from [gui]; invalid values are logged, mark Config.Valid false and fall
    /// back to defaults rather than throwing.
    /// </summary>
    public class GuiDataModel
    {
        /// <summary>
        /// Marks autorotate as not configured.
        /// </summary>
        public static readonly int EmptyValue = -1;

        /// <summary>
        /// Either one of the named positions or a numeric string that is no greater than the limit.
        /// A numeric value is kept as text and is not converted to a number.
        /// </summary>
        public string IconPosition { get; private set; }
        /// <summary>
        /// Stored without validation; it may be null when the key is absent.
        /// </summary>
        public string Lang { get; private set; }

        /// <summary>
        /// Never null after Load. Any aspect ratio other than the widescreen spellings gives
        /// NormalScreenMode.
        /// </summary>
        public BaseScreenMode ScreenMode { get; private set; }

        /// <summary>
        /// Holds sorted key codes for each action name that has a non-empty key_ entry. A value
        /// made only of invalid parts, such as "abc", still adds an entry, with an empty array.
        /// </summary>
        public Dictionary<string, int[]> Keys { get; private set; }

        public ModeOverridesClass ModeOverrides { get; private set; }

        /// <summary>
        /// Both default to true. The plans, sellers and tradepoints keys are applied in that order,
        /// so the later keys win.
        /// </summary>
        public bool Sellers { get; private set; }
        public bool Tradepoints { get; private set; }

        public bool GetFocusOnCheque { get; private set; }
        public bool Automate { get; private set; }
        /// <summary>
        /// Holds EmptyValue when the key is absent or not an integer. Otherwise it keeps any
        /// integer, including zero or a negative number.
        /// </summary>
        public int Autorotate { get; private set; }
        public bool NoFocus { get; private set; }

        public bool FullScreen { get; private set; }

        /// <summary>
        /// Never empty after Load. Duplicates are kept as written, so "kpi,kpi" queues Kpi twice.
        /// </summary>
        public Queue<AutomateScreensEnum> AutomateScreens { get; private set; }

        public class ModeOverridesClass
        {
            /// <summary>
            /// IsSet is false both when silentcheque is absent and when it cannot be parsed.
            /// </summary>
            public OverrideBoolean IsChequeSilent { get; private set; }
            
            public ModeOverridesClass(OverrideBoolean silentCheque)
            {
                IsChequeSilent = silentCheque;
            }
        }

        /// <summary>
        /// Enum.TryParse also accepts numeric strings, so rotation_sequence may name screens by
        /// their numbers 0 to 2 as well as by name.
        /// </summary>
        public enum AutomateScreensEnum
        {
            Kpi,
            Sellers,
            Plan            
        }

        /// <summary>
        /// Used only as an internal signal that sends Load to the default rotation without logging
        /// an error.
        /// </summary>
        private class RotationSequenceArgumentException : ArgumentException
        {
            public RotationSequenceArgumentException() : base()
            {
            }        
        }

        // Constructor
        private GuiDataModel(
            string iconPosition,
            string language,
            BaseScreenMode screenMode,
            Dictionary<string, int[]> keys,
            ModeOverridesClass modeOverrides,
            bool sellers,
            bool tradepoints,
            bool getfocusoncheque,
            bool automate,
            int autorotate,            
            bool nofocus,
            Queue<AutomateScreensEnum> automateScreens,
            bool fullScreen
            )
        {
            IconPosition = iconPosition;
            Lang = language;
            ScreenMode = screenMode;
            Keys = keys;
            ModeOverrides = modeOverrides;
            Sellers = sellers;
            Tradepoints = tradepoints;      
            GetFocusOnCheque = getfocusoncheque;
            Automate = automate;
            Autorotate = autorotate;            
            NoFocus = nofocus;
            AutomateScreens = automateScreens;
            FullScreen = fullScreen;
        }                

        // Zagruzka konstruktora
        public static GuiDataModel Load(KeyDataCollection ini)
        {
            // Icon position
            string iconPosition = ini["icon_position"];
            string language = ini["language"];
            // A missing icon_position falls back to "left" and counts as invalid.
            if (iconPosition == null)
            {
                Log.Error("CONFERR", "No icon_position");
                Config.Valid = false;
                iconPosition = "left";
            }
            else
            {
                int pos;
                if (int.TryParse(iconPosition, out pos))
                {
                    // The limit depends on the working area at the time Load runs. For example, a
                    // width of 1920 gives 1882, so "1900" becomes "left" while "1800" is kept.
                    double limit = InterfaceManager.Core.GetWorkingAreaWidth() - 38;
                    if (pos > limit)
                    {
                        Log.Error("CONFERR", "Invalid icon_position value: " + pos + ", limit is " + limit);
                        Config.Valid = false;
                        iconPosition = "left";
                    }
                }
                else if (iconPosition.Equals("left") || 
                    iconPosition.Equals("center") || 
                    iconPosition.Equals("right") || 
                    iconPosition.Equals("bottomleft") ||
                    iconPosition.Equals("bottomcenter") ||
                    iconPosition.Equals("bottomright") ||
                    iconPosition.Equals("centerleft") ||
                    iconPosition.Equals("centerright") ||
                    iconPosition.Equals("none"))
                {
                    // Корректный позиционирование иконки заранее заданное
                }
                else // Если позиция иконки не верна
                {
                    // Any text outside the named positions, including a different letter case such
                    // as "Left", is rejected because Equals compares case-sensitively.
                    Log.Error("CONFERR", "Invalid icon_position: " + iconPosition);
                    Config.Valid = false;
                    iconPosition = "left";
                }
            }

            // Aspect ratio
            BaseScreenMode screenMode = null;            
            string aspectRatio = ini["aspectratio"];
            if (!String.IsNullOrEmpty(aspectRatio))
            {
                // Only "16x9", "16:9" or "widescreen" select widescreen; any other non-empty value
                // silently gives the normal mode.
                if("16x9".Equals(aspectRatio) || "16:9".Equals(aspectRatio) || "widescreen".Equals(aspectRatio))
                    screenMode = new WidescreenScreenMode();
                else
                    screenMode = new NormalScreenMode();
            }
            else
            {
                screenMode = new NormalScreenMode();
            }

            // The screen mode gets the whole [gui] collection so it can apply its own overrides
            // after it is chosen.
            screenMode.CheckOverridesFromConfig(ini);

            // Keys

            Dictionary<string, int[]> keys = new Dictionary<string, int[]>();
            // Each action is looked up under "key_" plus its name. Absent or empty values create
            // no entry in the map.
            var allKeys = KeyActions.GetAllKeys();
            foreach (var key in allKeys)
            {
                var value = ini["key_" + key];
                if (string.IsNullOrEmpty(value))
                    continue;
                // Key combinations are "+"-separated integers, e.g. "162+65"; invalid parts are
                // dropped and the rest sorted, giving [65, 162], so order in the file does not
                // matter.
                var tempArray = value.Split('+');
                    var list = new List<int>(tempArray.Length);
                    for (var j = 0; j < tempArray.Length; j++)
                    {
                        var isParsed = int.TryParse(tempArray[j], out var parsed);
                        if (!isParsed)
                        {
                            Log.Error("CONFERR", "Invalid key value for " + key + ": " + tempArray[j]);
                            Config.Valid = false;
                        }
                        else
                        {
                            // The string was already parsed successfully, so this gives the same
                            // number as parsed.
                            list.Add(Convert.ToInt32(tempArray[j]));
                        }
                    }
                    list.Sort();
                    keys.Add(key, list.ToArray());
                
            }

            var sellers = true;
            var tradepoints = true;
            // "plans" sets both sellers and tradepoints; the specific keys read next override it.
            if (ini.ContainsKey("plans"))
            {
                // An unreadable plans value falls back to true for both flags.
                var plansEnabled = GetBooleanValue(ini, "plans", true);
                sellers = plansEnabled;
                tradepoints = plansEnabled;
            }

            if (ini.ContainsKey("sellers"))
                sellers = GetBooleanValue(ini, "sellers", true);
            if (ini.ContainsKey("tradepoints"))
                tradepoints = GetBooleanValue(ini, "tradepoints", true);
            // Unlike sellers and tradepoints, these default to false when the key is absent or
            // invalid.
            var getFocusOnChequeEnabled = GetBooleanValue(ini, "getfocusoncheque", false);
            var automate = GetBooleanValue(ini, "automate", false);
            
            // A non-numeric value is logged and leaves autorotate not configured.
            var autorotate = EmptyValue;
            // A missing key skips parsing and leaves autorotate at EmptyValue.
            if (ini["autorotate"] != null && !int.TryParse(ini["autorotate"], out autorotate))
            {
                Log.Error("CONFERR", "Invalid autorotate: " + ini["autorotate"]);
                Config.Valid = false;
                // Needed because a failed TryParse writes 0 into autorotate, which would otherwise
                // pass as a real setting.
                autorotate = EmptyValue;
            }
            
            var noFocus = GetBooleanValue(ini, "nofocus", false);
            // Unlike the other flags, silentcheque goes through Boolean.Parse, so "1" and "0" are
            // not accepted here.
            var modeOverrides = new ModeOverridesClass(ParseOverride(ini, "silentcheque"));

            var rotationSequence = ini["rotation_sequence"];
            var automateScreens = new Queue<AutomateScreensEnum>();
            
            try
            {
                // An empty sequence uses the RotationSequenceArgumentException path, which falls
                // back to the default order without logging an error.
                if (String.IsNullOrEmpty(rotationSequence))
                    throw new RotationSequenceArgumentException();
                var rotations = rotationSequence.Split(',');
                foreach (var screen in rotations)
                {
                    // Names are matched case-insensitively after trimming, e.g. " kpi, Plan "
                    // gives Kpi, Plan; any unknown name or number discards the whole list.
                    var screenEnumSuccess = Enum.TryParse<AutomateScreensEnum>(screen.Trim(), true, out AutomateScreensEnum currentEnum);
                    // A number outside the enum, such as "7", parses without error, so IsDefined
                    // is what rejects it. "1" passes and is queued as Sellers.
                    if (!screenEnumSuccess || !Enum.IsDefined(typeof(AutomateScreensEnum), currentEnum)) throw new RotationSequenceArgumentException();
                    automateScreens.Enqueue(currentEnum);
                }
            }
            catch (Exception e)
            {
                // An unknown screen name also throws the signal type, so it falls back silently
                // like an empty value. Only other exceptions are logged.
                if (!(e is RotationSequenceArgumentException))
                    Log.Error("CONFERR", "Error while setting rotation_sequence: " + e.Message);
                // The default rotation is Kpi, Sellers, Plan.
                automateScreens.Clear();
                // Clearing first drops any screens queued before the failing entry. For example,
                // "kpi,foo" ends as Kpi, Sellers, Plan, not Kpi plus the defaults.
                automateScreens.Enqueue(AutomateScreensEnum.Kpi);
                automateScreens.Enqueue(AutomateScreensEnum.Sellers);
                automateScreens.Enqueue(AutomateScreensEnum.Plan);
            }

            // Absent or invalid means not fullscreen.
            var fullscreen = GetBooleanValue(ini, "fullscreen", false);
            return
                new GuiDataModel(
                    iconPosition,
                    language,
                    screenMode,
                    keys,
                    modeOverrides: modeOverrides,
                    sellers: sellers,
                    tradepoints: tradepoints,
                    getfocusoncheque: getFocusOnChequeEnabled,
                    automate: automate,
                    autorotate: autorotate,
                    nofocus: noFocus,
                    automateScreens: automateScreens,
                    fullScreen: fullscreen
                );
        }

        /// <summary>
        /// Accepts "1", "0" or any case of true/false after trimming; an unrecognized value yields
        /// defaultValue.
        /// </summary>
        private static bool GetBooleanValue(KeyDataCollection ini, string valuename, bool defaultValue)
        {
            bool isEnabled = defaultValue;
            // A missing key returns defaultValue without logging and without touching
            // Config.Valid.
            string value = ini[valuename];
            if (value != null)
            {
                value = value.Trim();
                if("1".Equals(value))
                {
                    isEnabled = true;
                }
                else if("0".Equals(value))
                {
                    isEnabled = false;
                }
                else
                {
                    // TryParse ignores letter case, so "TRUE" and "False" are accepted, while
                    // "yes" or "on" are rejected.
                    var success = Boolean.TryParse(value, out isEnabled);
                    if(!success)
                    {
                        Log.Error("CONFERR", "Invalid boolean for " + valuename + ", value: " + value);
                        Config.Valid = false;
                        // Needed because a failed TryParse sets isEnabled to false, which would
                        // override a default of true.
                        isEnabled = defaultValue;
                    }
                }                
            }

            return isEnabled;
        }

        /// <summary>
        /// IsSet distinguishes an explicit false from an absent key; an unparsable value is treated
        /// as absent.
        /// </summary>
        private static OverrideBoolean ParseOverride(KeyDataCollection ini, string name)
        {
            // A key that is present but empty or null makes Boolean.Parse throw, so it ends in the
            // failure branch and marks the config invalid.
            if (ini.ContainsKey(name))
            {
                try
                {
                    var info = new OverrideBoolean();                    
                    info.IsSet = true;
                    // IsSet is set before parsing, but the catch returns a fresh object, so a
                    // failed parse never leaves IsSet true.
                    info.Value = Boolean.Parse(ini[name]);
                    return info;
                }
                catch (Exception)
                {
                    // For example, silentcheque=1 logs this error, clears Config.Valid and yields
                    // IsSet false, Value false.
                    Log.Error("CONFERR", "Invalid override boolean for " + name);
                    Config.Valid = false;

                    var fail = new OverrideBoolean();
                    fail.IsSet = false;
                    fail.Value = false;
                    return fail;
                }
            }
            else
                return new OverrideBoolean
                {
                    IsSet = false,
                    Value = false
                };
        }
    }
}
