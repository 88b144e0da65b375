using Velnelor.Desktop.Core.LoggingAndIoC;

namespace Velnelor.Desktop.Note.Core.Controllers
{
    /// <summary>
    /// The Note's name for the debug flag of Core's IDebugProvider.
    /// </summary>
    public interface IDebugController : IDebugProvider
    {
    }
}
