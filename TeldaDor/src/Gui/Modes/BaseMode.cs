/*
 * Holds whether a GUI mode shows cheques silently. Subclasses supply a default, and
 * CheckOverridesFromConfig replaces it with the configured value when one is set.
 */
using TeldaDor.Common;
using TeldaDor.Common.Configuration;

namespace TeldaDor.Gui.Modes
{
    public class BaseMode
    {
        private bool _isChequeSilent;

        protected BaseMode(bool isChequeSilent)
        {
            _isChequeSilent = isChequeSilent;
        }

        public bool IsChequeSilent()
        {
            return _isChequeSilent;
        }

        /// <summary>
        /// Until this is called, IsChequeSilent returns the subclass default. The log line is named
        /// after the runtime subclass, for example "SlaveMode".
        /// </summary>
        public void CheckOverridesFromConfig()
        {
            GuiDataModel.ModeOverridesClass overrides = Config.Gui.ModeOverrides;
            if (overrides.IsChequeSilent.IsSet)
            {
                _isChequeSilent = overrides.IsChequeSilent.Value;
                Log.Info(this, "Override silentcheque: " + _isChequeSilent);
            }
        }
    }
}
