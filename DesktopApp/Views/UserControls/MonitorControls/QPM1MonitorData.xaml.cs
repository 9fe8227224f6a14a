using CommunityToolkit.Mvvm.ComponentModel;
using TalvilioDBase;
using System.Windows.Controls;

namespace DesktopApp.Views.UserControls.MonitorControls {
}
