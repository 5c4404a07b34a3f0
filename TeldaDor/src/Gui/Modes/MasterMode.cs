/*
 * GUI mode whose cheques default to silent, unless overridden in configuration.
 */
namespace TeldaDor.Gui.Modes
{
    public class MasterMode : BaseMode
    {
        public MasterMode()
            : base(true) { }
    }
}
