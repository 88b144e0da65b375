/*
 * Supplies the six millisecond bounds that drive jittered delays for each delay type. The values
 * come from an UpdateManifest, which is either loaded lazily from the local manifest store or
 * pushed in through Update. Any type whose manifest array is missing falls back to a built-in
 * default.
 */
using Velnelor.Desktop.Core.AutoUpdate;
using Velnelor.Desktop.Common.Logging;
using Microsoft.Extensions.Logging;
using System;

namespace Velnelor.Desktop.Core.Jitter
{
    public class JitterDelayConfig : IConfigureJitter
    {
        private readonly IStoreLocalManifest _localManifestStore;
        private UpdateManifest _manifest;

        /// <summary>
        /// Each default lists six ascending bucket bounds, the exact count JitteredDelayGenerator
        /// requires.
        /// </summary>
        private readonly int[] _defaultMillisecondsForPushReconnect = {5000, 10000, 30000, 50000, 70000, 90000};
        private readonly int[] _defaultMillisecondsForApiSaturation = {5000, 10000, 30000, 50000, 70000, 90000};
        private readonly int[] _defaultMillisecondsForMetaDataUpdate = {278, 556, 1111, 2778, 3889, 5000};

        public JitterDelayConfig(IStoreLocalManifest localManifestStore)
        {
            _localManifestStore = localManifestStore;
            Log = VelnelorDesktopLogger.GetALog<JitterDelayConfig>();
        }

        public ILogger Log { get; set; }

        private UpdateManifest Manifest
        {
            // Caches the stored manifest on first read. If the store returns null, nothing is
            // cached and the store is asked again on every later access.
            get { return _manifest ?? (_manifest = _localManifestStore.Get()); }
        }

        public void Update(UpdateManifest manifest)
        {
            // A null manifest leaves the current one in place. Otherwise the new manifest replaces
            // the cached one, so no later store read happens.
            if(manifest == null) return;
            Log.LogInformation("Updating JitterConfig... {0}", manifest);
            _manifest = manifest;
        }

        public int[] GetDelayFor(JitterDelayTypes delayType)
        {
            switch(delayType)
            {
                case JitterDelayTypes.ApiSaturation:
                    return GetManifestDelayRange(m => m.JitterForApiSaturation, _defaultMillisecondsForApiSaturation); 
                case JitterDelayTypes.MetadataChanged:
                    return GetManifestDelayRange(m => m.JitterForMetaDataUpdate, _defaultMillisecondsForMetaDataUpdate);     
                case JitterDelayTypes.Reconnect:
                    return GetManifestDelayRange(m => m.JitterForPushReconnect, _defaultMillisecondsForPushReconnect);
                default:
                    throw new ArgumentOutOfRangeException("delayType");   
            }
        }

        private int[] GetManifestDelayRange(Func<UpdateManifest, int[]> manifestDelay, int[] defaultDelayRange)
        {
            // Manifest arrays are returned as they are, with no check on length or order. An array
            // that does not hold six values is rejected only when JitteredDelayGenerator uses it.
            if(Manifest == null) {
                Log.LogInformation("UpdateManifest not available. Using the default ones: {0}", defaultDelayRange);
                return defaultDelayRange;
            }

            var delayRange = manifestDelay(Manifest);
            if(delayRange == null) {
                 Log.LogInformation("Jittering values in UpdateManifest are not available. Using the default ones: {0}", defaultDelayRange);
                 return defaultDelayRange;
            }
            return delayRange; 
        }
    }
}
