 /*
  * Inter-process command asking the receiving instance to open the document given by DocumentUri,
  * named "OpenDocument".
  */
 namespace Velnelor.Desktop.Core.IPC.Commands
{
    public class OpenDocumentCommand : InterProcessCommandBase 
    {
        internal const string UploadCommandName = "OpenDocument";
        public override string CommandName
        {
            get { return UploadCommandName; }
        }

        public string DocumentUri { get; set; }
    }
};
