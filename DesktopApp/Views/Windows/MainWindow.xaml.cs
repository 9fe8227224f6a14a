/*
 * Main navigation window of the application. Its constructor connects the navigation view to the
 * page provider and navigation service and gives the device manager service this window's dialog
 * presenter. It then watches the view model for IsPrintScreen. When that flag turns true, the
 * window renders its background and MainScreen into a PNG, offers a save dialog and clears the
 * flag again. Closing this window shuts the whole application down.
 */
using System;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows;             // Rect
using System.Windows.Media;       // DrawingVisual, Brush など

using DesktopApp.Contracts.Services;
using DesktopApp.ViewModels.Windows;

using TalvilioComm;
using DesktopApp.Models;
using System.Windows.Controls;
using Wpf.Ui.Abstractions;
using Wpf.Ui.Controls;
using System.ComponentModel;
using Microsoft.Win32;
using System.Text;
using Path = System.IO.Path;

namespace DesktopApp.Views.Windows;

public partial class MainWindow : Wpf.Ui.INavigationWindow
{
    // 追加：受け取って保持するフィールド
    private readonly IDeviceManagerService _deviceManagerService;
    public MainWindowViewModel ViewModel { get; }

    public MainWindow
        (
        MainWindowViewModel viewModel,
        INavigationViewPageProvider navigationViewPageProvider,
        Wpf.Ui.INavigationService navigationService,
        IDeviceManagerService deviceManagerService
        )
    {
        ViewModel = viewModel;
        // The window itself is the data context, so XAML bindings reach the view model through the
        // ViewModel property.
        DataContext = this;

        InitializeComponent();
        // Registering this provider lets Encoding.GetEncoding return the legacy code pages that
        // .NET does not include by default.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

        //// 1. ページサービスを保存
        SetPageService(navigationViewPageProvider);
        _deviceManagerService = deviceManagerService;
        //// 2. ナビゲーションサービスにコントロールをセット
        navigationService.SetNavigationControl(RootNavigation);
        // Dialogs raised by the device manager service appear in this presenter.
        deviceManagerService.SetContentPresenter(RootContentDialogPresenter);
        //変更通知の登録
        ViewModel.PropertyChanged += VM_PropertyChanged;
    }
    private void VM_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Other property changes are ignored; only IsPrintScreen triggers a capture.
        if (e.PropertyName == nameof(ViewModel.IsPrintScreen))
        {
            // プロパティが true の場合のみイベント処理を実行
            if (ViewModel.IsPrintScreen)
            {
                //// RenderTargetBitmap を作成（解像度は適宜）
                var renderBitmap = new RenderTargetBitmap(
                   (int)this.ActualWidth,
                   (int)ActualHeight,
                    96, 96,
                    PixelFormats.Pbgra32);
                // The brush resource's string form, such as "#FF202020", is parsed back into a new
                // SolidColorBrush.
                var colorString = (Application.Current.MainWindow.FindResource("ApplicationBackgroundBrush")).ToString();

                // 文字列から色を生成
                var converter = new BrushConverter();
                var solidColorBrush = (SolidColorBrush)converter.ConvertFromString(colorString);

                // Window の背景色を取得（Brush）
                Brush background = solidColorBrush;

                // 自分で背景を描く
                DrawingVisual visual = new DrawingVisual();
                // A RenderTargetBitmap starts transparent. The background is painted first so that
                // areas MainScreen leaves unpainted are not transparent in the PNG.
                using (DrawingContext ctx = visual.RenderOpen())
                {
                    ctx.DrawRectangle(background, null, new Rect(0, 0, ActualWidth, ActualHeight));
                }

                // RenderTargetBitmap に背景を描く
                renderBitmap.Render(visual);
                // Only MainScreen is drawn over the background, at the window's size and 96 DPI.
                renderBitmap.Render(this.MainScreen);

                // PNGエンコーダで保存
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(renderBitmap));
                try
                {
                    // 保存ダイアログ
                    var dlg = new Microsoft.Win32.SaveFileDialog();
                    dlg.Filter = "Images (*.png)|*.png";

                    string mm = DateTime.Now.Minute.ToString("D2");
                    string ss = DateTime.Now.Second.ToString("D2");
                    // The default name uses minutes and seconds, so a capture at 14:05:09 is named
                    // Screen0509.png.
                    dlg.FileName = $"Screen{mm}{ss}.png";

                    dlg.InitialDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures));
                    // ShowDialog returns true only when the user confirms a file; cancelling
                    // writes nothing.
                    if ((bool)dlg.ShowDialog())
                    {
                        using (var fileStream = new FileStream(dlg.FileName, FileMode.Create))
                        {
                            encoder.Save(fileStream);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors from the dialog or from writing the file are shown in a message box
                    // instead of being thrown.
                    System.Windows.MessageBox.Show(ex.Message, Properties.Resources.Software_Title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }

                // Resetting the flag raises PropertyChanged again, but with false nothing happens.
                // The next true starts a new capture.
                ViewModel.IsPrintScreen = false;
            }
        }
    }

    public INavigationView GetNavigation() => RootNavigation;

    public bool Navigate(Type pageType) => RootNavigation.Navigate(pageType);

    public void SetPageService(INavigationViewPageProvider navigationViewPageProvider) => RootNavigation.SetPageProviderService(navigationViewPageProvider);

    public void SetServiceProvider(IServiceProvider serviceProvider)
    {
    }

    public void ShowWindow() => Show();

    public void CloseWindow() => Close();

    /// <summary>
    /// Raises the closed event.
    /// </summary>
    protected override void OnClosed(EventArgs e)
    {
        // Shutdown ends the application even if other windows are still open.
        base.OnClosed(e);

        // Make sure that closing this window will begin the process of closing the application.
        Application.Current.Shutdown();
    }
}
