/*
 * WPF control that samples the Active and Total power of the BuildingSystem in its data context
 * about every three seconds and plots them through a SystemPlotModel. Sampling runs on the
 * per-frame rendering event, hooked while a data context is set. Each sample appends two points,
 * trims the list at 2000, updates the series and redraws the plot. Two buttons export the chart to
 * PDF or SVG through a save dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Diagnostics;
using BMS.Abstract;

namespace UserControls.SystemPanel
{
    /// <summary>
    /// Interaction logic for SystemViewPanel.xaml
    /// </summary>
    public partial class SystemViewPanel : UserControl
    {
        /// <summary>
        /// Stopwatch time of the last sample; starting at 0, the first sample comes once 3000 ms
        /// have passed since construction.
        /// </summary>
        long lastUpdateMilliSeconds;
        const int refreshTime = 3000; //3 second
        Stopwatch stopwatch = new Stopwatch();
        SystemPlotModel model;

        const int maxMeasurementPointsCount = 2000;

        public SystemViewPanel()
        {
            model = new SystemPlotModel();
            InitializeComponent();
            // The plot element exists only after InitializeComponent, so its data context is set
            // after that call.
            pvSystemConsumptionPlot.DataContext = model;
            stopwatch.Start();
        }

        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            // Rendering fires once per frame, so this check limits sampling to one per
            // refreshTime.
            if (stopwatch.ElapsedMilliseconds >= lastUpdateMilliSeconds + refreshTime)
            {
                var system = this.DataContext as BuildingSystem;
                // Both points share one timestamp, so Active and Total line up on the date axis.
                DateTime now = DateTime.Now;
                model.MeasurementPoints.Add(new MeasurementPoint(ElectricPower.Active, system.ActivePower, now));
                model.MeasurementPoints.Add(new MeasurementPoint(ElectricPower.Total, system.TotalPower, now));

                //Delete the 2 first points if we have more than 2000 points
                if (model.MeasurementPoints.Count > maxMeasurementPointsCount)
                {
                    // Drops the oldest Active point and the oldest Total point. Two points are
                    // added per tick, so the list settles at 2000, since 2002 minus 2 is 2000.
                    var oldestActive = model.MeasurementPoints.Where(x => x.ID == (int)ElectricPower.Active).First();
                    var oldestTotal = model.MeasurementPoints.Where(x => x.ID == (int)ElectricPower.Total).First();
                    model.MeasurementPoints.Remove(oldestActive);
                    model.MeasurementPoints.Remove(oldestTotal);
                }

                model.UpdateModel();
                pvSystemConsumptionPlot.InvalidatePlot();
                // Taken after the update, so the next sample waits a full 3000 ms from the end of
                // this one.
                lastUpdateMilliSeconds = stopwatch.ElapsedMilliseconds;
            }
        }

        private void UC_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A non-null new context subscribes and a non-null old one unsubscribes; switching
            // from one context to another runs both, leaving one subscription.
            if (e.NewValue != null)
                CompositionTarget.Rendering += new EventHandler(CompositionTarget_Rendering);
            if (e.OldValue != null)
                CompositionTarget.Rendering -= new EventHandler(CompositionTarget_Rendering);
        }

        private void btnExportToPdf_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();

            dlg.DefaultExt = ".pdf";
            dlg.Filter = "PDF Files (*.pdf)|*.pdf";
            dlg.CheckPathExists = true;
            // ShowDialog returns a nullable bool; only true, when the user confirmed a file name,
            // starts the export.
            if (dlg.ShowDialog() == true)
            {
                model.ExportToPDF(dlg.FileName);
            }
        }

        private void btnExportToSvg_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();

            dlg.DefaultExt = ".svg";
            dlg.Filter = "Scalar Vector Graphics (*.svg)|*.svg";
            dlg.CheckPathExists = true;
            if (dlg.ShowDialog() == true)
            {
                model.ExportToSVG(dlg.FileName);
            }
        }
    }
}
