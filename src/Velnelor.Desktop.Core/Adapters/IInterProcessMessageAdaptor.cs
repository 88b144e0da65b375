/*
 * Contract that processes one message from another process, given as a string.
 */
namespace Velnelor.Desktop.Core.Adapters;

public interface IInterProcessMessageAdaptor
{
    void Process(string message); 
}
