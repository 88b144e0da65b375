using Velnelor.Desktop.Core.LoggingAndIoC;

namespace Velnelor.Desktop.Note.Core.Controllers
{
    /// <summary>
    /// Core's DebugProvider under the Note's name.
    /// </summary>
    public class DebugController : DebugProvider, IDebugController
    {
    }
}
