/*
 * Contract with one method, closeApplication, which takes and returns nothing.
 */
namespace Nortetec.Interfaces
{
    public interface ICloseApplication
    {
        void closeApplication();
    }
}
