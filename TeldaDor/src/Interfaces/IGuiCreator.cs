/*
 * Lifecycle contract for the GUI: start, shutdown, and switching a keyboard hook on or off.
 */
namespace TeldaDor.Interfaces {
    public interface IGuiCreator {
        void Start();
        void Shutdown();
        void EnableKeyboardHook();
        void DisableKeyboardHook();
    }
}
