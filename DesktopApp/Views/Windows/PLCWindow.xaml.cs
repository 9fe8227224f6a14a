/*
 * Window code-behind where numeric text boxes bound to ItemCommonInfo items are filtered, edited
 * and flagged for sending to a device. Only items whose ReadWriteProperty is RW or WOnly accept
 * input. Clicking such a box ORs 19 into the item's RequestToProduct, and leaving it with changed
 * text ORs in 17. Each edit, read or write registers the window's dialog presenter, and for edits
 * the active text box, with the shared device manager service. Read and write then run the view
 * model's async SIF commands only after a Yes/No confirmation.
 */
using DesktopApp.Contracts.Services;
using DesktopApp.Properties;
using DesktopApp.ViewModels.Windows;
using TalvilioDBase;
using System.Windows;
using System.Windows.Input;
using Wpf.Ui.Controls;

namespace DesktopApp.Views.Windows
{
    /// <summary>
    /// PLCWindow.xaml 的互動邏輯
    /// </summary>
    public partial class PLCWindow : FluentWindow
    {
        /// <summary>
        /// Assigned once in the constructor; the handlers below pass it this window's dialog
        /// presenter and the text box being edited.
        /// </summary>
        private readonly IDeviceManagerService _deviceManagerService;
        private bool _isInitialized = false;
        public PLCWindowViewModel ViewModel
        {
            get
            {
                return (this.DataContext as PLCWindowViewModel)!;
            }
        }

        public PLCWindow(IDeviceManagerService deviceManagerService)
        {
            if (!_isInitialized)
            {
                this.InitializeComponent();
                this.DataContext = new PLCWindowViewModel();
                // Passes the CancelEventArgs to the command, through which it can cancel the
                // close.
                Closing += (s, e) => ViewModel.ClosingCommand.Execute(e);
                _deviceManagerService = deviceManagerService;
                _isInitialized = true;
            }
        }

