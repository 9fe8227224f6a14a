/*
 * Drives the data screen for the active device. It builds the task bar and three tab views, picks
 * an active device on navigation and hands it to each tab and to any open tool window, and colours
 * the plot axes to match the theme. Commands run full read and write cycles after an online check,
 * save and load per-instrument settings as XML files in a per-device folder under Documents,
 * render all settings to a PDF report, and open tool windows. InitializeViewModel is the hub:
 * navigation and the closing of flyouts both lead to it, and the commands rely on ActiveDevice
 * having been set by it.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DesktopApp.Class;
using DesktopApp.Contracts.Services;
using DesktopApp.Models;
using DesktopApp.Properties;
using DesktopApp.Services;
using DesktopApp.Views.UserControls;
using DesktopApp.Views.Windows;
using Microsoft.Reporting.NETCore;
using MessageBox = System.Windows.MessageBox;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using Path = System.IO.Path;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;
using Wpf.Ui.Controls;
using Wpf.Ui.Abstractions.Controls;
using System.Collections.ObjectModel;
using TalvilioDBase;
using ScottPlot;
using Wpf.Ui.Appearance;
using ScottPlot.WPF;

namespace DesktopApp.ViewModels.UserControls;

/// <summary>
/// The view model for the Data View.
/// </summary>
public partial class DataViewModel : ObservableObject, INavigationAware
{
    /// <summary>
    /// Shared with every tab and with the windows that take it, so all of them read the same device
    /// list and active device.
    /// </summary>
    private readonly IDeviceManagerService _deviceManagerService;
    private bool _isInitialized = false;
    /// <summary>
    /// Setting this runs OnActiveDeviceChanged, which moves the IsSelected mark from the old device
    /// to the new one.
    /// </summary>
    [ObservableProperty] private Device? _activeDevice;
    [ObservableProperty] private TaskBar? _taskBar;
    [ObservableProperty] private TabMain? _mainContent;
    [ObservableProperty] private TabProChart? _proGraphContent;
    [ObservableProperty] private TabGraph? _graphContent;

    /// <summary>
    /// Read once from the saved settings in the constructor and not refreshed here afterwards.
    /// </summary>
    [ObservableProperty] private bool _isLicense;

    /// <summary>
    /// Each of these holds the most recently created tool window. Only CommError and PLCWindow are
    /// read again later: InitializeViewModel retargets or closes them if they are still visible.
    /// </summary>
    private ModelChange ModelChange { get; set; }
    private DataClear DataClear { get; set; }
    private InstrumentCopy InstrumentCopy { get; set; }
    private SearchPort SearchPort { get; set; }
    private CommError CommError { get; set; }
    private PLCWindow PLCWindow { get; set; }
    private FirmwareUpdate FirmwareUpdate { get; set; }

    /// <summary>
    /// Creates the views once and hooks the flyouts. Opening the port-settings flyout refreshes
    /// port names. Closing the port, info or graph-settings flyout re-checks which device is
    /// active.
    /// </summary>
    public DataViewModel(IDeviceManagerService deviceManagerService)
    {
        if (!_isInitialized)
        {
            _deviceManagerService = deviceManagerService;
            // The task bar gets this view model, which lets it reach the commands and state
            // defined here.
            TaskBar = new TaskBar(this, deviceManagerService);
            TaskBar.Com_Set_Flyout.Opened += Flyout_Opened;
            TaskBar.Com_Set_Flyout.Closed += Flyout_Closed;
            TaskBar.Dev_Info_Flyout.Closed += Flyout_Closed;
            MainContent = new TabMain(deviceManagerService);
            ProGraphContent = new TabProChart(deviceManagerService);
            GraphContent = new TabGraph(deviceManagerService);
            GraphContent.Graph_Set_Flyout.Closed += Flyout_Closed;
            IsLicense = Settings.Default.IsLicense;

            _isInitialized = true;
        }
    }

    /// <summary>
    /// Keeps IsSelected in step with this property: the old device is cleared before the new one is
    /// marked, so a device stays marked only while it is active here. Either side may be null.
    /// </summary>
    partial void OnActiveDeviceChanged(Device? oldValue, Device? newValue)
    {
        if (oldValue != null)
        {
            oldValue.IsSelected = false;
        }
        if (newValue != null)
        {
            newValue.IsSelected = true;
        }
    }

    /// <summary>
    /// Rebuilds the port name list from the device's stored port setting each time the
    /// port-settings flyout opens. It assumes an active device has already been set.
    /// </summary>
    private void Flyout_Opened
        (Wpf.Ui.Controls.Flyout sender, RoutedEventArgs args)
    {
        ActiveDevice!.ComCheck.MakeComName(ActiveDevice.ComCheck.ComSet);
    }

    /// <summary>
    /// A flyout may have switched the active device in the service. If the service's device is no
    /// longer the one held here, the view is initialized again so the tabs follow the new device.
    /// </summary>
    private void Flyout_Closed(Wpf.Ui.Controls.Flyout sender, RoutedEventArgs args)
    {
        if (ActiveDevice!.Equals(_deviceManagerService.GetActiveDevice()) == false)
        {
            OnNavigatedToAsync();
        }
    }

    /// <summary>
    /// Event called when the target Page is about to be navigated to.
    /// </summary>
    /// <returns></returns>
    public Task OnNavigatedToAsync()
    {
        // Runs synchronously, so the returned task is always already complete.
        InitializeViewModel();

        return Task.CompletedTask;
    }

    /// <summary>
    /// Event called when the target Page navigated away from.
    /// </summary>
    /// <returns></returns>
    public Task OnNavigatedFromAsync()
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Reloads the licence, settles on an active device, then pushes it to the views. If the
    /// service has none, the first device in its list with IsAvailable true is made active through
    /// the service. For example, with devices A (unavailable) and B (available), B is chosen.
    /// </summary>
    private void InitializeViewModel()
    {
        _deviceManagerService.LoadLicense();

        //選択中のデバイスがない場合は接続ありの先頭にセット
        ActiveDevice = _deviceManagerService.GetActiveDevice();
        if (ActiveDevice == null)
        {
            foreach (var device in _deviceManagerService.GetDevices())
            {
                if (device.IsAvailable == true)
                {
                    ActiveDevice = _deviceManagerService.ChangeActiveDevice(device);
                    break;
                }
            }
        }
        // When no device is available, an empty placeholder Device is used so that later code can
        // dereference ActiveDevice. The tabs and tool windows are then left untouched.
        if (ActiveDevice == null)
        {
            ActiveDevice = new Device();
            return;
        }
        // Deferred to ApplicationIdle, so the tabs get the device only after pending UI work such
        // as layout has run.
        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, () =>
        {
            MainContent!.ViewModel.ActiveDevice = ActiveDevice;
            ProGraphContent!.ViewModel.ActiveDevice = ActiveDevice;
            // The plots are looked up by their XAML names. A tab without that named element just
            // keeps its current axis colours.
            if (ProGraphContent.FindName("proGraphPlot") is WpfPlot proPlot)
            {
                ChangeTheme(proPlot);
            }
            GraphContent!.ViewModel.ActiveDevice = ActiveDevice;
            if (GraphContent.FindName("graphPlot") is WpfPlot wpfPlot)
            {
                ChangeTheme(wpfPlot);
            }
            // An open communication-error window follows the new device only if that device
            // supports error history; otherwise it is closed. The PLC window below follows the
            // same rule with the Sif action.
            if (CommError != null && CommError.IsVisible)
            {
                if (ActiveDevice.Action.ComErrHistory)
                {
                    CommError.ViewModel.ActiveDevice = ActiveDevice;
                }
                else
                {
                    CommError.Close();
                }
            }
            if (PLCWindow != null && PLCWindow.IsVisible)
            {
                if (ActiveDevice.Action.Sif)
                {
                    PLCWindow.ViewModel.ActiveDevice = ActiveDevice;
                }
                else
                {
                    PLCWindow.Close();
                }
            }
        });
    }

    /// <summary>
    /// Colours the axes of every plot in the control's multiplot: black for the light theme, white
    /// for dark and for any other theme. The control is then redrawn so the change shows.
    /// </summary>
    private static void ChangeTheme(WpfPlot wpfPlot)
    {
        // Invoke runs the work on the control's own dispatcher and waits for it to finish.
        wpfPlot.Dispatcher.Invoke(() =>
        {
            foreach (Plot plot in wpfPlot.Multiplot.GetPlots())
            {
                switch (ApplicationThemeManager.GetAppTheme())
                {
                    case ApplicationTheme.Dark:
                        plot.Axes.Color(ScottPlot.Colors.White);
                        break;
                    case ApplicationTheme.Light:
                        plot.Axes.Color(ScottPlot.Colors.Black);
                        break;
                    default:
                        plot.Axes.Color(ScottPlot.Colors.White);
                        break;
                }
            }
            wpfPlot.Refresh();
        });
    }

    /// <summary>
    /// Loads settings from an XML file into the device's cached items. The file must parse, name
    /// the same PRS as the device and carry the same assembly version. A mismatch shows a warning
    /// (msg14 for PRS, msg16 for version) and changes nothing. If the file cannot be parsed or the
    /// device is unavailable, the method returns with no message.
    /// </summary>
    private void ReadFromFile(Device device, string fileName)
    {
        if (device.IsAvailable == true)
        {
            var setData = XmlSerializerService.DeserializeFromXml<ItemConfig>(fileName);
            if (setData != null)
            {
                if (setData.PRS == device.DevicePRS)
                {
                    if (setData.Version == Common.GetAssemblyVersion())
                    {
                        if (setData.ItemLists.Count != 0)
                        {
                            // Collects the instruments whose values changed. oldTarget compares
                            // only with the previous changed item, so an instrument appears once
                            // per run of consecutive changed items. For example, changes for
                            // instruments 1, 1, 2 give the list [1, 2].
                            List<int> list = [];
                            int oldTarget = -1;
                            foreach (var fileItem in setData.ItemLists)
                            {
                                try
                                {
                                    // Single throws when zero or several cached items match the
                                    // instrument and address. The catch skips that file entry, so
                                    // unknown entries are ignored rather than aborting the load.
                                    var item = device.ComCheck.CommonInfos.Single(x => x.Instrument == fileItem.Instrument && x.Address == fileItem.Address);
                                    if (item != null)
                                    {
                                        // Only values that differ are written. An instrument whose
                                        // values all match the file gets no flag changes and no
                                        // update request.
                                        if (item.Value != fileItem.Value)
                                        {
                                            item.Value = fileItem.Value;
                                            if (oldTarget != fileItem.Instrument)
                                            {
                                                oldTarget = fileItem.Instrument;
                                                list.Add(oldTarget);
                                                // Marks the instrument's data as coming from a file
                                                // and clears the copy and model-change origins.
                                                device.DevFlags[oldTarget].IsFileData = true;
                                                device.DevFlags[oldTarget].IsCopyData = false;
                                                device.DevFlags[oldTarget].IsModelChange = false;
                                            }
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                    continue;
                                }
                            }

                            foreach (var target in list)
                            {
                                if (device.DevFlags[target].IsFileData)
                                {
                                    // Points the update block list at the full read/write block
                                    // list, then raises the instrument's update request flag.
                                    device.ComCheck.BlockUpdateItems = device.ComCheck.BlockRWItems;
                                    device.DevFlags[target].IsRequestUpdate = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        string title = Properties.Resources.Software_Title;
                        MessageBox.Show(Properties.Resources.msg16, title, MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                }
                else
                {
                    string title = Properties.Resources.Software_Title;
                    MessageBox.Show(Properties.Resources.msg14, title, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Writes the settings of every visible instrument to XML, tagged with the device PRS and
    /// assembly version that ReadFromFile later checks. If the device is unavailable or nothing was
    /// collected, no file is written and no message is shown.
    /// </summary>
    private void SaveToFile(Device device, string fileName)
    {
        if (device.IsAvailable == true)
        {
            ItemConfig setData = new()
            {
                PRS = device.DevicePRS,
                Version = Common.GetAssemblyVersion()
            };
            foreach (var item in device.ListViews)
            {
                if (item.IsVisible == true)
                {
                    ushort noTarget = 0;
                    // The instrument number is made of all digits in the flag's label. For
                    // example, "No.12" gives 12 and "Ch1-2" gives 12. A label with no digits
                    // leaves 0.
                    _ = ushort.TryParse(new string([.. item.DevFlag.Content.Where(char.IsNumber)]), out noTarget);
                    foreach (var blockcmd in device.ComCheck.BlockRWItems)
                    {
                        // A block address starts with four hex digits. For example, "1000H" with
                        // Size 3 expands to 1000H, 1001H and 1002H, matching the "{0:X4}H" form of
                        // the cached item addresses.
                        string hexStr = blockcmd.Address[..4];
                        ushort maxSize = blockcmd.Size;
                        int intValue = Convert.ToInt32(hexStr, 16);
                        int offsetIndex = 0;
                        for (ushort i = 0; i < maxSize; i++)
                        {
                            try
                            {
                                offsetIndex = intValue + i;
                                string getAddress = string.Format("{0:X4}H", offsetIndex);
                                // Addresses with no cached item, or with more than one, make
                                // Single throw. The catch drops them, so only uniquely matched
                                // items are saved.
                                var info = device.ComCheck.CommonInfos.Single(x => x.Instrument == noTarget && x.Address == getAddress);
                                if (info != null)
                                {
                                    setData.ItemLists.Add(new ItemConfig.ItemInfo()
                                    {
                                        Instrument = info.Instrument,
                                        Address = info.Address,
                                        Value = info.Value
                                    });
                                }
                            }
                            catch (Exception)
                            {
                                continue;
                            }
                        }
                    }
                }
            }
            if (setData.ItemLists.Count != 0)
            {
                XmlSerializerService.SerializeToXml(fileName, setData);
            }
        }
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="sender"></param>
    /// <returns></returns>
    [RelayCommand]
    private Task AllWrite(object sender)
    {
        Console.WriteLine("task: AllWrite");
        // The continuation runs on the UI thread, and Unwrap lets the command wait for the download
        // and see its failures. RWFinishCheck runs whether or not the online check allowed the
        // download, so failures are reported too.
        return ActiveDevice!.CheckOnline()
            .ContinueWith(async t2 =>
            {
                // Inside the continuation t2 has already finished. If CheckOnline failed, reading
                // Result rethrows, and the command's task ends faulted.
                if (t2.Result.action_ok)
                {
                    await ActiveDevice.ALLInstrumentDownloadCommand.ExecuteAsync(ActiveDevice.DevFlagRW);
                }
                ActiveDevice.RWFinishCheck(t2.Result.dev_name, t2.Result.err_info, t2.Result.update_ok, t2.Result.action_ok, t2.Result.update_0x08);
            }, TaskScheduler.FromCurrentSynchronizationContext()).Unwrap();
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="sender"></param>
    /// <returns></returns>
    [RelayCommand]
    private Task AllRead(object sender)
    {
        // Same flow as AllWrite, but it uploads all instruments from the device instead of
        // downloading to it.
        Console.WriteLine("task: AllRead");
        return ActiveDevice!.CheckOnline()
            .ContinueWith(async t2 =>
            {
                if (t2.Result.action_ok)
                {
                    await ActiveDevice.ALLInstrumentUploadCommand.ExecuteAsync(ActiveDevice.DevFlagRW);
                }
                ActiveDevice.RWFinishCheck(t2.Result.dev_name, t2.Result.err_info, t2.Result.update_ok, t2.Result.action_ok, t2.Result.update_0x08);
            }, TaskScheduler.FromCurrentSynchronizationContext()).Unwrap();
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="sender"></param>
    [RelayCommand]
    private void FileUpload(object sender)
    {
        Console.WriteLine("Start function: FileUpload");
        // The settings folder is a per-device "Setdata" folder under Documents, created if missing
        // so the dialog can open in it.
        string setDataDirectory = System.IO.Path.Combine(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "TALVILIO LORBEVIO"), "SWC-RIOx01M_V101", ActiveDevice!.Name, "Setdata");
        if (!Directory.Exists(setDataDirectory))
        {
            Directory.CreateDirectory(setDataDirectory);
        }
        var dlg = new OpenFileDialog
        {
            //InitialDirectoryプロパティ
            //ファイル ダイアログに最初に表示するフォルダーを指定する
            InitialDirectory = setDataDirectory,
            //Filterプロパティ Filterの部分
            Filter = "*.xml(Data file)|*.xml",
            //DefaultExtプロパティ DefaultExtの部分
            DefaultExt = "xml",
            //RestoreDirectoryプロパティ RestoreDirectoryの部分
            RestoreDirectory = true
        };
        //ダイアログを表示ｓする
        var result = dlg.ShowDialog();
        // Cancelling the dialog leaves the device untouched.
        if (result != System.Windows.Forms.DialogResult.OK)
        {
            return;
        }

        ReadFromFile(ActiveDevice, dlg.FileName);
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="sender"></param>
    [RelayCommand]
    private void FileDownload(object sender)
    {
        Console.WriteLine("Start function: FileDownload");
        // Uses the same per-device Setdata folder as FileUpload, so saved files appear where the
        // loader starts.
        string setDataDirectory = System.IO.Path.Combine(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "TALVILIO LORBEVIO"), "SWC-RIOx01M_V101", ActiveDevice!.Name, "Setdata");
        if (!Directory.Exists(setDataDirectory))
        {
            Directory.CreateDirectory(setDataDirectory);
        }
        var dlg = new SaveFileDialog
        {
            //InitialDirectoryプロパティ
            //ファイル ダイアログに最初に表示するフォルダーを指定する
            InitialDirectory = setDataDirectory,
            //Filterプロパティ Filterの部分
            Filter = "*.xml(Data file)|*.xml",
            //DefaultExtプロパティ DefaultExtの部分
            DefaultExt = "xml",
            //FileNameプロパティ
            //指定するファイル名の初期値である 'yyyy_mm_dd_hh_ss.xml'
            FileName = $"{DateTime.Now.Year}_{DateTime.Now.Month}_{DateTime.Now.Day}_{DateTime.Now.Hour}_{DateTime.Now.Minute}_{DateTime.Now.Second}.xml",
            //RestoreDirectoryプロパティ  ダイアログを閉じる直前に現在のディレクトリを復元するか
            RestoreDirectory = true
        };

        //ダイアログを表示ｓする
        var result = dlg.ShowDialog();
        // Nothing is saved when the dialog is cancelled.
        if (result != System.Windows.Forms.DialogResult.OK)
        {
            return;
        }

        SaveToFile(ActiveDevice, dlg.FileName);
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="sender"></param>
    /// <returns></returns>
    [RelayCommand]
    private Task ALLExport(object sender)
    {
        // The dialog and the report run on the UI thread, which owns the dialog.
        return Application.Current.Dispatcher.InvokeAsync(() =>
        {
            // Reports go to a "Report" folder beside Setdata in the same per-device tree.
            string dynamicReportsDirectory = System.IO.Path.Combine(
                System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "TALVILIO LORBEVIO"), "SWC-RIOx01M_V101", ActiveDevice!.Name, "Report");

            if (!Directory.Exists(dynamicReportsDirectory))
            {
                Directory.CreateDirectory(dynamicReportsDirectory);
            }

            var dlg = new Microsoft.Win32.SaveFileDialog
            {
                InitialDirectory = dynamicReportsDirectory,
                Filter = "*.pdf(File)|*.pdf",
                DefaultExt = "pdf",
                FileName = $"Report_{DateTime.Now.Minute.ToString("D2")}{DateTime.Now.Second.ToString("D2")}.pdf",
                RestoreDirectory = true
            };

            var result = dlg.ShowDialog();
            if (result != true)
            {
                return;
            }
            // The command parameter must be the collection of instrument flags to report. Any
            // other parameter ends the command after the dialog, with no file written.
            if (sender is ObservableCollection<DevFlag> updateDevFlags)
            {
                using var report = new LocalReport();
                var reportName = "DesktopApp.Reports.AllDataReport.rdlc";
                // The report layout is an embedded resource. If it is not found, the command stops
                // silently. The stream is disposed once the definition has been loaded.
                using (Stream? stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(reportName))
                {
                    if (stream == null)
                    {
                        return;
                    }
                    report.LoadReportDefinition(stream);
                }
                var reportItems = GetReportItems(ActiveDevice, updateDevFlags);
                // "DataSet1" and the parameter names below must match the names declared in the
                // report definition, or rendering fails.
                var dataSource = new ReportDataSource("DataSet1", reportItems);
                report.DataSources.Clear();
                report.DataSources.Add(dataSource);
                List<ReportParameter> reportParameters = [
                    new ReportParameter("CompanyName",
                        Properties.Resources.ReportHeader_01),
                    new ReportParameter("Address",
                        Properties.Resources.ReportHeader_02),
                    new ReportParameter("Tel",
                        Properties.Resources.ReportHeader_03),
                    new ReportParameter("Header",
                        ActiveDevice.Name + (System.Threading.Thread.CurrentThread.CurrentUICulture.Name == "ja-JP" ? string.Empty : " ") + ActiveDevice.ModelName),
                    new ReportParameter("Title",
                        Properties.Resources.ReportHeader_04),
                    new ReportParameter("Koumoku",
                        Properties.Resources.ReportHeader_05),
                    new ReportParameter("SetData",
                        Properties.Resources.ReportHeader_06),
                    new ReportParameter("TaniT",
                        Properties.Resources.ReportHeader_07),
                    new ReportParameter("Day",
                        System.DateTime.Today.ToLongDateString()),
                    new ReportParameter("Lang",
                        System.Threading.Thread.CurrentThread.CurrentUICulture.Name),

                ];
                report.SetParameters(reportParameters);
                // Renders the whole report to PDF bytes in memory and writes them to the chosen
                // path, overwriting any file there.
                byte[] bytes = report.Render("PDF");

                string pdfFileName = dlg.FileName;
                File.WriteAllBytes(pdfFileName, bytes);

                // Shell execution starts the process named msedge with the quoted PDF path, so
                // paths containing spaces stay a single argument.
                var startInfo = new ProcessStartInfo
                {
                    FileName = "msedge",
                    Arguments = $@"""{pdfFileName}""",
                    UseShellExecute = true,
                };
                Process.Start(startInfo);
            }
        }).Task;
    }

    /// <summary>
    /// Builds one report row for each cached item of each listed instrument, in flag order. The
    /// instrument number comes from the digits of the flag's label, as in SaveToFile. A flag whose
    /// label holds no digits selects instrument 0.
    /// </summary>
    private static List<ReportItem> GetReportItems(Device device, ObservableCollection<DevFlag> devFlags)
    {
        List<ReportItem> reportItems = [];
        foreach (var item in devFlags)
            {
                ushort noTarget = 0;
                _ = ushort.TryParse(new string(item.Content.Where(char.IsNumber).ToArray()), out noTarget);
            var data = device.ComCheck.CommonInfos.ToList().FindAll(x => x.Instrument == noTarget);
            foreach (var d in data)
                {
                    reportItems.Add(new ReportItem
                    {
                        ProductId = string.Format(Properties.Resources.ReportHeader_08, d.Instrument),
                        ParaName = d.Name,
                        ParaSet = d.DisplayValue,
                        Tani = d.DisplayValue != string.Empty ? d.Unit : string.Empty,
                    });
                }
            }
        return reportItems;
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="sender"></param>
    [RelayCommand]
    private void DeviceManagement(object sender)
    {
        // Starts the Microsoft Management Console with the Device Manager snap-in, where serial
        // ports can be checked.
        var processStartInfo = new System.Diagnostics.ProcessStartInfo
        {
            FileName = "mmc.exe",
            Arguments = "devmgmt.msc" // デバイスマネージャーを開くための引数
        };
        var process = new System.Diagnostics.Process
                {
            StartInfo = processStartInfo
                };
        process.Start();
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="sender"></param>
    [RelayCommand]
    private void ShowComErrScreen(object sender)
    {
        // The error window is modeless. Any earlier instance is closed first, so only one stays
        // open and InitializeViewModel tracks that one.
        if (CommError != null)
        {
            CommError.Close();
        }
        CommError = new CommError();
        CommError.ViewModel.ActiveDevice = ActiveDevice;
        CommError.Show();
    }

    [RelayCommand]
    private void ShowCopyScreen(object sender)
    {
        InstrumentCopy = new InstrumentCopy();
        InstrumentCopy.ViewModel.ActiveDevice = ActiveDevice;
        InstrumentCopy.Owner = Application.Current.MainWindow;
        // Modal and owned by the main window, so this call blocks until the copy window is closed.
        // The search-port, data-clear, model-change and firmware-update commands below follow the
        // same pattern.
        InstrumentCopy.ShowDialog();
    }

    [RelayCommand]
    private void ShowSearchPortScreen(object sender)
    {
        SearchPort = new SearchPort();
        SearchPort.ViewModel.ActiveDevice = ActiveDevice;
        SearchPort.Owner = Application.Current.MainWindow;
        SearchPort.ShowDialog();
    }

    [RelayCommand]
    private void ShowSifScreen(object sender)
    {
        // Like the error window, the PLC window is modeless and replaced rather than duplicated.
        // InitializeViewModel closes it when the new device lacks the Sif action.
        if (PLCWindow != null)
        {
            PLCWindow.Close();
        }
        PLCWindow = new PLCWindow(_deviceManagerService);
        PLCWindow.ViewModel.ActiveDevice = ActiveDevice;
        PLCWindow.Show();
    }

    [RelayCommand]
    private void ShowDataClearScreen(object sender)
    {
        // This window also receives the device manager service, so it can work with the shared
        // device state.
        DataClear = new DataClear(_deviceManagerService);
        DataClear.ViewModel.ActiveDevice = ActiveDevice;
        DataClear.Owner = Application.Current.MainWindow;
        DataClear.ShowDialog();
    }

    [RelayCommand]
    private void ShowModelChangeScreen(object sender)
    {
        ModelChange = new ModelChange();
        ModelChange.ViewModel.ActiveDevice = ActiveDevice;
        ModelChange.Owner = Application.Current.MainWindow;
        ModelChange.ShowDialog();
    }

    [RelayCommand]
    private void ShowFirmwareUpdateScreen(object sender)
    {
        // Takes the shared service like DataClear, and blocks until closed because ShowDialog is
        // used.
        FirmwareUpdate = new FirmwareUpdate(_deviceManagerService);
        FirmwareUpdate.ViewModel.ActiveDevice = ActiveDevice;
        FirmwareUpdate.Owner = Application.Current.MainWindow;
        FirmwareUpdate.ShowDialog();
    }
}
