/*
 * Holds one Device in a property that views can bind to, with change notification when it is
 * replaced.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using System.IO.Ports;
using Wpf.Ui.Controls;
using DesktopApp.Models;
using TalvilioComm;

namespace DesktopApp.ViewModels.UserControls
{
    public partial class ReadWriteViewModel : ObservableObject
    {
        /// <summary>
        /// The toolkit generates a public ActiveDevice property from this field that raises
        /// PropertyChanged when set.
        /// </summary>
        [ObservableProperty]
        private Device _activeDevice;

        public ReadWriteViewModel()
        {

        }
    }
}
