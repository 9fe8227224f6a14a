// Stand-in for the WPF-UI 4.0.3 package (not served here): compile-only, no look and no behaviour.
// It holds only the types and members DesktopApp's code and XAML use. On Windows the real package is used.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Wpf.Ui.Abstractions;
using Wpf.Ui.Controls;

[assembly: XmlnsDefinition("http://schemas.lepo.co/wpfui/2022/xaml", "Wpf.Ui.Controls")]
[assembly: XmlnsDefinition("http://schemas.lepo.co/wpfui/2022/xaml", "Wpf.Ui.Markup")]

namespace Wpf.Ui
{
	public interface INavigationWindow
	{
		INavigationView GetNavigation();
		bool Navigate(Type pageType);
		void SetServiceProvider(IServiceProvider serviceProvider);
		void SetPageService(INavigationViewPageProvider navigationViewPageProvider);
		void ShowWindow();
		void CloseWindow();
	}

	public interface INavigationService
	{
		void SetNavigationControl(INavigationView navigation);
		bool Navigate(Type pageType);
	}

	public class NavigationService : INavigationService
	{
		private INavigationView? _navigation;
		public NavigationService(INavigationViewPageProvider pageProvider) { }
		public void SetNavigationControl(INavigationView navigation) => _navigation = navigation;
		/// <summary>
		/// The stub drops the page provider passed to its constructor, while the real service keeps
		/// it for the navigation control it is given.
		/// </summary>
		public bool Navigate(Type pageType) => _navigation?.Navigate(pageType) ?? false;
	}
}

namespace Wpf.Ui.Abstractions
{
	public interface INavigationViewPageProvider
	{
		object? GetPage(Type pageType);
	}
}

namespace Wpf.Ui.Abstractions.Controls
{
	public interface INavigableView<out T>
	{
		T ViewModel { get; }
	}

	public interface INavigationAware
	{
		Task OnNavigatedToAsync();
		Task OnNavigatedFromAsync();
	}
}

namespace Wpf.Ui.DependencyInjection
{
	using Microsoft.Extensions.DependencyInjection;

	public static class ServiceCollectionExtensions
	{
		public static IServiceCollection AddNavigationViewPageProvider(this IServiceCollection services) =>
			services.AddSingleton<INavigationViewPageProvider>(sp => new PageProvider(sp));

		private sealed class PageProvider(IServiceProvider sp) : INavigationViewPageProvider
		{
			public object? GetPage(Type pageType) => sp.GetService(pageType);
		}
	}
}

namespace Wpf.Ui.Appearance
{
	public enum ApplicationTheme { Unknown, Dark, Light }

	public static class ApplicationThemeManager
	{
		private static ApplicationTheme _theme = ApplicationTheme.Light;
		public static ApplicationTheme GetAppTheme() => _theme;
		/// <summary>
		/// The stub only stores the theme, starting from Light, while WPF-UI also swaps the theme
		/// resource dictionaries.
		/// </summary>
		public static void Apply(ApplicationTheme applicationTheme) => _theme = applicationTheme;
	}
}

namespace Wpf.Ui.Markup
{
	public class ThemesDictionary : ResourceDictionary
	{
		public Appearance.ApplicationTheme Theme { get; set; }
	}

	public class ControlsDictionary : ResourceDictionary { }
}

namespace Wpf.Ui.Controls
{
	public delegate void TypedEventHandler<in TSender, in TArgs>(TSender sender, TArgs args)
		where TSender : DependencyObject
		where TArgs : RoutedEventArgs;

	public enum SymbolRegular { Box24, Fluent24, Home24, DataHistogram24, Settings24 }

	public enum ControlAppearance { Primary, Secondary }

	public enum ContentDialogResult { None, Primary, Secondary }

	public interface INavigationView
	{
		bool Navigate(Type pageType);
	}

	public class FluentWindow : Window { }

	public class TitleBar : Control
	{
		public static readonly DependencyProperty TitleProperty =
			DependencyProperty.Register(nameof(Title), typeof(string), typeof(TitleBar));
		public string? Title { get => (string?)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
		public static readonly DependencyProperty HeaderProperty =
			DependencyProperty.Register(nameof(Header), typeof(object), typeof(TitleBar));
		public object? Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
	}

