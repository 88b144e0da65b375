/*
 * Keeps one shared list of toast notifications and a single notification window for the
 * application. Callers go through Instance and a Show method. The full overload builds a
 * ModernNotification with per-type defaults, adds it to the observable list on the UI dispatcher,
 * makes sure the window is showing, waits a short entry delay and then schedules removal after its
 * Duration. Removal marks the item invisible, waits an exit delay, takes it out of the list and
 * hides the window once the list is empty. A one-second dispatcher timer also removes any item
 * whose age has passed its Duration, through the same hide logic.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Velnelor.Desktop.Win.UI.Controls
{
    /// <summary>
    /// Modern toast notification service
    /// </summary>
    public class ModernNotificationService : INotifyPropertyChanged
    {
        /// <summary>
        /// Created lazily by Instance; the constructor is private, so this is the only instance.
        /// </summary>
        private static ModernNotificationService _instance;
        private static readonly object _lock = new object();
        
        public static ModernNotificationService Instance
        {
            get
            {
                // Double-checked locking: the unlocked test skips the lock once the instance
                // exists, and the second test inside the lock stops two threads that both saw null
                // from each building one.
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new ModernNotificationService();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Add and Remove run inside Application.Current.Dispatcher.Invoke, which puts those
        /// collection changes on the UI thread.
        /// </summary>
        private readonly ObservableCollection<ModernNotification> _notifications = new ObservableCollection<ModernNotification>();
        public ObservableCollection<ModernNotification> Notifications => _notifications;

        /// <summary>
        /// Kept between calls; IsNotificationWindowVisible reports false while it is null.
        /// </summary>
        private Window _notificationWindow;
        private readonly DispatcherTimer _cleanupTimer;

        private ModernNotificationService()
        {
            // Timer to clean up expired notifications
            _cleanupTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(1)
            };
            // A DispatcherTimer ticks on the dispatcher of the thread that created it, here the
            // thread that first reads Instance.
            _cleanupTimer.Tick += CleanupExpiredNotifications;
            _cleanupTimer.Start();
        }

        /// <summary>
        /// Show a notification with modern styling
        /// </summary>
        public async Task ShowNotificationAsync(
            string message,
            ModernNotificationType type = ModernNotificationType.Information,
            TimeSpan? duration = null,
            string title = null,
            object icon = null)
        {
            // Each argument left null falls back to a value chosen by type; for example, an Error
            // with no duration gets 8 seconds and the title "Error". Duration is never null on
            // this path, so the item always expires.
            var notification = new ModernNotification
            {
                Id = Guid.NewGuid().ToString(),
                Title = title ?? GetDefaultTitle(type),
                Message = message,
                Type = type,
                Icon = icon ?? GetDefaultIcon(type),
                CreatedAt = DateTime.Now,
                Duration = duration ?? GetDefaultDuration(type),
                IsVisible = true
            };

            await ShowNotificationAsync(notification);
        }

        /// <summary>
        /// Show a custom notification
        /// </summary>
        public async Task ShowNotificationAsync(ModernNotification notification)
        {
            // Add to notifications
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Adding raises the collection's own change event, and a property change for
                // Notifications is raised as well.
                _notifications.Add(notification);
                OnPropertyChanged(nameof(Notifications));
            });

            // Show notification window if not already shown
            EnsureNotificationWindow();

            // Animate in
            await AnimateNotificationIn(notification);

            // Auto-hide after duration
            if (notification.Duration.HasValue && notification.Duration.Value != TimeSpan.MaxValue)
            {
                // The delay starts after the 100 ms entry wait, so a 4 second toast is hidden
                // about 4.1 seconds after the call. The task is discarded, and a null Duration or
                // TimeSpan.MaxValue skips this step. The cleanup timer can reach the same item
                // first, measuring age from CreatedAt.
                _ = Task.Delay(notification.Duration.Value).ContinueWith(async _ =>
                {
                    await HideNotificationAsync(notification);
                });
            }
        }

        /// <summary>
        /// Show success notification
        /// </summary>
        public async Task ShowSuccessAsync(string message, string title = null, TimeSpan? duration = null)
        {
            await ShowNotificationAsync(message, ModernNotificationType.Success, duration, title);
        }

        /// <summary>
        /// Show error notification
        /// </summary>
        public async Task ShowErrorAsync(string message, string title = null, TimeSpan? duration = null)
        {
            await ShowNotificationAsync(message, ModernNotificationType.Error, duration, title);
        }

        /// <summary>
        /// Show warning notification
        /// </summary>
        public async Task ShowWarningAsync(string message, string title = null, TimeSpan? duration = null)
        {
            await ShowNotificationAsync(message, ModernNotificationType.Warning, duration, title);
        }

        /// <summary>
        /// Show info notification
        /// </summary>
        public async Task ShowInfoAsync(string message, string title = null, TimeSpan? duration = null)
        {
            await ShowNotificationAsync(message, ModernNotificationType.Information, duration, title);
        }

        /// <summary>
        /// Hide a specific notification
        /// </summary>
        public async Task HideNotificationAsync(string notificationId)
        {
            // An unknown id finds nothing, and the call then does nothing.
            var notification = _notifications.FirstOrDefault(n => n.Id == notificationId);
            if (notification != null)
            {
                await HideNotificationAsync(notification);
            }
        }

        /// <summary>
        /// Hide a notification
        /// </summary>
        public async Task HideNotificationAsync(ModernNotification notification)
        {
            // IsVisible goes false and raises PropertyChanged while the item is still in the list,
            // and it stays there for the exit delay.
            await AnimateNotificationOut(notification);
            
            Application.Current.Dispatcher.Invoke(() =>
            {
                _notifications.Remove(notification);
                OnPropertyChanged(nameof(Notifications));
            });

            // Hide notification window if no notifications
            if (!_notifications.Any())
            {
                HideNotificationWindow();
            }
        }

        /// <summary>
        /// Hide all notifications
        /// </summary>
        public async Task HideAllNotificationsAsync()
        {
            // Snapshot with ToList because each hide removes from _notifications, which would
            // break a live enumeration. Items are hidden one after another, about 300 ms each.
            var notifications = _notifications.ToList();
            foreach (var notification in notifications)
            {
                await HideNotificationAsync(notification);
            }
        }

        /// <summary>
        /// Check if notification window is visible
        /// </summary>
        public bool IsNotificationWindowVisible => _notificationWindow?.IsVisible ?? false;

        private void EnsureNotificationWindow()
        {
            // A hidden window counts as absent: it is closed and a fresh NotificationWindow is
            // created and shown.
            if (_notificationWindow == null || !_notificationWindow.IsVisible)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    _notificationWindow?.Close();
                    _notificationWindow = new NotificationWindow();
                    _notificationWindow.Show();
                });
            }
        }

        private void HideNotificationWindow()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                _notificationWindow?.Hide();
            });
        }

        private async Task AnimateNotificationIn(ModernNotification notification)
        {
            // Small delay for visual effect
            await Task.Delay(100);
        }

        /// <summary>
        /// Setting IsVisible first raises PropertyChanged on the item; the 300 ms wait is how long
        /// the item then stays in the list.
        /// </summary>
        private async Task AnimateNotificationOut(ModernNotification notification)
        {
            notification.IsVisible = false;
            await Task.Delay(300); // Animation time
        }

        private string GetDefaultTitle(ModernNotificationType type)
        {
            return type switch
            {
                ModernNotificationType.Success => "Success",
                ModernNotificationType.Error => "Error",
                ModernNotificationType.Warning => "Warning",
                ModernNotificationType.Information => "Information",
                _ => "Notification"
            };
        }

        private object GetDefaultIcon(ModernNotificationType type)
        {
            return type switch
            {
                ModernNotificationType.Success => "✓",
                ModernNotificationType.Error => "✕",
                ModernNotificationType.Warning => "⚠",
                ModernNotificationType.Information => "ℹ",
                _ => "•"
            };
        }

        /// <summary>
        /// Success and any other type fall to the default arm of 4 seconds; Warning gets 6 and
        /// Error 8.
        /// </summary>
        private TimeSpan GetDefaultDuration(ModernNotificationType type)
        {
            return type switch
            {
                ModernNotificationType.Information => TimeSpan.FromSeconds(4),
                ModernNotificationType.Warning => TimeSpan.FromSeconds(6),
                ModernNotificationType.Error => TimeSpan.FromSeconds(8),
                _ => TimeSpan.FromSeconds(4)
            };
        }

        /// <summary>
        /// Runs every second on the timer's dispatcher. An item qualifies once its age exceeds
        /// Duration; for example, one created at second 0 with 4 seconds is picked up by the first
        /// tick after second 4. Items with no Duration never qualify, and TimeSpan.MaxValue can
        /// never be exceeded.
        /// </summary>
        private void CleanupExpiredNotifications(object sender, EventArgs e)
        {
            // Snapshot with ToList, since hiding removes items from this same collection.
            var expiredNotifications = _notifications
                .Where(n => n.Duration.HasValue && (DateTime.Now - n.CreatedAt) > n.Duration.Value)
                .ToList();

            foreach (var notification in expiredNotifications)
            {
                // Each hide runs on the thread pool and its task is discarded, so the tick does
                // not wait for the 300 ms exit delay.
                _ = Task.Run(async () => await HideNotificationAsync(notification));
            }
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }

    /// <summary>
    /// Modern notification model
    /// </summary>
    public class ModernNotification : INotifyPropertyChanged
    {
        /// <summary>
        /// Defaults to a new GUID; the message-based Show overload assigns its own.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string Title { get; set; }
        public string Message { get; set; } = string.Empty;
        public ModernNotificationType Type { get; set; }
        public object Icon { get; set; }
        public DateTime CreatedAt { get; set; }
        /// <summary>
        /// Null means neither the delayed hide nor the cleanup timer removes the item; it stays
        /// until hidden by a call.
        /// </summary>
        public TimeSpan? Duration { get; set; }
        
        private bool _isVisible = true;
        public bool IsVisible
        {
            get => _isVisible;
            // Raises PropertyChanged on every set, even when the value does not change.
            set
            {
                _isVisible = value;
                OnPropertyChanged();
            }
        }

        public ICommand ActionCommand { get; set; }
        public string ActionText { get; set; }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
