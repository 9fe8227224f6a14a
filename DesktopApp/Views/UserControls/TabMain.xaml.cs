/*
 * Code-behind for a tab whose grid, combo boxes and tree are bound to ItemCommonInfo items,
 * routing clicks, keystrokes, focus loss and selection changes through a shared device manager
 * service. Clicks, cell selection and drop-down opening ask the service for an explanation of the
 * item under the mouse. For items marked RW or WOnly, typing is filtered, and leaving a text box
 * copies its text into DisplayValue and ORs a write flag into RequestToProduct. A text-box click
 * also hands the service that text box and the main window's dialog presenter.
 */
using DesktopApp.Contracts.Services;
using DesktopApp.Services;
using DesktopApp.ViewModels.UserControls;
using TalvilioDBase;
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
namespace DesktopApp.Views.UserControls
{
    public partial class TabMain : UserControl
    {
        /// <summary>
        /// Service passed in by the host; every handler that touches an item goes through it.
        /// </summary>
        private readonly IDeviceManagerService _deviceManagerService;
        private bool _isInitialized;
        /// <summary>
        /// Casts DataContext on each access, so it throws if DataContext is replaced by something
        /// other than a TabMainViewModel.
        /// </summary>
        public TabMainViewModel ViewModel => (TabMainViewModel)DataContext;

        public TabMain(IDeviceManagerService deviceManagerService)
        {
            if (!_isInitialized)
            {
                InitializeComponent();
                // Each control instance gets its own view model.
                DataContext = new TabMainViewModel();
                _deviceManagerService = deviceManagerService; // 공유 서비스 저장
                _isInitialized = true;
            }
        }

