/*
 * Factory contract that returns one IBaseSuiteInteractor instance for each call.
 */
using TeldaDor.ServicePart.Interactions.KKM;

namespace TeldaDor.SdkManager.Models {
    public interface ISafeInstanceCreator {
        IBaseSuiteInteractor CreateInteractorSafe();
    }
}
