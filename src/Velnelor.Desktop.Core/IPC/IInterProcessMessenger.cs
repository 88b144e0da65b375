/*
 * Disposable messenger with a Listen call and two Send overloads: a raw string or a command
 * object.
 */
using Velnelor.Desktop.Core.IPC.Commands;
using System;

namespace Velnelor.Desktop.Core.IPC
{
    public interface IInterProcessMessenger : IDisposable
    {
        void Listen();
        void Send(string s);
        void Send(IInterProcessCommand command);
    }
}
