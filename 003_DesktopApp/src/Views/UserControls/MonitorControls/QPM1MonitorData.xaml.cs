using CommunityToolkit.Mvvm.ComponentModel;
using ShinkoDBase;
using System.Windows.Controls;

namespace DesktopApp.Views.UserControls.MonitorControls {
}
