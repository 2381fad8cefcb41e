/*
 * Three download statuses; Complete is zero and therefore the default value.
 */
namespace Nortetec.Enums
{
    public enum DownloadStatus
    {
        Complete,
        Processing,
        Failure
    }
}
