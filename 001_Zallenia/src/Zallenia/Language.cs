/*
 * Names two languages: Russian is 0 and English is 1.
 */
namespace Zallenia
{
    public enum Language
    {
        Russian,
        English
    }
}
