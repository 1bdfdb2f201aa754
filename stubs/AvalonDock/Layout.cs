// WPF stand-in for AvalonDock (not served here): the layout classes that MainWindow.xaml uses,
// laid out as plain panels and tabs. Panels split their children in a row or a column, panes are
// tab controls, and Show() brings a pane's tab forward. Nothing docks, floats or closes.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "AvalonDock")]

namespace AvalonDock
{
    /// <summary>Holds the layout; the theme is kept and has no look of its own here.</summary>
    public class DockingManager : Decorator
    {
        public static readonly DependencyProperty ThemeProperty = DependencyProperty.Register("Theme", typeof(Theme), typeof(DockingManager));

        public Theme Theme
        {
            get { return (Theme)GetValue(ThemeProperty); }
            set { SetValue(ThemeProperty, value); }
        }
    }

    public class LayoutRoot : Decorator
    {
    }

    /// <summary>Lays its children out side by side (Horizontal) or one above the other.</summary>
    public class LayoutPanel : Grid
    {
        public Orientation Orientation { get; set; }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            for (int i = 0; i < Children.Count; i++)
            {
                var pane = Children[i] as LayoutAnchorablePane;
                if (Orientation == Orientation.Horizontal)
                {
                    ColumnDefinitions.Add(new ColumnDefinition { Width = pane != null ? pane.DockWidth : new GridLength(1, GridUnitType.Star) });
                    SetColumn(Children[i], i);
                }
                else
                {
                    RowDefinitions.Add(new RowDefinition { Height = pane != null ? pane.DockHeight : new GridLength(1, GridUnitType.Star) });
                    SetRow(Children[i], i);
                }
            }
        }
    }

    public class LayoutDocumentPaneGroup : LayoutPanel
    {
    }

    public class LayoutAnchorablePane : TabControl
    {
        public GridLength DockWidth { get; set; } = new GridLength(1, GridUnitType.Star);
        public GridLength DockHeight { get; set; } = new GridLength(1, GridUnitType.Star);
    }

    public class LayoutDocumentPane : TabControl
    {
    }

    public class LayoutAnchorable : TabItem
    {
        public string Title
        {
            get { return Header as string; }
            set { Header = value; }
        }

        public string ContentId { get; set; }

        public void Show()
        {
            Visibility = Visibility.Visible;
            IsSelected = true;
        }
    }

    public class LayoutDocument : TabItem
    {
        public string Title
        {
            get { return Header as string; }
            set { Header = value; }
        }

        public string ContentId { get; set; }

        public bool CanClose { get; set; }
    }

    public abstract class Theme
    {
    }

    public class GenericTheme : Theme
    {
    }

    public class AeroTheme : Theme
    {
    }

    public class VS2010Theme : Theme
    {
    }

    public class MetroTheme : Theme
    {
    }
}
