/*
 * Interactor lifecycle: start check, boolean Init and Shutdown, working state, name and a
 * cheque-thread flag.
 */
namespace TeldaDor.ServicePart.Interactions.KKM {
    public interface IBaseSuiteInteractor {
        
        bool UseChequeThread();
        void IsStartPossible();
        bool Init();
        bool Shutdown();
        bool IsWorking();
        string GetInteractorName();
    }
}
