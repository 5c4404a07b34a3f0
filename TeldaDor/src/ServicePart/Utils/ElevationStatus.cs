/*
 * Three-state result of an elevation check, with Error as -1.
 */
namespace TeldaDor.ServicePart.Utils {
    public enum ElevationStatus {
        Error = -1,
        NotElevated = 0,
        Elevated = 1
    }
}
