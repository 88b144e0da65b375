/*
 * Holds one delay bucket's own probability and the running total of probabilities up to and
 * including that bucket.
 */
namespace Velnelor.Desktop.Core.Jitter
{
    public class JitterDelayDistribution
    {
        public JitterDelayDistribution(double probability, double cummulativeProbability)
        {
            Probability = probability;
            CummulativeProbability = cummulativeProbability;
        }

        public double Probability { get; private set; }

        public double CummulativeProbability { get; private set; }
    }
}
