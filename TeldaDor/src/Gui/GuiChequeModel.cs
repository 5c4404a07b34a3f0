/*
 * Immutable holder for a captured cheque's id, amount, timestamp, raw body and payment type for
 * the GUI. Values are set only in the constructor and then exposed read-only.
 */
using System.Xml.Serialization;

namespace TeldaDor.Gui
{
    public class GuiChequeModel
    {
        readonly string _id;
        readonly long _amount;
        readonly long _ts;
        readonly string _rawbody;
        readonly string _paymentType;

        public GuiChequeModel(string id, long amount, long ts, string rawbody, string paymentType)
        {
            _id = id;
            _amount = amount;
            _ts = ts;
            _rawbody = rawbody;
            _paymentType = paymentType;
        }

        public string Id
        {
            get { return _id; }
        }

        public long Amount
        {
            get { return _amount; }
        }

        public long Ts
        {
            get { return _ts; }
        }

        public string Rawbody
        {
            get { return _rawbody; }
        }

        public string PaymentType
        {
            get { return _paymentType; }
        }
    }
}
