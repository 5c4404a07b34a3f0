/*
 * Satisfies the GUI creator interface with empty methods, so starting, stopping or hooking the
 * keyboard does nothing.
 */
using TeldaDor.Interfaces;

namespace VelsaRoService.Implementations
{
    internal class GuiCreatorImpl : IGuiCreator
    {
        public void Start()
        {
        }

        public void Shutdown()
        {
        }

        public void EnableKeyboardHook()
        {
        }

        public void DisableKeyboardHook()
        {
        }
    }
}
