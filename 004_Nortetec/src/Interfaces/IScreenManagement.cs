/*
 * Contract with a pair of methods that disable and enable the screen timeout.
 */
namespace Nortetec.Interfaces
{
    public interface IScreenManagement
    {
        void DisableScreenTimeout();
        void EnableScreenTimeout();        
    }
}
