/*
 * Runs the tray icon for the desktop client: balloon notifications, a context menu rebuilt on
 * request, and a status icon that shows connected, disconnected or traffic. Setting IconState
 * swaps the tray image. The traffic animation uses a System.Timers.Timer whose ticks run on
 * thread-pool threads and cycle through eight frames under a shared lock. A left click on the icon
 * publishes UIShowClickedEvent on the message hub. A balloon click runs the ClickAction stored in
 * the icon's Tag.
 */
using Velnelor.Desktop.Core.UI;
using Velnelor.Desktop.Core.UI.ClickActions;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Timers;
using System.Windows.Forms;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Core.Abstractions.Common;
using Velnelor.Desktop.Core.Extensions;
using Velnelor.Desktop.Core.TinyMessages;
using Velnelor.Desktop.Core.TinyMessages.UIEvent;
using Velnelor.Desktop.Win.UI.Properties;
using Microsoft.Extensions.Logging;
using Velnelor.Desktop.Core.LoggingAndIoC;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Messaging;
using Image = System.Drawing.Image;
using ProgressBar = System.Windows.Forms.ProgressBar;
using Size = System.Drawing.Size;

namespace Velnelor.Desktop.Win.UI.OSSpecific
{
    public class NotificationView : INotificationView, IDisposable
    {
        private readonly IMessageHub _hub;
        private readonly ILogger _log;
        /// <summary>
        /// Guards creation, teardown and ticks of _timerAnimation, because Elapsed fires on
        /// thread-pool threads.
        /// </summary>
        private readonly object _lockTimer = new object();

        /// <summary>
        /// Timer interval in milliseconds, taken from configuration.
        /// </summary>
        private readonly int _trafficAnimationTick;

        private NotifyIcon _icon;
        private System.Timers.Timer _timerAnimation;
        /// <summary>
        /// Index of the next frame to show; it reaches _trafficIcons.Length after the last frame
        /// and is reset to 0 on the following tick.
        /// </summary>
        private int _currDisplayedIconIndex;

        private static readonly Icon IconConnected = Resources.standard_ico;
        private static readonly Icon _iconDisconnected = Resources.disconnected_ico;
        /// <summary>
        /// The same image as the last animation frame, shown as the static traffic state until the
        /// first tick.
        /// </summary>
        private static readonly Icon _iconDownloadingUploading = Resources.uploading_8_ico;

        private static readonly Icon[] _trafficIcons =
        [
            Resources.uploading_1_ico,
            Resources.uploading_2_ico,
            Resources.uploading_3_ico,
            Resources.uploading_4_ico,
            Resources.uploading_5_ico,
            Resources.uploading_6_ico,
            Resources.uploading_7_ico,
            Resources.uploading_8_ico
        ];

        private IconState _icoState;
        /// <summary>
        /// The state to restore when the animation stops; it is captured only when an animation
        /// actually starts.
        /// </summary>
        private IconState _lastIconState;
        public IconState IconState
        {
            get => _icoState;
            // Every assignment logs and changes the tray image; a value outside the three cases
            // only updates the field.
            private set
            {
                _icoState = value;
                _log.LogDebug("Setting {0}", value);
                switch (value)
                {
                    case IconState.Disconnected:
                        SetIcon(_iconDisconnected);
                        break;
                    case IconState.DownloadUploadTraffic:
                        SetIcon(_iconDownloadingUploading);
                        break;
                    case IconState.Connected:
                        SetIcon(IconConnected);
                        break;
                }
            }
        }

        private ContextMenuStrip _contextMenu;
        private readonly bool _debuggingOn;

        public NotificationView(IConfiguration configuration, IVelnelorDesktopLogger log, IMessageHub hub, IDebugProvider debugProvider)
        {
            _hub = hub;
            _log = log.GetLog<NotificationView>();
            _trafficAnimationTick = configuration.TimerTrafficStatusIconAnimation;
            _debuggingOn = debugProvider.IsDebugEnabled;
            InitializeIcon();
        }

        public void DisplayNotification(string title, string message, ClickAction actionOnClick, NotificationType notificationType)
        {
            DisplayMessageWithIcon(title, message, Mappers.Map(notificationType), actionOnClick);
            _log.LogInformation(title+":" + message);
        }

        public void Show()
        {
            _icon.Visible = true;
        }

        /// <summary>
        /// Clears the menu and rebuilds it on every call. In debug mode a "Reload UI" entry that
        /// publishes BrowserRefreshEvent comes first, followed by a separator. Invisible items are
        /// left out entirely rather than shown disabled.
        /// </summary>
        public void RefreshContextMenuItems(List<ContextMenuItem> menuItems)
        {
            _log.LogDebug("Creating new Context Menu");
            _contextMenu.Items.Clear();

            if (_debuggingOn)
            {
                var reload = new ToolStripMenuItem("Reload UI");
                reload.Click += (sender, args) => _hub.Publish(new BrowserRefreshEvent());
                _contextMenu.Items.Add(reload);
                _contextMenu.Items.Add(new ToolStripSeparator());
            }

            foreach (var item in menuItems)
            {
                if (item.Visible)
                {
                    if (item is ContextMenuItem.ContextMenuItemSeperator)
                    {
                        _contextMenu.Items.Add(new ToolStripSeparator());
                    }
                    else
                    {
                        var menu = new ToolStripMenuItem(item.Caption) { Tag = item.Tag, Enabled = item.Enabled };
                        // The item's own handler is attached directly, so each click runs that
                        // handler.
                        menu.Click += item.Click;
                        _contextMenu.Items.Add(menu);
                    }
                }
            }
            _icon.ContextMenuStrip = _contextMenu;
        }

