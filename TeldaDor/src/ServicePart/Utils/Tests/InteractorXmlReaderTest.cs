/*
 * Pushes a sample cheque through a COM cheque API, but only when the configured KKM data type is
 * the XML cheque reader. Otherwise it returns a single "Invalid interactor" error. The test opens
 * a cheque, adds one item and closes it. A close result of zero counts as success, and any other
 * value or any exception becomes an OperationError. All four outcomes are reported under the
 * operation name "test".
 */
using System;
using System.Collections.Generic;
using TeldaDor.Common.Configuration;
using TeldaDor.ServicePart.Utils.Tests.Base;

namespace TeldaDor.ServicePart.Utils.Tests
{
    public class InteractorXmlReaderTest:BaseTest
    {
        /// <summary>
        /// Fixed sample values passed to ChequeOpen and ChequeAddItem, in the same order as the
        /// call arguments.
        /// </summary>
        private static double TEST_CHEQUEAMOUNT = 0;
        private static short TEST_CHEQUECURRENCY = 100;
        private static double TEST_CHEQUEDISCOUNT = 0;
        public static string TEST_CASHIERNAME = "InteractorXmlTestName";
        private static short TEST_PAYMENT = 101;
        
        private static string TEST_ITEMNAME = "Sausages";
        private static double TEST_ITEMCOUNT = 20.31;
        private static double TEST_ITEMTOTAL = 10.22;
        private static double TEST_ITEMDISCOUNT = 30.22;
        private static string TEST_ITEMCATEGORY = "cat1";
        private static string TEST_ITEMCASHIER = "cashier";
        protected override List<TestOperation> Process()
        {
            return new List<TestOperation>
            {
                CheckCall()
            };
        }

        private TestOperation CheckCall()
        {
            // Any other interactor type skips the COM call entirely and falls through to the error
            // below, which includes the configured type.
            if (Config.KkmData.Type == KkmDataModel.TypeOurXmlChequeReader)
            {
                try
                {
                    // Passing true makes a ProgID that is not registered throw here, and the catch
                    // below reports it.
                    Type chequeType = Type.GetTypeFromProgID("Mirilor.ChequeApi", true);
                    // The instance is dynamic, so member names and argument types are bound at run
                    // time; a mismatch throws and is reported like any other failure.
                    dynamic chequeApi = Activator.CreateInstance(chequeType);
                    // The calls must stay in this order: open, add item, close.
                    chequeApi.ChequeOpen(TEST_CHEQUEAMOUNT, TEST_CHEQUECURRENCY, TEST_CHEQUEDISCOUNT, TEST_CASHIERNAME,
                        TEST_PAYMENT);
                    chequeApi.ChequeAddItem(TEST_ITEMNAME, TEST_ITEMCOUNT, TEST_ITEMTOTAL, TEST_ITEMDISCOUNT,
                        TEST_ITEMCATEGORY, TEST_ITEMCASHIER);
                    // The dynamic return value is converted to ushort here; zero means the cheque
                    // closed successfully.
                    ushort closeResult = chequeApi.ChequeClose();
                    if (closeResult == 0)
                    {
                        // On success Data is an empty dictionary rather than null.
                        return new TestOperation("test", null, new Dictionary<string, object>());
                    } else
                    {
                        return new TestOperation("test", new List<OperationError>() { new OperationError("Invalid result: " + closeResult)}, null);
                    }
                }
                catch (Exception ex)
                {
                    return new TestOperation("test", new List<OperationError>() { new OperationError(ex.Message) }, null);
                }
            }

            return new TestOperation("test", new List<OperationError>() { new OperationError("Invalid interactor: " + Config.KkmData.Type)}, null);
        }
    }
}
