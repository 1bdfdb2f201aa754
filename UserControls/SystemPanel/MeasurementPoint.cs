using System;

namespace UserControls.SystemPanel
{
    /// <summary>
    /// One sampled power value; ID is the index of its series.
    /// </summary>
    public class MeasurementPoint
    {
        public int ID { get; }
        public double EnergyValue { get; }
        public DateTime MeasureDate { get; }

        public MeasurementPoint(ElectricPower id, double value, DateTime date)
        {
            ID = (int)id;
            EnergyValue = value;
            MeasureDate = date;
        }
    }
}
