/*
 * Operations on the GUI side: login and visibility queries, cheque capture, keyboard events, state
 * changes and UI reload.
 */
using TeldaDor.Gui;

namespace TeldaDor.Interfaces {
    public interface IGuiActionsInterface {
        bool IsLogged();
        void JrpcChequeCaptured(GuiChequeModel cheque);
        void KeyboardEvent(string ev);
        bool IsGuiVisible();
        void ChangeState();
        void ReloadUi();
    }
}
