// WPF stand-in for the WPF toolkit's PropertyGrid (not served here): lists the selected object's
// public properties, one name and value a line; writable ones can be edited as text.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "WpfToolkit")]

namespace WpfToolkit
{
    public class PropertyGrid : ContentControl
    {
        public static readonly DependencyProperty SelectedObjectProperty = DependencyProperty.Register(
            "SelectedObject", typeof(object), typeof(PropertyGrid), new PropertyMetadata(null, (d, e) => ((PropertyGrid)d).ShowProperties(e.NewValue)));

        public object SelectedObject
        {
            get { return GetValue(SelectedObjectProperty); }
            set { SetValue(SelectedObjectProperty, value); }
        }

        private void ShowProperties(object selected)
        {
            var lines = new StackPanel();
            // Every public property is shown in reflection order as plain text, unlike the
            // toolkit's PropertyGrid, which groups properties by category and picks an editor per
            // type.
            foreach (var property in selected == null ? new System.Reflection.PropertyInfo[0] : selected.GetType().GetProperties())
            {
                var line = new DockPanel();
                line.Children.Add(new TextBlock { Text = property.Name, Width = 140 });
                var value = new TextBox { IsReadOnly = !property.CanWrite };
                value.SetBinding(TextBox.TextProperty, new Binding(property.Name) { Source = selected, Mode = property.CanWrite ? BindingMode.TwoWay : BindingMode.OneWay });
                line.Children.Add(value);
                lines.Children.Add(line);
            }
            Content = new ScrollViewer { Content = lines };
        }
    }
}
