/*
 * Holds a function name and its argument array exactly as given, with no checks on either.
 */
namespace Velnelor.Desktop.Core.UI
{
    public class UIJsCommand
    {
        public UIJsCommand(string functionName, object[] args)
        {
            FunctionName = functionName;
            Args = args;
        }

        public string FunctionName { get; set; }
        public object[] Args { get; set; }
    }
}
