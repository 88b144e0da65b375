/*
 * Draws a random delay from a fixed six-bucket distribution whose bucket bounds come from the
 * caller. A first random number picks a bucket by cumulative probability. A second picks a uniform
 * point between that bucket's lower and upper bound.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velnelor.Desktop.Core.Push;

namespace Velnelor.Desktop.Core.Jitter
{
    public class JitteredDelayGenerator : IJitteredDelayGenerator
    {
        private readonly IGenerateRandom _randomGenerator;

        public JitteredDelayGenerator(IGenerateRandom randomGenerator)
        {
            _randomGenerator = randomGenerator;
        }

        /// <summary>
        /// Example with bounds {5000,10000,30000,50000,70000,90000}: a first draw of 0.35 selects
        /// cumulative 0.4, giving an upper bound of 50000 and a lower bound of 30000. A second draw
        /// of 0.5 then gives 30000 + 0.5 × 20000 = 40000.
        /// </summary>
        public double NextMillisecondDelay(int[] millisecondDistribution)
        {
            var discreteDistributionBuckets = GetDiscreteDistributionBuckets(millisecondDistribution);
            var nextDouble = _randomGenerator.NextDouble();

            var maxProbability = (from d in discreteDistributionBuckets
                                  where d.Value.CummulativeProbability >= nextDouble
                                  select d.Value.CummulativeProbability).Min();
            var keyMax = (from d in discreteDistributionBuckets
                          where d.Value.CummulativeProbability == maxProbability
                          select d.Key).Single();


            // Takes the last entry before keyMax in enumeration order, which is the next lower
            // bound when the values ascend. For the smallest bound the lower limit becomes 0, so
            // with the example bounds a first draw of 0.005 gives a delay between 0 and 5000.
            var lowerDelay = discreteDistributionBuckets.TakeWhile(d => d.Key < keyMax).LastOrDefault();

            var upperDelay = keyMax;
            var lowerRange = upperDelay == discreteDistributionBuckets.Keys.Min() ? 0 : lowerDelay.Key;
            var nextDouble1 = _randomGenerator.NextDouble();
            return lowerRange + (nextDouble1 * (upperDelay - lowerRange));
        }

        internal Dictionary<int, JitterDelayDistribution> GetDiscreteDistributionBuckets(int[] millisecondDistribution)
        {
            if (millisecondDistribution.Length != 6)
            {
                throw new ArgumentException("Millisecond distribution must be of length 6");
            }

            // Fixed weights of 1%, 2% and 7%, then 30% three times, put 90% of draws in the top
            // three buckets. Duplicate bounds make the dictionary initializer throw
            // ArgumentException.
            return new Dictionary<int, JitterDelayDistribution>
               {
                   { millisecondDistribution[0], new JitterDelayDistribution(0.01, 0.01) },
                   { millisecondDistribution[1], new JitterDelayDistribution(0.02, 0.03) },
                   { millisecondDistribution[2], new JitterDelayDistribution(0.07, 0.1) },
                   { millisecondDistribution[3], new JitterDelayDistribution(0.3, 0.4) },
                   { millisecondDistribution[4], new JitterDelayDistribution(0.3, 0.7) },
                   { millisecondDistribution[5], new JitterDelayDistribution(0.3, 1) }
               };  
        }
    }
}
