/*
 * Three contact information kinds, Email, Url and Phone, numbered from zero.
 */
namespace Nortetec.Enums
{
    public enum ContactInformationType
    {
        Email,
        Url,
        Phone
    }
}
