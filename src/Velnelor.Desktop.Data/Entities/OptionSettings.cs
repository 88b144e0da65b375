/*
 * Holds three user options and pushes every change to a store. Each setter writes its field first
 * and then calls Save on whichever IStoreOptions is currently registered, so the store sees the
 * new value.
 */
using System.Linq;
using Velnelor.Desktop.Common;

namespace Velnelor.Desktop.Data.Entities
{
    public class OptionSettings
    {
        private IStoreOptions _optionsStore;

        private bool _showUIOnStartUp;
        private int _startUpCount;
        private string _lastSeenVersion;

        /// <summary>
        /// The constructor assigns fields directly, so no Save happens until a property is set.
        /// </summary>
        public OptionSettings()
        {
            _showUIOnStartUp = true; //by default 
            _startUpCount = 0;
            _optionsStore = new NullOptionsStore();//this prevents the store from being null
        }

        public bool ShowUIOnStartUp
        {
            get { return _showUIOnStartUp; }
            set
            {
                // Save runs on every assignment, even when the value is unchanged.
                _showUIOnStartUp = value;
                _optionsStore.Save();
            }
        }

        public int StartupCount
        {
            get { return _startUpCount; }
            set
            {
                _startUpCount = value;
                _optionsStore.Save();
            }
        }

        public string LastSeenVersion
        {
            get { return _lastSeenVersion; }
            set
            {
                _lastSeenVersion = value;
                _optionsStore.Save();
            }
        }

        /// <summary>
        /// Replaces the default store, so setters called before this reach only the
        /// NullOptionsStore instance.
        /// </summary>
        public void RegisterObserver(IStoreOptions optionsStore)
        {
            _optionsStore = optionsStore;
        }

    }
}
