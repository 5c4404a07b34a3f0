/*
 * Result codes for a credential check, where only Valid is positive.
 */
namespace TeldaDor.Common.Credentials {
    public enum CredentialStatus {
        Valid = 1,
        BlockedTerminal = -1,
        UnknownTerminal = -2,
        InvalidSignature = -3
    }
}
