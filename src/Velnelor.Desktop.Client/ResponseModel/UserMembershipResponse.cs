/*
 * Lists the workspaces a user belongs to as WorkspaceResponse entries.
 */
namespace Velnelor.Desktop.Client.ResponseModel
{
    public class UserMembershipResponse
    {
        public WorkspaceResponse[] Workspaces { get; set; }
    }


}
