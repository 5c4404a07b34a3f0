/*
 * Base for a test. A subclass's Process builds a list of operations, and Run stores it, using an
 * empty list if null comes back. ConvertResult then turns the stored list into plain dictionaries.
 */
using TeldaDor.Common;
using System.Collections.Generic;

namespace TeldaDor.ServicePart.Utils.Tests.Base
{
    public abstract class BaseTest
    {
        private List<TestOperation> _operations = null;

        protected abstract List<TestOperation> Process();

        public void Run()
        {
            _operations = Process();
            if (_operations == null)
                _operations = new List<TestOperation>();
        }

        /// <summary>
        /// Call Run first, or _operations is null and this throws. Each operation becomes a
        /// dictionary with name, err and data. Err is null when there are no errors; otherwise it
        /// holds one desc entry per error, plus info only when Info isn't null.
        /// </summary>
        public List<Dictionary<string, object>> ConvertResult()
        {
            var res = new List<Dictionary<string, object>>(_operations.Count);
            foreach (var o in _operations) 
            {
                List<Dictionary<string, object>> err = null;
                if (o.Errors != null && o.Errors.Count != 0)
                {
                    err = new List<Dictionary<string, object>>();
                    foreach (var e in o.Errors) 
                    {
                        var errorEntry = new Dictionary<string, object>() 
                        {
                            { "desc", e.Description }
                        };

                        if (e.Info != null)
                            errorEntry.Add("info", e.Info);

                        err.Add(errorEntry);
                    }
                }

                res.Add(new Dictionary<string, object>() 
                { 
                    { "name", o.Name },
                    { "err", err },
                    { "data", o.Data }
                });
            }

            return res;
        }
    }
}
