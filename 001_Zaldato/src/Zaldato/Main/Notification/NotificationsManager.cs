using Imo.CommonHelper;
using Imo.Dispatcher;
using Zaldato.Main.Search;
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Windows;

namespace Zaldato.Main.Notification;

/// <summary>
/// This class is responsible for any interaction with the TaskbarIcon. 
/// It initializes it, shows different balloon tips depending 
/// on the current situation and handles click and close events.
/// </summary>
internal class NotificationsManager
{

    /// <summary>
    /// Player for notification sounds.
    /// </summary>
    private System.Media.SoundPlayer _sp;

    /// <summary>
    /// The single toast popup that this manager shows.
    /// </summary>
    private ToastNotificationContainer balloon;

    /// <summary>
    /// Null until the tray icon is first drawn, so the first update always runs. After that, the
    /// icon is redrawn only when this changes.
    /// </summary>
    private bool? _lastTrayHasUnread;
    /// <summary>
    /// Icon size last used, so that a change in DPI or size forces a redraw.
    /// </summary>
    private int _lastTrayIconSize;

    /// <summary>
    /// Created on first access in a thread-safe way, giving one manager per process.
    /// </summary>
    private static readonly Lazy<NotificationsManager> lazy = new Lazy<NotificationsManager>(() => new NotificationsManager());

    /// <summary>
    /// Caches tray icons by key so they are not rebuilt on every update.
    /// </summary>
    private ConcurrentDictionary<int, System.Drawing.Icon> icons = new ConcurrentDictionary<int, System.Drawing.Icon>();

}
