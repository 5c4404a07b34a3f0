/*
 * Delegate signature for a callback that receives one ExtendedGenericChequeModel.
 */
using TeldaDor.ServicePart.Models.Cheque;

namespace TeldaDor.ServicePart.Cheque.Sender {
    public delegate void OnGenericChequeParsedListener(ExtendedGenericChequeModel cheque);
}
