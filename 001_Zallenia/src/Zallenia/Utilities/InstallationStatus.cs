/*
 * Install states with explicit values: first install 0, update 1, none 2.
 */
namespace Zallenia.Utilities
{
    public enum InstallationStatus
    {
        FirstInstall = 0,
        Updated = 1,
        None = 2
    }
}
