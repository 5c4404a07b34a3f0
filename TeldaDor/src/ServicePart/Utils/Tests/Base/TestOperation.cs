/*
 * Result of one named check; callers here pass null Errors on success and a list on failure, while
 * Data holds optional measurements such as ping time.
 */
using System.Collections.Generic;

namespace TeldaDor.ServicePart.Utils.Tests.Base
{
    public class TestOperation
    {
        public string Name { get; private set; }
        public List<OperationError> Errors { get; private set; }
        public Dictionary<string, object> Data { get; private set; }

        public TestOperation(string name, List<OperationError> errors, Dictionary<string, object> data)
        {
            Name = name;
            Errors = errors;
            Data = data;
        }
    }
}
