/*
 * Process-wide slots for platform, data exchange and GUI services, all null until code assigns
 * them.
 */
namespace TeldaDor {
    public static class InterfaceManager {
        public static Interfaces.IPlatformCore Core = null;
        public static Interfaces.AbstractDataExchanger DataExchanger = null;
        public static Interfaces.IGuiCreator GuiCreator = null;
    }
}