        public void StartNetworkTrafficAnimation()
        {
            _log.TraceFormat("try start IsNull:{0}", _timerAnimation == null);
            // Returning while a timer exists keeps a repeated start from overwriting
            // _lastIconState with the traffic state.
            if (_timerAnimation != null)
            {
                return;
            }

            // Saved before the switch so Stop can go back, e.g. Disconnected, then traffic, then
            // Disconnected again.
            _lastIconState = IconState;
            IconState = IconState.DownloadUploadTraffic;

            _log.Trace("start animation ");
            LockTimerAnd(t =>
            {
                _timerAnimation = new System.Timers.Timer(_trafficAnimationTick);
                _timerAnimation.Elapsed += (sender, args) => TimerAnimationOnTick();
                _timerAnimation.Enabled = true;
            });
        }

        /// <summary>
        /// Even when no animation is running, this still reassigns IconState from _lastIconState.
        /// </summary>
        public void StopNetworkTrafficAnimation()
        {
            _log.Trace("stop animation");
            LockTimerAnd(t =>
            {
                if (_timerAnimation != null)
                {
                    _timerAnimation.Enabled = false;
                    _timerAnimation.Dispose();
                    _timerAnimation = null;
                }
            });

            // Restores the state captured at start, replacing any state that was set while the
            // animation ran.
            IconState = _lastIconState;
        }

        public void DisplayStatusIconConnected()
        {
            _log.LogDebug("DisplayStatusIconConnected");
            IconState = IconState.Connected;
        }

        public void DisplayStatusIconForDisconnected()
        {
            _log.LogDebug("show disconnceted");
            IconState = IconState.Disconnected;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposed without taking _lockTimer.
                if (_timerAnimation != null)
                {
                    _timerAnimation.Dispose();
                    _timerAnimation = null;
                }

                if (_icon != null)
                {
                    // Hidden before it is disposed, so the icon leaves the notification area right
                    // away.
                    _icon.Visible = false;
                    _icon.Dispose();
                    _icon = null;
                }
            }
        }


        /// <summary>
        /// Passes the field's value as read inside the lock; the start and stop lambdas ignore that
        /// argument and use the field directly.
        /// </summary>
        private void LockTimerAnd(Action<System.Timers.Timer> actionToRunInLock)
        {
            lock (_lockTimer)
            {
                actionToRunInLock(_timerAnimation);
            }
        }


        private void IconOnMouseClick(object sender, MouseEventArgs mouseEventArgs)
        {
            // Only the left button opens the UI; the right button is left to the context menu
            // strip.
            if (mouseEventArgs.Button == MouseButtons.Left)
            {
                ShowUi();
            }
        }

        private void ShowUi()
        {
            _hub.Publish(new UIShowClickedEvent());
        }

        private void InitializeIcon()
        {
            _log.LogDebug("Initialise called");
            _icon = new NotifyIcon
            {
                Text = "Fabrikam Team Portal Client",
            };
            IconState = IconState.Connected;
            _icon.BalloonTipClicked += IconOnBalloonTipClicked;
            _icon.MouseClick += IconOnMouseClick;
            _contextMenu = new ContextMenuStrip();
            _icon.ContextMenuStrip = _contextMenu;
        }

        private void IconOnBalloonTipClicked(object sender, EventArgs eventArgs)
        {
            // Tag holds only the latest action, so a newer balloon replaces the action of an older
            // one. It is cleared after running, so one click runs it at most once.
            var clickAction = ((NotifyIcon)sender).Tag as ClickAction;
            clickAction?.Execute();
            ((NotifyIcon)sender).Tag = null;
        }

        private void DisplayMessageWithIcon(string title, string message, ToolTipIcon icon, ClickAction actionOnClick )
        {
            // May be null; a balloon click then does nothing, because of the null-conditional
            // call.
            _icon.Tag = actionOnClick;
            // 10000 is the requested display time in milliseconds.
            _icon.ShowBalloonTip(10000, title, message, icon);
        }

        private void TimerAnimationOnTick()
        {
            // Runs on a timer thread and holds the lock while it hands SetTrafficIcon and the
            // logger to DisableAndRunAction.
            LockTimerAnd(t => t.DisableAndRunAction(_log, SetTrafficIcon));
        }

        private void SetTrafficIcon(ILogger log)
        {
            log.Trace($"animate tick ind:{_currDisplayedIconIndex}");

            // With 8 icons, the index wraps from 8 to 0, so frames 0 through 7 repeat. The
            // post-increment leaves the index pointing at the next frame.
            if (_currDisplayedIconIndex == _trafficIcons.Length)
            {
                _currDisplayedIconIndex = 0;
                log.Trace("reset animate tick");
            }

            SetIcon(_trafficIcons[_currDisplayedIconIndex++]);
        }

        private void SetIcon(Icon newIcon)
        {
            // Skips the change once Dispose has cleared _icon, such as a state change or tick that
            // arrives afterwards.
            if (_icon != null)
            {
                _icon.Icon = newIcon;
            }
        }
    }
}
