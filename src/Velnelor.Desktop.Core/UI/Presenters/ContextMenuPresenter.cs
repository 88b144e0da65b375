/*
 * Builds the tray context menu once and keeps it in step with sign-in and user changes published
 * on the hub. The user label, the About item and their separator are held in fields and also
 * placed in the single item list. Each handler changes those shared objects and then hands the
 * whole list back to the notification view to redraw. Menu clicks do no work themselves; they only
 * publish hub events.
 */
using Velnelor.Desktop.Common.Model;
using System.Diagnostics.CodeAnalysis;
using Velnelor.Desktop.Data.Events;

namespace Velnelor.Desktop.Core.UI.Presenters;

[ExcludeFromCodeCoverage]
public class ContextMenuPresenter : IContextMenuPresenter
{
    private readonly INotificationView _notificationView;
    private readonly IMessageHub _hub;
    private readonly IUserSettingStore _userSetting;
    private readonly ContextMenuItem _userContextMenu;
    private readonly List<ContextMenuItem> _contextMenuItems;
    private readonly ContextMenuItem _aboutContextMenu;
    private readonly ContextMenuItem.ContextMenuItemSeperator _userInfoSeperator;

    public ContextMenuPresenter(INotificationView notificationView,
        IMessageHub hub,
        IUserSettingStore userSetting)
    {
        _notificationView = notificationView;
        _hub = hub;
        _userSetting = userSetting;
        _hub.Subscribe<ApplicationStartedEvent>(OnApplicationStarted);
        _hub.Subscribe<UIUserUpdatedEvent>(OnUserUpdated);
        _hub.Subscribe<UISignInEvent>(OnSignIn);
        _hub.Subscribe<UISignOutEvent>(OnSignOut);
        // Disabled so the display name shows as a label. It stays hidden, along with About and the
        // separator, until sign-in or a LoggedIn start.
        _userContextMenu = new ContextMenuItem(GetUserName()) { Enabled = false, Visible = false };
        _aboutContextMenu = new ContextMenuItem("About")
        {
            ClickAction = OnAbout,
            Visible = false
        };
        _userInfoSeperator = new ContextMenuItem.ContextMenuItemSeperator { Visible = false };
        // The order here is the order shown. The trailing separator and Quit are never hidden.
        _contextMenuItems =
        [
            new ContextMenuItem("Show Jalroro Collaboration Portal Desktop") { ClickAction = ShowDesktop },
            new ContextMenuItem("Open Jalroro Collaboration Portal on the web") { ClickAction = OpenWeb },
            _userInfoSeperator,
            _userContextMenu,
            _aboutContextMenu,
            new ContextMenuItem.ContextMenuItemSeperator(),
            new ContextMenuItem("Quit") { ClickAction = OnQuit }
        ];
    }

    public void CreateContextMenu()
    {
        _notificationView.RefreshContextMenuItems(_contextMenuItems);
    }

    private void OnUserUpdated(UIUserUpdatedEvent e)
    {
        // The caption is re-read from the user store rather than taken from the event, and then
        // the menu is redrawn.
        _userContextMenu.Caption = GetUserName();
        _notificationView.RefreshContextMenuItems(_contextMenuItems);
    }

    private void OnApplicationStarted(ApplicationStartedEvent e)
    {
        // Only a LoggedIn start reveals the user items. Any other state leaves their visibility as
        // it was, yet the menu is still pushed to the view.
        if (e.Content == Velnelor.Desktop.Core.UI.ApplicationState.LoggedIn)
        {
            SetItemsVisibility(true);
        }

        _notificationView.RefreshContextMenuItems(_contextMenuItems);
    }

    private void OnQuit()
    {
        // Publishes the show event before the quit event, so subscribers receive the show request
        // first.
        ShowDesktop();
        _hub.Publish(new UIQuitButtonClickedEvent());
    }

    private void OpenWeb()
    {
        _hub.Publish(new UIOpenVelnelorWebEvent());
    }

    private void ShowDesktop()
    {
        _hub.Publish(new UIShowClickedEvent());
    }

    private void OnAbout()
    {
        _hub.Publish(new UIShowClickedEvent());
        _hub.Publish(new UIShowAboutEvent());
    }

    private string GetUserName()
    {
        User? user = _userSetting.Get();
        return user != null ? user.DisplayName : string.Empty;
    }

    private void OnSignIn(UISignInEvent obj)
    {
        SetItemsVisibility(true);
        _notificationView.RefreshContextMenuItems(_contextMenuItems);
    }

    private void OnSignOut(UISignOutEvent obj)
    {
        SetItemsVisibility(false);
        _notificationView.RefreshContextMenuItems(_contextMenuItems);
    }

    private void SetItemsVisibility(bool visible)
    {
        _userInfoSeperator.Visible = visible;
        _aboutContextMenu.Visible = visible;
        _userContextMenu.Visible = visible;
    }
}
