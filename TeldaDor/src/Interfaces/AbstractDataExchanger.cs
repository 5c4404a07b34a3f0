/*
 * Base for GUI bridges, where subclasses create the GUI and assign _gui. Each helper treats a null
 * _gui as "not created" and then does nothing or reports false.
 */
namespace TeldaDor.Interfaces
{
    public abstract class AbstractDataExchanger
    {
        protected IGuiActionsInterface _gui;

        public abstract void CreateGui();
        public abstract void SendToGuiChequeCaptured(ServicePart.Models.Cheque.ExtendedGenericChequeModel gcm);
        public abstract bool ReloadUi();

        public int GetGuiStatusCode()
        {
            // 0 means no GUI has been created; 11 is returned once one exists, whatever its
            // visibility.
            if (_gui == null) return 0;
            return 11;
        }

        public void SendGuiKeyboardEvent(string ev)
        {
            if (_gui == null) return;
            _gui.KeyboardEvent(ev);
        }

        public bool IsGuiVisible()
        {
            return _gui != null && _gui.IsGuiVisible();
        }

        public bool IsGuiCreated()
        {
            return _gui != null;
        }
        
        public void ChangeGuiState()
        {
            if (_gui != null) _gui.ChangeState();
        }
    }
}