        private void GetExplanationOfParent()
        {
            // Uses the live mouse position instead of event arguments, so the same method serves
            // mouse, cell-selection and drop-down events.
            Point point = System.Windows.Input.Mouse.GetPosition(this);
            HitTestResult result = VisualTreeHelper.HitTest(this, point);
            if (result != null)
            {
                // 클릭한 요소에서 TextBox 찾기
                var textBox = UIHelper.FindVisualParent<TextBox>(result.VisualHit);
                // A TextBox ancestor wins; the Wpf.Ui TextBlock is searched only when none is
                // found.
                if (textBox != null)
                {
                    // Elements whose DataContext is not an ItemCommonInfo are ignored.
                    if (textBox.DataContext is ItemCommonInfo item)
                    {
                        Console.WriteLine(item.Name);
                        _deviceManagerService.GetExplanation(item);
                    }
                }
                else
                {
                    var textblock = UIHelper.FindVisualParent<Wpf.Ui.Controls.TextBlock>(result.VisualHit);
                    if (textblock != null)
                    {
                        if (textblock.DataContext is ItemCommonInfo item)
                        {
                            Console.WriteLine(item.Name);
                            _deviceManagerService.GetExplanation(item);
                        }
                    }
                }
            }
        }
        private void txt_Data_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (sender is Wpf.Ui.Controls.TextBox textBox)
            {
                // Direct cast: a null DataContext passes and is skipped, but any other non-item
                // type throws.
                ItemCommonInfo itemData = (ItemCommonInfo)textBox.DataContext;
                if (itemData != null)
                {
                    _deviceManagerService.GetExplanation(itemData);
                    // Writable items get the value 3 ORed into RequestToProduct, keeping bits
                    // already set; read-only items only get the explanation.
                    if (itemData.ReadWriteProperty == (int)RWType.RW || itemData.ReadWriteProperty == (int)RWType.WOnly)
                    {
                        itemData.RequestToProduct |= 3;
                    }
                }
                Point mousePos = e.GetPosition(textBox);
                // With snapToText false the index is -1 when the point is not over a character;
                // with true it is the nearest character.
                int charIndexStart = textBox.GetCharacterIndexFromPoint(mousePos, false);
                int charIndexEnd = textBox.GetCharacterIndexFromPoint(mousePos, true);
                // A click right of the last character moves the caret past it: for "123", start is
                // -1 and end is 2, and 2+1 equals the length 3, so the caret goes to 3.
                if (charIndexStart == -1 && charIndexEnd + 1 == textBox.Text.Length)
                {
                    charIndexEnd += 1;
                }
                textBox.CaretIndex = charIndexEnd;

                // MainWindow에서 ContentPresenter 찾기
                var contentPresenter = System.Windows.Application.Current.MainWindow.FindName("RootContentDialogPresenter") as ContentPresenter;
                if (contentPresenter != null)
                {
                    _deviceManagerService.SetContentPresenter(contentPresenter);
                    _deviceManagerService.SetTextBox(textBox);
                }
            }
        }
        private void cmb_Data_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (sender is ComboBox comboBox)
            {
                ItemCommonInfo itemData = (ItemCommonInfo)comboBox.DataContext;
                if (itemData != null)
                {
                    _deviceManagerService.GetExplanation(itemData);
                }
            }
        }
        private void txt_Data_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                ItemCommonInfo itemData = (ItemCommonInfo)textBox.DataContext;
                if (itemData != null)
                {
                    if (itemData.ReadWriteProperty == (int)RWType.RW || itemData.ReadWriteProperty == (int)RWType.WOnly)
                    {
                        // Only the typed chunk is tested, not the text it would produce.
                        if (Regex.IsMatch(e.Text, @"^-?[0-9]*(?:\.[0-9]*)?$"))
                        {
                            // The length check runs before the character is added: with a
                            // ValueType of 7, typing is allowed while the text has at most 10
                            // characters, giving up to 11; otherwise at most 7, giving up to 8.
                            if(itemData.ValueType==7)
                            {
                                if (textBox.Text.Length > 10)
                                {
                                    e.Handled = true;
                                }
                            }
                            else
                            {
                                if (textBox.Text.Length > 7)
                                {
                                    e.Handled = true;
                                }
                            }
                        }
                        else
                        {
                            e.Handled = true;
                        }
                    }
                    else
                    {
                        // Items that are neither RW nor WOnly reject every typed character.
                        e.Handled = true;
                    }
                }
            }
        }
        private void txt_Data_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is Wpf.Ui.Controls.TextBox textBox)
            {
                // Collapsed boxes are skipped, so rows whose editor is hidden commit nothing.
                if (textBox.Visibility == Visibility.Collapsed)
                    return;

                ItemCommonInfo itemData = (ItemCommonInfo)textBox.DataContext;
                if (itemData != null)
                {
                    // Nothing is committed when focus is lost while the mouse is directly over
                    // this box.
                    if (textBox.IsMouseDirectlyOver == false)
                    {
                        // Only changed text is written, so tabbing through unchanged fields raises
                        // no write request.
                        if (itemData.DisplayValue.Equals(textBox.Text) == false)
                        {
                            _deviceManagerService.SetTextBox(textBox);
                            itemData.DisplayValue = textBox.Text;
                            // ORs the flag in, keeping any request bits already set.
                            itemData.RequestToProduct |= (int)RequestToProductFlag.WriteSegment;
                        }
                    }
                }
            }
        }
        private async void cmb_Data_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox comboBox)
            {
                if (comboBox.Visibility == Visibility.Collapsed)
                    return;
                if (e.RoutedEvent.Name.Equals("SelectionChanged"))
                {
                    if (comboBox.DataContext is ItemCommonInfo item)
                    {
                        if (item.ReadWriteProperty == (int)RWType.RW || item.ReadWriteProperty == (int)RWType.WOnly)
                        {
                            // Value must hold a boxed Int32 or this unboxing throws.
                            Int32 value = (Int32)item.Value;
                            int index = -1;
                            // Example: Value 2 and DisplayValue "3" differ and the index is
                            // non-negative, so a write is flagged; "2" marks the event handled;
                            // unparsable text becomes -1 and is skipped.
                            if (!int.TryParse(item.DisplayValue, out index))
                                index = -1;
                            if (value != index)
                            {
                                if (index > -1)
                                {
                                    // The flag is set on a thread-pool thread; the awaited handler
                                    // then resumes on the UI context.
                                    await Task.Run(() =>
                                    {
                                        Console.WriteLine(item.Name + ":" + item.DisplayValue);
                                        item.RequestToProduct |= (int)RequestToProductFlag.WriteSegment;
                                    });
                                }
                            }
                            else
                            {
                                e.Handled = true;
                            }
                        }
                        else
                        {
                            // Non-writable items get the value 4 ORed in instead of the write
                            // flag.
                            item.RequestToProduct |= 4;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// This handler and the next two share the same hit-test lookup.
        /// </summary>
        private void DG_DATA_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            GetExplanationOfParent();
        }

        private void DG_DATA_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            GetExplanationOfParent();
        }

        private void cmb_Data_DropDownOpened(object sender, EventArgs e)
        {
            GetExplanationOfParent();
        }

        /// <summary>
        /// Forwards the newly selected tree node to the view model command.
        /// </summary>
        private void tree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e) => ViewModel.ChangeNodeCommand.Execute(e.NewValue);
    }
}
