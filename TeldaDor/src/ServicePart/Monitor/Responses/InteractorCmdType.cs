/*
 * Two interactor commands, START and STOP, visible only inside this assembly.
 */
namespace TeldaDor.ServicePart.Monitor.Responses {
    enum InteractorCmdType {
        START,
        STOP
    }
}
