using Velnelor.Desktop.Core.CommandProcessor;

namespace Velnelor.Desktop.Core.Commands;

/// <summary>
/// Has no constructor, so the flags default to false unless set.
/// </summary>
public class GetEntryPointCommand : Command
{
    /// <summary>True when triggered by a Mac sign-in.</summary>
    public bool FromMacSignIn { get; set; }

    /// <summary>True when this retrieval is part of a reconnection flow.</summary>
    public bool FromReconnection { get; set; }
}
