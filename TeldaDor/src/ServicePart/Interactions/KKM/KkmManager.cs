using System;
using TeldaDor.Common;
using TeldaDor.Common.Configuration;
using TeldaDor.SdkManager;

namespace TeldaDor.ServicePart.Interactions.KKM
{
    /// <summary>
    /// Class for managing different KKM interactors
    /// </summary>
    public class KkmManager
    {
        private static readonly object SyncRoot = new object();
        private static volatile KkmManager _instance;
        private IBaseSuiteInteractor _interactor;
        
        /// <summary>
        /// Double-checked lazy creation; volatile keeps a half-built instance from being seen
        /// outside the lock.
        /// </summary>
        public static KkmManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (SyncRoot)
                    {
                        if (_instance == null)
                            _instance = new KkmManager();
                    }
                }
                return _instance;
            }
        }

        private KkmManager()
        {
        }

        /// <summary>
        /// Start interactor
        /// </summary>
        public void Start()
        {
            // The type is read on every Start but only used for lookup while no interactor exists
            // yet.
            var kkmType = Config.KkmData.Type;

            if (_interactor == null)
                _interactor = PluginManager.FindAndCreateInteractor(kkmType);
            
            if (_interactor!=null)
            {
                Log.Info(this, $"KKM interactor selected: {_interactor.GetInteractorName()}");

                // тестирование среды
                try
                {
                    // A failed environment test is only logged; Init is still attempted
                    // afterwards.
                    _interactor.IsStartPossible();
                    Log.Info(this, $"Interactor tested successfully");
                }
                catch (Exception e)
                {
                    Log.Fatal(this, $"Interactor test error: {e.Message}");
                }

                // запуск
                if (_interactor.Init())
                {
                    Log.Info(this, "KKM interactor started");
                }
                else
                {
                    Log.Fatal(this, "KKM interactor failed to start");
                }
            }
            else
            {
                Log.Fatal(this, $"Unknown KKM interactor type: {kkmType}");
            }
        }

        /// <summary>
        /// Stop interactor
        /// </summary>
        public void Stop()
        {
            if (_interactor != null)
                _interactor.Shutdown();
        }

        /// <summary>
        /// Whether KKM available for work
        /// </summary>
        /// <returns></returns>
        public bool IsWorking()
        {
            // False until Start has found an interactor.
            if (_interactor == null) return false;
            return _interactor.IsWorking();
        }

        /// <summary>
        /// Whether kkm work with it's own cheque thread
        /// </summary>
        /// <returns></returns>
        public bool IsWithChequeThread()
        {
            if (_interactor == null) return false;
            return _interactor.UseChequeThread();
        }
    }
}
