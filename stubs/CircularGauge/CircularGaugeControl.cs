// WPF stand-in for CircularGauge.CircularGaugeControl (not served here): a plain, empty control.
using System.Windows.Controls;

namespace CircularGauge
{
    public class CircularGaugeControl : Control
    {
    }
}
