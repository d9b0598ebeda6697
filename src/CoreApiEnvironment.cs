/*
 * Enumerates four environments; with no explicit values, Prod is 0 and so is the default.
 */
namespace BrivaTix.Core.Api.Client
{
    public enum CoreApiEnvironment
    {
        Prod,
        Sandbox,
        Dev,
        Emulator
    }
}
