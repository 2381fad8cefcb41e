/*
 * Four login outcomes; Success is zero and therefore also the default value.
 */
namespace Nortetec.Models.NortetecLogin
{
    public enum LoginStatus
    {
        Success,
        Failed,
        NetworkError,
        BadRequest
    }
}
