/*
 * Describes one failure within a test operation: a message plus an optional details dictionary,
 * which is null when the one-argument constructor is used.
 */
using System.Collections.Generic;

namespace TeldaDor.ServicePart.Utils.Tests.Base
{
    public class OperationError
    {
        public string Description { get; private set; }
        public Dictionary<string, object> Info { get; private set; }

        public OperationError(string description, Dictionary<string, object> info)
        {
            Description = description;
            Info = info;
        }

        public OperationError(string description)
        {
            Description = description;
            Info = null;
        }
    }
}
