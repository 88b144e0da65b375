/*
 * Inter-process command carrying a file path, which the factory resolves to a full path before
 * use.
 */
namespace Velnelor.Desktop.Core.IPC.Commands
{
    public class UploadFileCommand : InterProcessCommandBase 
    {
        internal const string UploadCommandName = "UploadFile";

        public override string CommandName
        {
            get { return UploadCommandName; }
        }

        public string FilePath { get; set; }
    }
}
