/*
 * Exposes stored option settings, whether they exist yet, and a Save call.
 */
using Velnelor.Desktop.Data.Entities;

namespace Velnelor.Desktop.Data;

public interface IStoreOptions
{
    OptionSettings OptionSettings { get; }
    bool OptionsExists { get; }

    void Save();
}
