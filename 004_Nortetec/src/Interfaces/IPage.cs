/*
 * Contract of two parameterless void methods: InitPage and UpdateLanguage.
 */
namespace Nortetec.Interfaces
{
    public interface IPage
    {
        void InitPage ();

        void UpdateLanguage();
    }
}
