/*
 * Models heating, ventilation and air conditioning as a consumer building system holding
 * temperature and CO2 setpoints and readings. Each property setter stores its value through
 * SetField and then raises the matching change event. The private handlers get those events only
 * when the four-argument constructor subscribed them, with the CO2 pair and the temperature pair
 * each routed to one shared handler.
 */
using System;
using BMS.Devices;
using BMS.Enum;
using BMS.Interface;

namespace BMS.Systems
{
    //Heating Ventilation Air Conditioning System
    [Serializable]
    public class HVACSystem : Abstract.ConsumerBuildingSystem
    {
        /// <summary>
        /// Default setpoints apply to the parameterless and priority constructors.
        /// </summary>
        private int desiredTemperature = 24;
        /// <summary>
        /// Readings have no initializer, so they start at 0 unless the four-argument constructor
        /// sets them; e.g. new HVACSystem() reports 0 degrees against a desired 24.
        /// </summary>
        private int currentTemperature;
        private int desiredCO2Concentration = 800;
        private int currentCO2Concentration;

        /// <summary>
        /// A field-like event is null while nobody is subscribed, which is why each setter checks
        /// before raising it.
        /// </summary>
        public event EventHandler<EventArgs> OnCurrentTemperatureChanged;
        public event EventHandler<EventArgs> OnDesiredTemperatureChanged;

        public event EventHandler<EventArgs> OnCurrentCO2Changed;
        public event EventHandler<EventArgs> OnDesiredCO2Changed;

        public int DesiredTemperature
        {
            get
            {
                return desiredTemperature;
            }
            set
            {
                // Any change to a setpoint or reading raises its event; in this class, only the
                // four-argument constructor wires handlers.
                SetField(ref desiredTemperature, value, () => DesiredTemperature);

                // The event fires after the field is set, so handlers read the new value.
                if (OnDesiredTemperatureChanged != null)
                    OnDesiredTemperatureChanged(this, new EventArgs());

            }
        }

        public int CurrentTemperature
        {
            get
            {
                return currentTemperature;
            }
            set
            {
                // The event below is raised whatever SetField reports, since its return value is
                // not used.
                SetField(ref currentTemperature, value, () => CurrentTemperature);

                if (OnCurrentTemperatureChanged != null)
                    OnCurrentTemperatureChanged(this, new EventArgs());
            }
        }

        public int DesiredCO2Concentration
        {
            get
            {
                return desiredCO2Concentration;
            }
            set
            {
                SetField(ref desiredCO2Concentration, value, () => DesiredCO2Concentration);

                if (OnDesiredCO2Changed != null)
                    OnDesiredCO2Changed(this, new EventArgs());

            }
        }

        public int CurrentCO2Concentration
        {
            get
            {
                return currentCO2Concentration;
            }
            set
            {
                // No range check here, so negative or zero concentrations are stored and announced
                // like any other value.
                SetField(ref currentCO2Concentration, value, () => CurrentCO2Concentration);

                if (OnCurrentCO2Changed != null)
                    OnCurrentCO2Changed(this, new EventArgs());
            }
        }

        /// <summary>
        /// Runs only the base constructor, so no handlers are attached and changes reach outside
        /// subscribers alone.
        /// </summary>
        public HVACSystem() : base() { }

        public HVACSystem(SupplyPriority priority) : base(priority) { }

        /// <summary>
        /// Assigns the backing fields directly, so no change events fire during construction.
        /// </summary>
        public HVACSystem(int _desiredTemperature, int _currentTemperature, int _currentCO2Concentration, int _desiredCO2Concentration)
        {
            // Parameters arrive as desired temperature, current temperature, current CO2, desired
            // CO2, so the CO2 pair is in the reverse order of the temperature pair; the base
            // parameterless constructor runs implicitly first.
            this.desiredTemperature = _desiredTemperature;
            this.desiredCO2Concentration = _desiredCO2Concentration;
            this.currentTemperature = _currentTemperature;
            this.currentCO2Concentration = _currentCO2Concentration;

            // CO2 reading and setpoint share one handler, as do both temperatures.
            OnCurrentCO2Changed += ConcentrationHandler;
            OnDesiredCO2Changed += ConcentrationHandler;

            // Sender is this instance and the arguments are empty for both events, so the shared
            // handler cannot tell a setpoint change from a reading change and must compare the
            // current property values.
            OnDesiredTemperatureChanged += TemperatureHandler;
            OnCurrentTemperatureChanged += TemperatureHandler;

        }

        public void StartVentilating()
        {
        }

        public void StopVentilating()
        {

        }

        public void StartHeating()
        {

        }

        public void StopHeating()
        {

        }

        public void StartCooling()
        {

        }

        public void StopCooling()
        {

        }

        private void ConcentrationHandler(object sender, EventArgs e)
        {
        }

        private void TemperatureHandler(object sender, EventArgs e)
        {

        }
    }
}
