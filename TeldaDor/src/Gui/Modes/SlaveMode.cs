/*
 * GUI mode whose cheques default to silent, unless overridden in configuration.
 */
namespace TeldaDor.Gui.Modes
{
    public class SlaveMode : BaseMode
    {
        public SlaveMode()
            : base(true) { }
    }
}
