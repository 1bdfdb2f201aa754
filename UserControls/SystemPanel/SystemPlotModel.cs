/*
 * Keeps an OxyPlot chart of power readings over time. The constructor sets up the legend, a date
 * axis at the bottom and a power axis at the left. Callers add MeasurementPoint items to
 * MeasurementPoints and then call UpdateModel, which turns each ID group into one line series,
 * matching IDs to series by their index in Series. The export methods write the current chart to a
 * file and log any failure instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InterfaceLibrary.PropertyNotifications.Abstract;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace UserControls.SystemPanel
{
    public class SystemPlotModel : PropertyChangedClass
    {
        #region Fields
        PlotModel plotModel;
        #endregion
        #region Properties
        public PlotModel PlotModel
        {
            get { return plotModel; }
            set
            {
                SetField(ref plotModel, value, () => PlotModel);
            }
        }
        List<MeasurementPoint> measurementPoints;
        public List<MeasurementPoint> MeasurementPoints
        {
            get { return measurementPoints; }
            // The setter raises no change notice; UpdateModel reads this list afresh on each call,
            // and callers add to it in place.
            set { measurementPoints = value; }
        }
        #endregion
        #region Constructors
        public SystemPlotModel()
        {
            PlotModel = new PlotModel();
            MeasurementPoints = new List<MeasurementPoint>();
            // SetUpModel writes to PlotModel, so the model must be created first.
            SetUpModel();
        }
        #endregion
        #region Misc
        private void SetUpModel()
        {
            PlotModel.LegendTitle = "Legend";
            PlotModel.LegendOrientation = LegendOrientation.Horizontal;
            PlotModel.LegendPlacement = LegendPlacement.Outside;
            PlotModel.LegendPosition = LegendPosition.TopRight;
            // White at alpha 200 of 255, so the legend is slightly see-through.
            PlotModel.LegendBackground = OxyColor.FromAColor(200, OxyColors.White);
            PlotModel.LegendBorder = OxyColors.Black;

            // Labels show day/month/two-digit year and 24-hour time; IntervalLength 80 sets the
            // screen spacing OxyPlot aims for between major ticks.
            var dateAxis = new DateTimeAxis
                { Position = AxisPosition.Bottom, Title = "Date", StringFormat = "dd/MM/yy HH:mm:ss", IntervalType = DateTimeIntervalType.Auto, MajorGridlineStyle = LineStyle.Solid, MinorGridlineStyle = LineStyle.Dot, IntervalLength = 80 };
            PlotModel.Axes.Add(dateAxis);

            var valueAxis = new LinearAxis
                { Position = AxisPosition.Left, Title = "Consumed power kW", MajorGridlineStyle = LineStyle.Solid, MinorGridlineStyle = LineStyle.Dot };
            PlotModel.Axes.Add(valueAxis);
          
        }
        public void UpdateModel()
        {
            // Groups are sorted by ID, so series are visited in ID order; GroupBy keeps list order
            // within a group, so Last is the point added most recently.
            var ordered = MeasurementPoints.GroupBy(m => m.ID).OrderBy(m => m.Key).ToList();
            foreach (var group in ordered)
            {
                //If graph doesn't have a lineserie, create one
                if (PlotModel.Series.Count <= group.Key)
                {
                    // The new series is appended, so its index equals its ID only when IDs start
                    // at 0 with no gaps; with IDs 0 and 1 and no series yet, ID 0 becomes
                    // Series[0] and ID 1 Series[1]. The title is the ID shown as an ElectricPower
                    // name.
                    LineSeries lineSerie = new LineSeries { StrokeThickness = 2, MarkerSize = 3, CanTrackerInterpolatePoints = false, Title = ((ElectricPower)group.Key).ToString() };
                    group.ToList().ForEach(d => lineSerie.Points.Add(new DataPoint(DateTimeAxis.ToDouble(d.MeasureDate), d.EnergyValue)));
                    PlotModel.Series.Add(lineSerie);
                }
                else
                {
                    // An existing series gets only the newest point of its group, since earlier
                    // points were added on previous calls, and drops its oldest points as the
                    // group's oldest measurements are removed.
                    var lineSerie = PlotModel.Series[group.Key] as LineSeries;
                    // A series at that index that is not a LineSeries is left unchanged.
                    if (lineSerie != null)
                    {
                        var last = group.Last();
                        lineSerie.Points.Add(new DataPoint(DateTimeAxis.ToDouble(last.MeasureDate), last.EnergyValue));
                        while (lineSerie.Points.Count > group.Count()) lineSerie.Points.RemoveAt(0);
                    }
                }
            }
        }
        /// <summary>
        /// Writes the chart as PDF to filePath, creating or overwriting the file; any error,
        /// including one opening the file, is only logged, so the caller gets no sign of it.
        /// </summary>
        public void ExportToPDF(string filePath)
        {
            try
            {
                using (System.IO.FileStream stream = new System.IO.FileStream(filePath, System.IO.FileMode.Create))
                {
                    var exporter = new PdfExporter();
                    exporter.Export(PlotModel, stream);
                }
            }
            catch (Exception)
            {
                Logger.Logging.Log.Write(Logger.Logging.LogLevel.ERROR, "Error exporting graph to PDF");
            }
        }
        /// <summary>
        /// Works as ExportToPDF but writes SVG.
        /// </summary>
        public void ExportToSVG(string filePath)
        {
            try
            {
                using (System.IO.FileStream stream = new System.IO.FileStream(filePath, System.IO.FileMode.Create))
                {
                    var exporter = new SvgExporter();
                    exporter.Export(PlotModel, stream);
                }
            }
            catch (Exception)
            {
                Logger.Logging.Log.Write(Logger.Logging.LogLevel.ERROR, "Error exporting graph to SVG");
            }
        }
        #endregion
    }
}
