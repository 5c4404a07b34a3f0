/*
 * Answers a request by its id, either with an error code and data or with a result dictionary.
 */
using System.Collections.Generic;

namespace TeldaDor.ServicePart.Monitor.Responses {
    public interface IResponseCallback {
        void SendError(object id, int code, object data);
        void SendResult(object id, Dictionary<string, object> result);
    }
}
