/*
 * Stands in for the options store without any file behind it: OptionSettings is never assigned
 * here and stays null, OptionsExists is always false, and every write call does nothing.
 */
using Velnelor.Desktop.Data.Entities;

namespace Velnelor.Desktop.Data;

public class NullOptionsStore : IStoreOptions
{
    public OptionSettings OptionSettings { get; private set; }

    public bool OptionsExists => false;
    public void SetShowUIOnStartUp(bool show)
    {
    }

    public void IncrementStartupCount()
    {
    }

    public void Save()
    {
    }
}
