/*
 * Turns an int array of millisecond values into one double millisecond delay.
 */
namespace Velnelor.Desktop.Core.Jitter
{
    public interface IJitteredDelayGenerator
    {
        double NextMillisecondDelay(int[] millisecondDistribution);
    }
}
