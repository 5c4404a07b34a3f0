/*
 * Forwards captured cheques and UI reload requests to the GUI in the inherited _gui field, and
 * does nothing while no GUI is attached or logged in.
 */
using TeldaDor;
using TeldaDor.Gui;
using TeldaDor.Interfaces;
using TeldaDor.ServicePart.Models.Cheque;
using System;

namespace VelsaRoService.Implementations
{
    internal class DataExchangerImpl : AbstractDataExchanger
    {
        public override void CreateGui()
        {
        }

        public override void SendToGuiChequeCaptured(ExtendedGenericChequeModel gcm)
        {
            if (_gui == null || !_gui.IsLogged()) return;
            // Cheques with a zero or negative amount are dropped before any model is built.
            if (gcm.Amount <= 0) return;

            GuiChequeModel guiChequeModel;
            // A normalized core model takes precedence: its amount is multiplied by 100 and
            // truncated to long, so 12.5 becomes 1250, and no raw body is sent.
            if (gcm.CoreNormalizedModel != null)
            {
                var core = gcm.CoreNormalizedModel;
                guiChequeModel = new GuiChequeModel(core.Number, (long)(core.Amount * 100), core.Timestamp, null, "Рубли");
            }
            else
            {
                // Without a core model, the cheque's own amount goes through unchanged and the raw
                // bytes, if any, are sent as Base64.
                guiChequeModel = new GuiChequeModel(gcm.Id, gcm.Amount, gcm.Ts, gcm.Rawbody != null ? Convert.ToBase64String(gcm.Rawbody) : null, "Рубли");
            }
            _gui.JrpcChequeCaptured(guiChequeModel);
        }

        public override bool ReloadUi()
        {
            if (_gui == null || !_gui.IsLogged()) return false;

            _gui.ReloadUi();
            return true;
        }
    }
}
