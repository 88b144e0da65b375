using System.IO;
using log4net;

namespace Velnelor.Desktop.Note.Core.Adapters
{
    /// <summary>
    /// Reads and writes the note file the app was started with. Saving the file is what lets the
    /// Velnelor program, which watches it, upload the new version.
    /// </summary>
    public class JavascriptAdapter : IJavascriptAdapter
    {
        private readonly IApp _app;
        private readonly ILog _log = VelnelorDesktopLogger.GetALog<JavascriptAdapter>();

        public JavascriptAdapter(IApp app)
        {
            _app = app;
        }

        public string GetDocument()
        {
            if (_app.FileName == string.Empty)
                return string.Empty;

            return File.ReadAllText(_app.FileName);
        }

        public void RunCommand(string operation, string uri, string actionedFrom)
        {
            _log.Info("Run command " + operation + " from " + actionedFrom);
            switch (operation)
            {
                case "save":
                    // Opened without a note file, there is nowhere to save to.
                    if (_app.FileName == string.Empty)
                    {
                        _log.Warn("No note file to save to");
                        break;
                    }
                    File.WriteAllText(_app.FileName, uri);
                    break;
                default:
                    _log.Warn("Unknown command " + operation);
                    break;
            }
        }
    }
}
