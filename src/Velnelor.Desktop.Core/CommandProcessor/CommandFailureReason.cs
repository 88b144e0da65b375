/*
 * Reasons passed when a command is compensated, from connection problems to unexpected exceptions.
 */
namespace Velnelor.Desktop.Core.CommandProcessor;

public enum CommandFailureReason
{
    ConnectionProblem,

    ServerProblem,

    UserClosedLoginView,

    Permissions,

    Deleted,

    Conflict,

    UnexpectedException
}
