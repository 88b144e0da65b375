namespace Velnelor.Desktop.Core.CommandProcessor;

/// <summary>
/// Implementations of this interface are used to get an instance of a command handler.
/// </summary>
public interface IServiceActivator
{
    /// <summary>
    /// This method is used to get and execute a command handler for a specific command.
    /// </summary>
    /// <typeparam name="T">The type of command.</typeparam>
    /// <param name="command">The command the service activator should find a corresponding handler for.</param>
    string GetServiceAndExecute<T>(T command);

    /// <summary>
    /// Finds the handler for the command type and runs its compensation with the given reason.
    /// </summary>
    void GetServiceAndCompensate<T>(T command, CommandFailureReason failureReason);
}
