/*
 * Wraps a device interactor so that exceptions from its calls are caught, logged under
 * "PluginExecutor" and turned into a false result. Init first gives a file-based interactor the
 * configured file read delay from Config.KkmData and then delegates. Shutdown and IsWorking
 * delegate in the same way. IsStartPossible is passed through with no catch, so its exceptions
 * reach the caller, and the name lookup falls back to a fixed text when the interactor throws.
 */
using System;
using TeldaDor.Common;
using TeldaDor.Common.Configuration;
using TeldaDor.ServicePart.Interactions.KKM;
using VelsaRo.SDK;
using VelsaRo.SDK.Interactor;
using VelsaRo.SDK.Interactor.Files;

namespace TeldaDor.SdkManager.SafeExecutors
{
    /// <summary>
    /// IKkmInteractor safe execution wrapper
    /// </summary>
    class SafeInteractorExecutor : IBaseSuiteInteractor
    {
        private readonly IBaseKkmInteractor _interactor;
        private readonly ILog _logger;
        
        public SafeInteractorExecutor(IBaseKkmInteractor interactor, ILog logger)
        {
            _interactor = interactor;
            _logger = logger;
        }

        /// <summary>
        /// Reports that no cheque thread is used, whatever the wrapped interactor is.
        /// </summary>
        public bool UseChequeThread()
        {
            return false;
        }

        public void IsStartPossible()
        {
            _interactor.IsStartPossible();
        }

        public bool Init()
        {
            try
            {
                // The delay must be set before _interactor.Init runs, so the interactor starts
                // with it; interactors that are not a BaseFileInteractor are left untouched.
                var fileInt = _interactor as BaseFileInteractor;
                if (fileInt != null)
                {
                    //File interactor File read delay
                    fileInt.FileReadDelay = Config.KkmData.FileReadDelay;
                    Log.Info(this, "File interactor fileReadDelay has been set to " + fileInt.FileReadDelay);
                }
                return _interactor.Init();
            }
            catch (Exception e)
            {
                // Only the exception message is logged, and the caller gets false, the same value
                // as an Init that failed without throwing.
                _logger.ErrorFormat("PluginExecutor", "Failed to execute Interactor.Init: {0}", e.Message);
                return false;
            }
        }

        public bool Shutdown()
        {
            try
            {
                return _interactor.Shutdown();
            }
            catch (Exception e)
            {
                _logger.ErrorFormat("PluginExecutor", "Failed to execute Interactor.Shutdown: {0}", e.Message);
                return false;
            }
        }


        public bool IsWorking()
        {
            try
            {
                return _interactor.IsWorking();
            }
            catch (Exception e)
            {
                _logger.ErrorFormat("PluginExecutor", "Failed to execute Interactor.IsWorking: {0}", e.Message);
                return false;
            }
        }


        public string GetInteractorName()
        {
            try
            {
                return _interactor.GetInteractorName();
            }
            catch (Exception)
            {
                // A throwing interactor still yields a string that can be shown or logged.
                return "Crashed interactor";
            }
        }

    }

}
