/*
 * Two login states; LoggedIn is 0, so an unset value reads as LoggedIn.
 */
namespace Velnelor.Desktop.Core.UI
{
    public enum ApplicationState
    {
        LoggedIn,
        NotLoggedIn
    }
}
