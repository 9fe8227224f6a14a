/*
 * Builds the rows a data grid shows for the selected instrument. A change to DevFlag or
 * CommonInfos queues GetDisplayItems on the UI dispatcher. GetDisplayItems filters CommonInfos by
 * the instrument number read from DevFlag's content, groups the matches by RowNumber, and
 * publishes one ChItem per row of visible items into ChItems. When IsLicense is false, checking a
 * flag in DevFlags makes that flag the current DevFlag. ChNumber tracks the widest row, and when
 * it is above one a header row of CH labels is added.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using TalvilioDBase;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;

namespace DesktopApp.Models
    {
    public partial class DataGridView : ObservableObject
        {
        /// <summary>
        /// 顶级可见性设置
        /// </summary>
        [ObservableProperty]
        private bool _isVisible = false;

        /// <summary>
        /// 显示大名
        /// </summary>
        [ObservableProperty]
        private bool _isShowName = true;

        /// <summary>
        /// The selected flag; the digits in its Content give the instrument number used to filter
        /// CommonInfos.
        /// </summary>
        [ObservableProperty]
        private DevFlag _devFlag;

        [ObservableProperty]
        private ObservableCollection<DevFlag> _devFlags;

        [ObservableProperty]
        private ObservableCollection<ChItem> _chItems;

        [ObservableProperty]
        private ObservableCollection<ItemCommonInfo> _commonInfos;

        /// <summary>
        ///  License
        /// </summary>
        [ObservableProperty]
        private bool _isLicense = Properties.Settings.Default.IsLicense;

        /// <summary>
        /// 协议条数
        /// </summary>
        [ObservableProperty]
        private int _ChNumber = 1;

        /// <summary>
        /// The rebuild is queued at ContextIdle, so it runs after higher-priority dispatcher work
        /// rather than inside the property setter.
        /// </summary>
        partial void OnDevFlagChanged(DevFlag value)
            {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(() =>
            {
                GetDisplayItems();
            }, System.Windows.Threading.DispatcherPriority.ContextIdle);
            }

        partial void OnDevFlagsChanged(ObservableCollection<DevFlag> value)
            {
            // This iterates the field just assigned, so a null collection throws. Removing the
            // handler before adding it keeps one subscription per flag, even if a flag was already
            // subscribed.
            foreach (var flag in _devFlags)
                {
                flag.PropertyChanged -= Flag_PropertyChanged;
                flag.PropertyChanged += Flag_PropertyChanged;
                }
            }

        private void Flag_PropertyChanged(object? sender, PropertyChangedEventArgs e)
            {
            if (sender is DevFlag flag && e.PropertyName == nameof(DevFlag.IsChecked))
                {
                // This applies only without a license, and unchecking a flag never changes
                // DevFlag.
                if (flag.IsChecked && !IsLicense)
                    {
                    DevFlag = flag;
                    }
                }
            }

        partial void OnCommonInfosChanged(ObservableCollection<ItemCommonInfo> value)
            {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(() =>
            {
                GetDisplayItems();
            }, System.Windows.Threading.DispatcherPriority.ContextIdle);
            }

        private void GetDisplayItems()
            {
            try
                {
                // Nothing is built while the grid is hidden or its inputs are missing, so ChItems
                // keeps its earlier content.
                if (DevFlag == null || CommonInfos == null || IsVisible == false)
                    {
                    return;
                    }
                // The digits of Content are joined: "Instrument 2" gives 2 and "A1B2" gives 12.
                // With no digits, TryParse fails and noTarget is 0.
                int.TryParse(string.Concat(DevFlag.Content.Where(char.IsNumber)), out int noTarget); // 仪器号
                // Filtering into a new List gives a view separate from any view of CommonInfos, so
                // the grouping below does not alter the shared collection's default view.
                var viewSource = CollectionViewSource.GetDefaultView(CommonInfos.ToList().FindAll(x => x.Instrument == noTarget));
                viewSource.GroupDescriptions.Clear();
                viewSource.SortDescriptions.Clear();
                viewSource.Refresh();
                var viewGroup = new PropertyGroupDescription("RowNumber");
                // This SortDescription orders the groups, not the items. A group's Name is its
                // RowNumber value, so rows come out in ascending RowNumber order, and items keep
                // their source order inside each group.
                viewGroup.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
                viewSource.GroupDescriptions.Add(viewGroup);
                ObservableCollection<ChItem> chItems = [];
                foreach (var group in viewSource.Groups)
                    {
                    if (group is CollectionViewGroup cv_group)
                        {
                        ChItem chItem = new();
                        foreach (var item in cv_group.Items)
                            {
                            if (item is ItemCommonInfo info && info.Visible == true)
                                {
                                chItem.Items.Add(info);
                                }
                            }
                        // Groups with no visible item are dropped.
                        if (chItem.Items.Count>0)
                            {
                            chItems.Add(chItem);
                            // ChNumber starts at 1 and is never lowered, so it keeps the largest
                            // row size seen across rebuilds. After rows of 3 and 5 items it stays
                            // 5.
                            ChNumber = Math.Max(ChNumber, chItem.Items.Count);
                            }
                        }
                    }
                // With ChNumber 3, this inserts a first row showing CH1, CH2 and CH3. When every
                // row has at most one item, no header row is added.
                if (ChNumber > 1)
                    {
                    ChItem chItem = new();
                    for (int i = 0; i < ChNumber; i++)
                        {
                        ItemCommonInfo info = new();
                        info.Address = "FFFFH";
                        info.Visible = true;
                        info.Enable = true;
                        info.DisplayValue = $"CH{(i+1)}";
                        chItem.Items.Add(info);
                        }
                    chItems.Insert(0,chItem);
                    }
                // Replacing the whole collection raises a single change notification for the grid.
                ChItems = chItems;
                }
            catch (Exception)
                {
                }
            }
        }
    }
