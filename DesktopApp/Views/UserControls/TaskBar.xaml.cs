/*
 * Drives the toolbar actions for the active device. The write, read and export buttons gather the
 * checked DevFlags, either all of them or the single flag whose template button was clicked, and
 * hand them to the view model's commands. Write and read mark the chosen flags with IsRequestRW
 * and store the list in ActiveDevice.DevFlagRW, then run their command only if the list is not
 * empty. Export passes its list straight to its command. The device-number box filters typed text,
 * moves focus on navigation keys and restores the device count when it is left empty.
 */
using DesktopApp.Contracts.Services;
using DesktopApp.Models;
using DesktopApp.ViewModels.UserControls;
using TalvilioDBase;
using System;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Windows;

namespace DesktopApp.Views.UserControls {
    /// <summary>
    /// TaskBar
    /// </summary>
    public partial class TaskBar : System.Windows.Controls.UserControl {
        private readonly IDeviceManagerService _deviceManagerService;
        private bool _isInitialized = false;
        /// <summary>
        /// Casts DataContext directly, so the property is null while no DataContext is set.
        /// </summary>
        public DataViewModel? ViewModel => (DataViewModel?)base.DataContext;

        public TaskBar(DataViewModel ViewModel, IDeviceManagerService deviceManagerService) {
            if(!_isInitialized) {
                // 操作
                this.InitializeComponent();
                base.DataContext = ViewModel;
                _deviceManagerService = deviceManagerService;

                _isInitialized = true;
            }
        }

        /// <summary>
        /// Shared by the "Write all" button and each per-flag button in the template. The button's
        /// x:Name decides which path runs.
        /// </summary>
        private async void btn_write_Click(object sender, RoutedEventArgs e) {
            // e.Source is the element that raised the click, which can differ from sender when the
            // handler sits on a parent.
            if(DataContext is DataViewModel ViewModel && e.Source is Wpf.Ui.Controls.Button btn_write) {

                // The action flyout is closed first, whichever button was pressed.
                ddw_action_flyout.IsOpen = false;
                ObservableCollection<DevFlag> flags = [];
                if(btn_write.Name.Equals("btn_write_all")) {
                    foreach(DevFlag item in ViewModel.ActiveDevice.DevFlags) {
                        // IsRequestRW is overwritten on every flag, so an unchecked flag loses any
                        // mark left from an earlier request.
                        item.IsRequestRW = item.IsChecked;
                        if(item.IsRequestRW)
                            flags.Add(item);
                    }
                } else if(btn_write.Name.Equals("btn_write_one")) {
                    // A per-flag button's DataContext is its DevFlag from the template. An
                    // unchecked flag gives an empty list, so nothing is written.
                    if(btn_write.DataContext is DevFlag devFlag) {
                        if(devFlag.IsChecked) {
                            devFlag.IsRequestRW = true;
                            flags.Add(devFlag);
                        }
                    }
                }
                // DevFlagRW is replaced even when the list is empty, e.g. for a button with
                // another name, though the command then does not run.
                ViewModel.ActiveDevice.DevFlagRW = flags;
                if(flags.Count > 0)
                    await ViewModel.AllWriteCommand.ExecuteAsync(this);
            }
        }

        private async void btn_read_Click(object sender, RoutedEventArgs e) {
            if(DataContext is DataViewModel ViewModel && e.Source is Wpf.Ui.Controls.Button btn_read) {

                ddw_action_flyout.IsOpen = false;
                ObservableCollection<DevFlag> flags = [];
                if(btn_read.Name.Equals("btn_read_all")) {
                    foreach(DevFlag item in ViewModel.ActiveDevice.DevFlags) {
                        // Selection matches the write handler. Here every flag's IsRequestRW
                        // follows IsChecked, while the single-flag path sets only its own flag and
                        // leaves the other flags' marks as they were.
                        item.IsRequestRW = item.IsChecked;
                        if(item.IsRequestRW)
                            flags.Add(item);
                    }
                } else if(btn_read.Name.Equals("btn_read_one")) {
                    if(btn_read.DataContext is DevFlag devFlag) {
                        if(devFlag.IsChecked) {
                            devFlag.IsRequestRW = true;
                            flags.Add(devFlag);
                        }
                    }
                }
                // devFlags 存在值時需要進行處理
                ViewModel.ActiveDevice.DevFlagRW = flags;
                if(flags.Count > 0)
                    await ViewModel.AllReadCommand.ExecuteAsync(this);
            }
        }

        /// <summary>
        /// Export selects flags the same way but leaves IsRequestRW and DevFlagRW untouched and
        /// passes the list as the command parameter.
        /// </summary>
        private async void btn_export_Click(object sender, RoutedEventArgs e) {
            if(DataContext is DataViewModel ViewModel && e.Source is Wpf.Ui.Controls.Button btn_export) {

                ddw_action_flyout.IsOpen = false;
                ObservableCollection<DevFlag> flags = [];
                if(btn_export.Name.Equals("btn_export_all")) {
                    foreach(DevFlag item in ViewModel.ActiveDevice.DevFlags) {
                        if(item.IsChecked)
                            flags.Add(item);
                    }
                } else if(btn_export.Name.Equals("btn_export_one")) {
                    if(btn_export.DataContext is DevFlag devFlag) {
                        if(devFlag.IsChecked)
                            flags.Add(devFlag);
                    }
                }
                if(flags.Count > 0)
                    await ViewModel.ALLExportCommand.ExecuteAsync(flags);
            }
        }

        private void nbb_devnum_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e) {
            // Each piece of typed text is checked on its own. Digits, '-' or '.' match, e.g.
            // "7" or "-". Anything else is rejected by marking the event handled.
            if(!Regex.IsMatch(e.Text, @"^-?[0-9]*(?:\.[0-9]*)?$"))
                e.Handled = true;
        }

        private void nbb_devnum_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            // Enter, the arrow keys, Tab and End send focus downward out of the box, which then
            // raises LostFocus. The key event itself is not marked handled.
            if((e.Key == System.Windows.Input.Key.Enter || e.Key == System.Windows.Input.Key.Up || e.Key == System.Windows.Input.Key.Down || e.Key == System.Windows.Input.Key.Left || e.Key == System.Windows.Input.Key.Right || e.Key == System.Windows.Input.Key.Tab || e.Key == System.Windows.Input.Key.End) && sender is Wpf.Ui.Controls.NumberBox numberBox) {
                System.Windows.Input.TraversalRequest request = new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Down);
                if(numberBox != null) numberBox.MoveFocus(request);
            }
        }

        /// <summary>
        /// An empty box is refilled with ActiveDevice.DisEqCount, e.g. clearing it with a count of
        /// 4 shows 4 again. Any other text stays as typed, and nothing happens unless the box's
        /// DataContext is a DataViewModel.
        /// </summary>
        private void nbb_devnum_LostFocus(object sender, RoutedEventArgs e) {
            if(sender is Wpf.Ui.Controls.NumberBox numberBox) {
                if(numberBox.DataContext is DataViewModel ViewModel) {
                    if(string.IsNullOrEmpty(numberBox.Text))
                        numberBox.Text = ViewModel.ActiveDevice.DisEqCount.ToString();
                }
            }
        }
    }
}