        private void txt_Data_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (sender is System.Windows.Controls.TextBox txt)
            {
                // DataContext must be an ItemCommonInfo or null; a null item returns without
                // setting Handled, so the input is accepted unfiltered.
                ItemCommonInfo item = (ItemCommonInfo)txt.DataContext;
                if (item == null)
                    return;
                if (item.ReadWriteProperty == (int)RWType.RW || item.ReadWriteProperty == (int)RWType.WOnly)
                {
                    // The pattern is tested only against the newly typed text, not the box's whole
                    // contents: "5", "-" and "." each pass, while "a" is rejected.
                    if (System.Text.RegularExpressions.Regex.IsMatch(e.Text, @"^-?[0-9]*(?:\.[0-9]*)?$"))  //只允許輸入數字、負號、小數點
                    {
                        // The length is read before the new character is added, so ValueType 7
                        // allows up to 11 characters and other types up to 8.
                        if(item.ValueType == 7)
                        {
                            if(txt.Text.Length > 10)
                            {
                                e.Handled = true;
                                return;
                            }
                        }
                        else
                        {
                            if (txt.Text.Length > 7)
                            {
                                e.Handled = true;
                                return;
                            }
                        }
                    }
                    else
                    {
                        e.Handled = true;
                        return;
                    }
                }
                else
                    e.Handled = true;
            }
        }
        /// <summary>
        /// Marks a writable item with request bits, places the caret where the click landed, and
        /// hands the presenter and box to the service.
        /// </summary>
        private void txt_Data_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is TextBox txt)
            {
                ItemCommonInfo item = (ItemCommonInfo)txt.DataContext;
                if (item != null)
                {
                    if (item.ReadWriteProperty == (int)RWType.RW || item.ReadWriteProperty == (int)RWType.WOnly)
                    {
                        // 19 is 1 + 2 + 16; the OR keeps any bits already set.
                        item.RequestToProduct |= 19;
                    }
                }
                var mousePosition = e.GetPosition(txt);
                // With snapping off, a point not over a character gives -1; with snapping on, the
                // nearest character index is returned.
                var textIndex = txt.GetCharacterIndexFromPoint(mousePosition, false);
                var textIndexHalf = txt.GetCharacterIndexFromPoint(mousePosition, true);
                if (textIndex == -1)
                {
                    // A click past the last character snaps to that character, so one is added to
                    // put the caret at the end: for "123", textIndexHalf 2 becomes 3.
                    if (textIndexHalf + 1 == txt.Text.Length)
                    {
                        textIndexHalf = textIndexHalf + 1;
                    }
                }
                txt.CaretIndex = textIndexHalf;
                this._deviceManagerService.SetContentPresenter(RootContentDialogPresenter);
                this._deviceManagerService.SetTextBox(txt);
            }
        }
        private void txt_Data_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is Wpf.Ui.Controls.TextBox txt)
            {
                // Collapsed boxes neither update their item nor set flags.
                if (txt.Visibility == System.Windows.Visibility.Collapsed)
                {
                    return;
                }
                ItemCommonInfo item = (ItemCommonInfo)txt.DataContext;
                // Losing focus while the mouse is still directly over the box commits nothing.
                if (item != null && txt.IsMouseDirectlyOver == false)
                {
                    // Unchanged text, for example "12.5" against "12.5", leaves DisplayValue and
                    // the flags untouched; otherwise the text is stored and bits 1 and 16 (17) are
                    // ORed in.
                    if (!item.DisplayValue.Equals(txt.Text))
                    {
                        this._deviceManagerService.SetTextBox(txt);
                        item.DisplayValue = txt.Text;
                        item.RequestToProduct |= 17;
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing while IsShowRWScreen is true or when the event source is not a Wpf.Ui
        /// button. Otherwise it asks for confirmation and, on Yes, awaits SifReadCommand with this
        /// window as parameter.
        /// </summary>
        private async void ReadFromProduct(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is PLCWindowViewModel vm)
            {
                if (e.Source is Wpf.Ui.Controls.Button)
                {
                    if(vm.ActiveDevice.IsShowRWScreen == true)
                        return;
                    ushort varDeviceAddress = vm.PlcTreeNode.Instrument;
                    string title = Properties.Resources.Software_Title;
                    // The node's name and instrument address fill the resource's format arguments
                    // in that order.
                    string varMessage = string.Format(Properties.Resources.SIF_Msg_01, vm.PlcTreeNode.Name, varDeviceAddress);
                    System.Windows.MessageBoxResult varResultOfDialog = System.Windows.MessageBox.Show(varMessage, title, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);
                    if (varResultOfDialog == System.Windows.MessageBoxResult.Yes)
                    {
                        this._deviceManagerService.SetContentPresenter(RootContentDialogPresenter);
                        await vm.SifReadCommand.ExecuteAsync(this);
                    }
                }
            }
        }
        /// <summary>
        /// Acts only for the button whose content equals the SIF_27 resource. It uses the same
        /// guard and confirmation as the read handler, then awaits SifWriteCommand instead.
        /// </summary>
        private async void NextAndForward(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is PLCWindowViewModel vm)
            {
                if (e.Source is Wpf.Ui.Controls.Button button)
                {
                    if (button.Content.Equals(Properties.Resources.SIF_27)) //下一步 
                    {
                        if (vm.ActiveDevice.IsShowRWScreen == true)
                            return;
                        ushort varDeviceAddress = vm.PlcTreeNode.Instrument;
                        string title = Properties.Resources.Software_Title;
                        string varMessage = string.Format(Properties.Resources.SIF_Msg_01, vm.PlcTreeNode.Name, varDeviceAddress);
                        System.Windows.MessageBoxResult varResultOfDialog = System.Windows.MessageBox.Show(varMessage, title, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);
                        if (varResultOfDialog == System.Windows.MessageBoxResult.Yes)
                        {
                            this._deviceManagerService.SetContentPresenter(RootContentDialogPresenter);
                            await vm.SifWriteCommand.ExecuteAsync(this);
                        }
                    }
                }
            }
        }

        private void hd_data_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (this.DataContext is PLCWindowViewModel vm)
            {
                if (sender is System.Windows.Controls.ComboBox comboBox)
                {
                    // The combo box is forced back to the index equal to the node's Instrument
                    // value; for example, Instrument 3 selects the fourth entry whatever the user
                    // picked.
                    comboBox.SelectedIndex = vm.PlcTreeNode.Instrument;
                }
            }
        }

        private void DG1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (sender is System.Windows.Controls.DataGrid dataGrid)
                {
                    // The cell edit is committed before the row so the cell's value is in the row
                    // when the row commits.
                    dataGrid.CommitEdit(System.Windows.Controls.DataGridEditingUnit.Cell, true);
                    dataGrid.CommitEdit(System.Windows.Controls.DataGridEditingUnit.Row, true);
                    UIElement element = Keyboard.FocusedElement as UIElement;
                    if (element != null)
                    {
                        // Handled is set only when a focused element exists. Focus then moves to
                        // the next element instead of the grid's default Enter behaviour.
                        e.Handled = true;
                        element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    }
                }
            }
        }


    }
}
