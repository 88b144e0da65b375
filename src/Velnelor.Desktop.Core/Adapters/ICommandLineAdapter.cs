/*
 * Contract that takes the command-line arguments as one string array and processes them.
 */
namespace Velnelor.Desktop.Core.Adapters;

public interface ICommandLineAdapter
{
    void Process(string[] args);
}
