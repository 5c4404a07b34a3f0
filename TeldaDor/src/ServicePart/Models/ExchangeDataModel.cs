/*
 * Lazily creates one process-wide ExchangeDataModel and keeps a token string that callers share
 * through it. Instance uses double-checked locking on SyncRoot, so only one instance is created
 * even when first accessed concurrently. GetToken and SetToken are synchronized on the instance
 * and log each access without the token value.
 */
namespace TeldaDor.ServicePart.Models
{
    using System;
    using System.Runtime.CompilerServices;
    using Common;

    public class ExchangeDataModel
    {
        private static readonly object SyncRoot = new Object();

        /// <summary>
        /// Volatile, so a thread that skips the lock still sees a fully constructed instance.
        /// </summary>
        private static volatile ExchangeDataModel _instance; 

        private String _token;

        public static ExchangeDataModel Instance
        {
            get
            {
                // ReSharper disable ConvertIfStatementToReturnStatement
                if (_instance == null)
                {
                    lock (SyncRoot)
                    {
                        if (_instance == null)
                            _instance = new ExchangeDataModel();
                    }
                }
                // ReSharper restore ConvertIfStatementToReturnStatement
                return _instance;
            }
        }

        private ExchangeDataModel()
        {
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public String GetToken()
        {
            Log.Info(this, "Token return");
            return _token;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SetToken(String newToken)
        {
            Log.Info(this, "Token set");
            _token = newToken;
        }
    }
}
