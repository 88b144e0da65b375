namespace Velnelor.Desktop.Core.Configuration;

/// <summary>
/// Event arguments raised by a configuration provider when its data changed; listeners reload
/// the provider to get the new data.
/// </summary>
public class ConfigurationDataChangedEventArgs : EventArgs
{
}
