/*
 * Shows the download list in a ListView bound to mFileList and keeps it in step with the registry.
 * A one-second DispatcherTimer calls Download.GetFiles, which edits the list in place, and then
 * refreshes the default view. Row controls find their Download through GetRow, then open the file,
 * open its folder, or delete its registry key and drop the row. Closing the window stops the
 * timer.
 */
using ValneMex;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace BrDownloadManager {
	public partial class BrDownloadManager_MainWindow : Window {
		public BrDownloadManager_MainWindow()
		{
			InitializeComponent();
			Utils.RegisterForBringToFront(this);
			Utils.SetWindowFlowDirection(this);
			FileTable.ItemsSource = mFileList;
			mDispatcherTimer.Tick += DispatcherTimer_Tick;
			mDispatcherTimer.Interval = new TimeSpan(0, 0, 1);
			mDispatcherTimer.Start();
		}

		private DispatcherTimer mDispatcherTimer = new DispatcherTimer();
		private List<Download> mFileList = new List<Download>();

		private bool mFirstTimeActivated = true;
		/// <summary>
		/// Only the first activation brings the window forward; the flag turns every later
		/// activation into a no-op.
		/// </summary>
		private void MainAppWindow_Activated(object sender, EventArgs e)
		{
			if (!mFirstTimeActivated)
			{
				return;
			}

			mFirstTimeActivated = false;
			Utils.BringToFront(this);
		}

		private void MainAppWindow_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// This is the width left after a 32-pixel margin and the fixed 198-pixel column 2. For
			// ActualWidth 830 it is 600, so column 1 gets 240 and column 0 gets 360. When the
			// open-folder property hides column 1, column 0 gets all 600. Both shares are floored
			// at 32.
			double availableWidth = FileTable.ActualWidth - 32 - 198;
			GridView gView = (GridView)FileTable.View;
			gView.Columns[2].Width = 198;
			double nameColumnShare;
			if (CppLibs.GetPropertyBoolean("Browser.IEDownloadBlockOpenFolder"))
			{
				gView.Columns[1].Width = 0;
				nameColumnShare = 1;
			}
			else
			{
				gView.Columns[1].Width = availableWidth * 0.4 < 32 ? 32 : availableWidth * 0.4;
				nameColumnShare = .6;
			}

			gView.Columns[0].Width = availableWidth * nameColumnShare < 32 ? 32 : availableWidth * nameColumnShare;
		}

		private void MainAppWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			mDispatcherTimer.Stop();
		}

		private void DispatcherTimer_Tick(object sender, EventArgs e)
		{
			try
			{
				// GetFiles mutates mFileList itself, so ItemsSource still holds the same object
				// and only a view Refresh is needed. Errors are logged, and the next tick tries
				// again.
				Download.GetFiles(ref mFileList);
				CollectionViewSource.GetDefaultView(mFileList).Refresh();
			}
			catch (Exception ex)
			{
				Log.Error("Exception: " + ex);
			}
		}

		private void CloseButton_Click(object sender, RoutedEventArgs e) =>
			Close();

		private void ClearButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Walks backwards so RemoveAt does not shift items not yet visited. In-transit
				// rows stay. For the others the registry key is deleted too; without that, the
				// next poll would load the entry again.
				for (int i = mFileList.Count - 1; i >= 0; i--)
				{
					Download f = mFileList[i];
					if (!f.InTransit)
					{
						f.DeleteRegistryEntry();
						mFileList.RemoveAt(i);
					}
				}
				CollectionViewSource.GetDefaultView(mFileList).Refresh();
			}
			catch (Exception ex)
			{
				Log.Error("Exception: " + ex);
			}
		}

		private void Image_MouseDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				Download d = GetRow(e.OriginalSource as DependencyObject);
				if (d == null)
				{
					return;
				}
				d.DeleteRegistryEntry();
				mFileList.Remove(d);
				CollectionViewSource.GetDefaultView(mFileList).Refresh();
			}
			catch (Exception ex)
			{
				Log.Error("Exception: " + ex);
			}
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			Download d = GetRow(e.OriginalSource as DependencyObject);
			if (d != null)
			{
				d.Open();
			}
		}

		private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
		{
			Download d = GetRow(e.OriginalSource as DependencyObject);
			if (d != null)
			{
				d.OpenDirectory();
			}
		}

		/// <summary>
		/// Climbs the visual tree from the clicked element to its ListViewItem, whose Content is
		/// the bound Download. Returns null when no item is reached or on error.
		/// </summary>
		private Download GetRow(DependencyObject o)
		{
			try
			{
				while (o != null && !(o is ListViewItem))
				{
					o = VisualTreeHelper.GetParent(o);
				}
				ListViewItem item = (ListViewItem)o;
				if (item != null)
				{
					return (Download)(item.Content);
				}
			}
			catch (Exception ex)
			{
				Log.Error("Exception: " + ex);
			}
			return null;
		}
	}
}
