/*
 * Stores one workspace setting as a name and a string value.
 */
namespace Velnelor.Desktop.Client.ResponseModel
{
    public class WorkspaceSettingResponse
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
