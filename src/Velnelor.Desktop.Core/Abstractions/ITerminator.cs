/*
 * Contract that exposes two lifecycle calls: terminate and restart.
 */
namespace Velnelor.Desktop.Core.Abstractions
{
    public interface ITerminator
    {
        void Terminate();

        void Restart();
    }
}
