/*
 * Hosts the monitor view bound to the given TabProChartViewModel and handles clicks on data text
 * boxes, flagging writable items for a read and write and placing the caret at the click.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DesktopApp.ViewModels.UserControls;
using TalvilioDBase;

namespace DesktopApp.Views.UserControls.MonitorControls
{
    /// <summary>
    /// RICUDMonitor.xaml 的交互逻辑
    /// </summary>
    public partial class RICUDMonitor : UserControl
    {
        private bool _isInitialized;
        public RICUDMonitor(TabProChartViewModel ViewModel)
        {
            if (!_isInitialized)
            {
                this.InitializeComponent();
                this.DataContext = ViewModel;
                _isInitialized = true;
            }

        }

        private void txt_Data_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if(sender is TextBox textBox)
            {
                if (textBox.DataContext is ItemFlag _itemFlag)
                {
                    // Only the four writable access types set ReadSegment and WriteSegment; both
                    // are OR-ed into RequestToProduct, so other pending flags stay.
                    if (_itemFlag.Item.ReadWriteProperty == (short)RWType.RW || _itemFlag.Item.ReadWriteProperty == (short)RWType.WOnly
                        || _itemFlag.Item.ReadWriteProperty == (short)RWType.RWParaErase
                        || _itemFlag.Item.ReadWriteProperty == (short)RWType.TrendReport)
                    {
                        _itemFlag.Item.RequestToProduct |= (ushort)RequestToProductFlag.ReadSegment | (ushort)RequestToProductFlag.WriteSegment;
                    }
                }

                Point _mousePosition= e.GetPosition(textBox);
                // With snapping off the index is -1 when the point is not over a character; with
                // snapping on it is the nearest character. A click past the end of "123" gives -1
                // and 2, so the caret moves to 3, after the last character.
                int posFront = textBox.GetCharacterIndexFromPoint(_mousePosition, false);
                int posRear = textBox.GetCharacterIndexFromPoint(_mousePosition, true);
                if(posFront== -1 && posRear+1 == textBox.Text.Length)
                {
                    posRear += 1;
                }
                textBox.CaretIndex = posRear;
            }
        }
    }
}