	public class NavigationView : Control, INavigationView
	{
		public object? ContentOverlay { get; set; }
		public static readonly DependencyProperty MenuItemsSourceProperty =
			DependencyProperty.Register(nameof(MenuItemsSource), typeof(object), typeof(NavigationView));
		public static readonly DependencyProperty FooterMenuItemsSourceProperty =
			DependencyProperty.Register(nameof(FooterMenuItemsSource), typeof(object), typeof(NavigationView));
		public object? MenuItemsSource { get => GetValue(MenuItemsSourceProperty); set => SetValue(MenuItemsSourceProperty, value); }
		public object? FooterMenuItemsSource { get => GetValue(FooterMenuItemsSourceProperty); set => SetValue(FooterMenuItemsSourceProperty, value); }
		/// <summary>
		/// Ignored in this stub, unlike WPF-UI, whose NavigationView keeps the provider and builds
		/// its pages from it.
		/// </summary>
		public void SetPageProviderService(INavigationViewPageProvider navigationViewPageProvider) { }
		/// <summary>
		/// Always false and shows no page in this stub, while the real NavigationView loads the
		/// page and returns true when it succeeds.
		/// </summary>
		public bool Navigate(Type pageType) => false;
	}

	public class NavigationViewItem : ContentControl
	{
		public IconElement? Icon { get; set; }
		public Type? TargetPageType { get; set; }
	}

	public abstract class IconElement : FrameworkElement { }

	public class SymbolIcon : IconElement
	{
		public static readonly DependencyProperty SymbolProperty =
			DependencyProperty.Register(nameof(Symbol), typeof(SymbolRegular), typeof(SymbolIcon));
		public SymbolRegular Symbol { get => (SymbolRegular)GetValue(SymbolProperty); set => SetValue(SymbolProperty, value); }
	}

	public class ToggleSwitch : System.Windows.Controls.Primitives.ToggleButton { }

	public class SnackbarPresenter : ContentPresenter { }

	public class Button : System.Windows.Controls.Button { }

	public class DropDownButton : Button
	{
		public object? Flyout { get; set; }
	}

	public class MenuItem : System.Windows.Controls.MenuItem { }

	public class TextBlock : System.Windows.Controls.TextBlock { }

	public class TextBox : System.Windows.Controls.TextBox
	{
		public string? PlaceholderText { get; set; }
	}

	public class PasswordBox : TextBox
	{
		public string Password { get; set; } = "";
	}

	public class NumberBox : TextBox
	{
		public static readonly DependencyProperty ValueProperty =
			DependencyProperty.Register(nameof(Value), typeof(double?), typeof(NumberBox));
		public double? Value { get => (double?)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
		public static readonly DependencyProperty MinimumProperty =
			DependencyProperty.Register(nameof(Minimum), typeof(double), typeof(NumberBox));
		public static readonly DependencyProperty MaximumProperty =
			DependencyProperty.Register(nameof(Maximum), typeof(double), typeof(NumberBox));
		public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
		public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
	}

	public class DataGrid : System.Windows.Controls.DataGrid { }

	public class Card : ContentControl { }

	public class Flyout : ContentControl
	{
		public static readonly DependencyProperty IsOpenProperty =
			DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(Flyout));
		public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
		/// <summary>
		/// The stub never raises Opened or Closed, and setting IsOpen opens nothing, unlike
		/// WPF-UI's flyout popup.
		/// </summary>
		public event TypedEventHandler<Flyout, RoutedEventArgs>? Opened;
		public event TypedEventHandler<Flyout, RoutedEventArgs>? Closed;
	}

	public class ContentDialogClosingEventArgs : RoutedEventArgs
	{
		public ContentDialogResult Result { get; init; }
		public bool Cancel { get; set; }
	}

	public class ContentDialog : ContentControl
	{
		public static readonly DependencyProperty TitleProperty =
			DependencyProperty.Register(nameof(Title), typeof(object), typeof(ContentDialog));
		public static readonly DependencyProperty CloseButtonTextProperty =
			DependencyProperty.Register(nameof(CloseButtonText), typeof(string), typeof(ContentDialog));

		public ContentDialog() { }
		public ContentDialog(ContentPresenter? dialogHost) { }

		public object Title { get => GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
		public string CloseButtonText { get => (string)GetValue(CloseButtonTextProperty); set => SetValue(CloseButtonTextProperty, value); }
		public string SecondaryButtonText { get; set; } = "";
		public string PrimaryButtonText { get; set; } = "";
		public ContentPresenter? DialogHost { get; set; }
		public bool IsPrimaryButtonEnabled { get; set; }
		public bool IsSecondaryButtonEnabled { get; set; }
		public ControlAppearance CloseButtonAppearance { get; set; }

		public event TypedEventHandler<ContentDialog, ContentDialogClosingEventArgs>? Closing;

		/// <summary>
		/// Returns None at once and shows nothing in this stub, while WPF-UI shows the dialog in
		/// its host, waits for a button and raises Closing.
		/// </summary>
		public Task<ContentDialogResult> ShowAsync(CancellationToken cancellationToken = default) =>
			Task.FromResult(ContentDialogResult.None);

		public void Hide(ContentDialogResult result = ContentDialogResult.None) { }
	}
}
