/*
 * Plays a queue of broadcasts one after another in a single shared window. Each static Play call
 * replaces the queue and starts from its first item. Each item becomes the DataContext, and its
 * video plays once a local file path exists. Playing a video marks that broadcast viewed. A mouse
 * click or the end of a video moves to the next item, and closing the window only hides it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using PellaRen.Storage.Models;

namespace PellaRen.UI.Views
{
	public partial class BroadcastsPlayerWindow : Window
	{
		/// <summary>
		/// Created on first use by Instance, owned by the main window, and kept for reuse because
		/// closing only hides it.
		/// </summary>
		private static BroadcastsPlayerWindow instance;
		private IList<Broadcast> broadcasts;
		private int currentBroadcastIndex;

		private static BroadcastsPlayerWindow Instance
		{
			get
			{
				if (instance is null)
				{
					instance = new BroadcastsPlayerWindow { Owner = Application.Current.MainWindow };
				}
				return instance;
			}
		}

		private Broadcast Broadcast
		{
			get
			{
				return (Broadcast) base.DataContext;
			}
		}

		private BroadcastsPlayerWindow()
		{
			this.InitializeComponent();
		}

		internal static void Play(Contact contact)
		{
			// Takes the contact's broadcasts in the reverse of the manager's order.
			List<Broadcast> list = (from x in ZALDATO.BroadcastsManager.Broadcasts
				where x.Contact == contact
				select x).Reverse().ToList();
			// If any broadcast is unviewed, only those play; if all are viewed, all of them
			// replay.
			if (list.FirstOrDefault(x => !x.IsViewed) != null)
			{
				list = (from x in list
					where !x.IsViewed
					select x).ToList();
			}
			Instance.PlayBroadcasts(list);
		}

		internal static void Play(Broadcast broadcast)
		{
			Instance.PlayBroadcasts(new List<Broadcast>
			{
				broadcast
			});
		}

		private void PlayBroadcasts(IList<Broadcast> broadcasts)
		{
			this.currentBroadcastIndex = 0;
			this.broadcasts = broadcasts;
			this.PlayBroadcast(broadcasts[0]);
		}

		private void PlayBroadcast(Broadcast broadcast)
		{
			// Detaches the previous item's handler so only the current broadcast's changes can
			// start playback.
			if (this.Broadcast != null)
			{
				this.Broadcast.PropertyChanged -= this.Broadcast_PropertyChanged;
			}
			base.DataContext = broadcast;
			broadcast.PropertyChanged += this.Broadcast_PropertyChanged;
			if (broadcast.LocalFilePath != null)
			{
				this.PlayLoadedBroadcast(broadcast);
				return;
			}
			// With no file yet, the window shows this item and waits for LocalFilePath to be set.
			base.Show();
		}

		private void Broadcast_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Playback starts only while this window is active.
			if (e.PropertyName == "LocalFilePath" && this.IsActive && this.Broadcast.LocalFilePath != null)
			{
				this.PlayLoadedBroadcast(this.Broadcast);
			}
		}

		private void PlayLoadedBroadcast(Broadcast broadcast)
		{
			this.PlayVideo(new Uri(broadcast.LocalFilePath));
			broadcast.MarkAsViewed(true);
			ZALDATO.MonitorLog.LogWithSource("highlights", "viewed_highlight", "many");
		}

		private void PlayVideo(Uri source)
		{
			this.player.Stop();
			this.player.Source = source;
			base.Show();
			this.player.Play();
		}

		private void Player_MediaEnded(object sender, RoutedEventArgs e)
		{
			this.currentBroadcastIndex++;
			if (this.currentBroadcastIndex >= this.broadcasts.Count)
			{
				this.HideWindow(true);
				return;
			}
			this.PlayBroadcast(this.broadcasts[this.currentBroadcastIndex]);
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			this.HideWindow(false);
			// Cancelling the close keeps the instance usable, so the next Play reuses it.
			e.Cancel = true;
		}

		private void Window_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			// A click on the last item hides the window; any earlier item skips ahead.
			if (this.currentBroadcastIndex == this.broadcasts.Count - 1)
			{
				this.HideWindow(false);
				e.Handled = true;
				return;
			}
			this.currentBroadcastIndex++;
			this.PlayBroadcast(this.broadcasts[this.currentBroadcastIndex]);
		}

		private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			this.HideWindow(false);
			e.Handled = true;
		}

		private void HideWindow(bool videoEnded = false)
		{
			this.player.Stop();
			this.player.Source = null;
			base.Hide();
		}
	}
}
