/*
 * Base class for commands: each instance gets a fresh Guid identity and its own empty property
 * bag, and ToString joins the type name with that Id.
 */
using System;

namespace Velnelor.Desktop.Core.CommandProcessor;

public class Command
{
    private readonly Guid _id = Guid.NewGuid();

    protected Command()
    {
        Bag = new CommandPropertyBag();
    }

    public Guid Id
    {
        get { return _id; }
    }

    public CommandPropertyBag Bag { get; private set; }
    /// <summary>
    /// Defaults to false; subclasses opt in from their constructors.
    /// </summary>
    public bool CanWorkWhileJittering { get; protected set; }

    public override string ToString()
    {
        return GetType().Name + " " + Id.ToString();
    }
}
