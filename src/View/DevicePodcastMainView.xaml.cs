/*
 * Code-behind of the podcast list. At creation it applies the saved column widths. It hands its
 * list view and search box to each DevicePodcastVM that becomes its DataContext. A double click on
 * a channel row becomes an expand or collapse through the view model.
 */
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Evvinor.Plugin.Properties;

namespace Evvinor.Plugin.DevicePodcast
{
    /// <summary>
    /// The plug-in's screen: the podcast list of DevicePodcastVM.
    /// </summary>
    public partial class DevicePodcastMainView : UserControl
    {
        public DevicePodcastMainView()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so that ui_listview and its GridView exist.
            this.RestoreColumnWidths();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            DevicePodcastVM vm = e.NewValue as DevicePodcastVM;
            if (vm == null)
            {
                return;
            }
            vm.ListViewMain = this.ui_listview;
            vm.SeachTextBox = this.ui_tb_search;
        }

        // A double click expands or collapses a channel.
        private void OnListMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DevicePodcastVM vm = this.DataContext as DevicePodcastVM;
            FrameworkElement element = e.OriginalSource as FrameworkElement;
            // Only a click whose element has a DataRowView as DataContext is handled; clicks
            // elsewhere are ignored.
            DataRowView row = element == null ? null : element.DataContext as DataRowView;
            if (vm == null || row == null)
            {
                return;
            }

            int id = (int)row["ID"];
            // Episode rows do nothing. For a channel, the current expanded state is read and
            // inverted.
            if ((bool)row["PodcastEpisode"] == false)
            {
                vm.ExpandPodcast(id, !vm.GetPodcastExpand(id));
            }
        }

        // The widths that DevicePodcastPlugin.IsReadyToClose saved.
        private void RestoreColumnWidths()
        {
            GridView gridView = (GridView)this.ui_listview.View;
            List<double> widths = Settings.Default.ColumnHeaderSize;
            // Saved widths are applied only when their count equals the column count; otherwise
            // every column keeps its current width.
            if (widths == null || widths.Count != gridView.Columns.Count)
            {
                return;
            }
            for (int i = 0; i < widths.Count; i++)
            {
                gridView.Columns[i].Width = widths[i];
            }
        }
    }
}
