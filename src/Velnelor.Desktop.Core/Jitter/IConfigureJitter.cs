/*
 * Accepts an UpdateManifest through Update and returns an int array for each JitterDelayTypes
 * value.
 */
using Velnelor.Desktop.Core.AutoUpdate;

namespace Velnelor.Desktop.Core.Jitter
{
    public interface IConfigureJitter
    {
        void Update(UpdateManifest manifest);
        int[] GetDelayFor(JitterDelayTypes delayType);
    }
}
