/*
 * Base for a building system that holds a collection of devices and a priority, and keeps two
 * power sums in step with that collection. TotalPower adds every device's Power, and ActivePower
 * adds Power only for devices whose Enabled is true. Init hooks the collection's add/remove event
 * and its item-property event to the refresh methods. It runs from the constructor and again after
 * deserialization. Start and Stop set SwitchEnabled on every device.
 */
using System;
using System.Collections.Specialized;
using System.Runtime.Serialization;
using InterfaceLibrary.Collections;
using InterfaceLibrary.Collections.EventArguments;
using InterfaceLibrary.PropertyNotifications.Abstract;

namespace BMS.Abstract
{
    [Serializable]
    public abstract class BuildingSystem : PropertyChangedClass
    {
        private ObservablePropertyCollection<Device> _devices;
        private int priority;
        private double totalPower;
        private double activePower;

        /// <summary>
        /// Runs Init once a deserialized instance is restored, so the event handlers are attached
        /// and the totals recomputed just as after construction.
        /// </summary>
        [OnDeserialized]
        private void AssignHandlers(StreamingContext context)
        {
            Init();
        }

        public ObservablePropertyCollection<Device> Devices
        {
            get
            {
                return _devices;
            }
            set
            {
                SetField(ref _devices, value, () => Devices);
            }
        }

        public int Priority
        {
            get
            {
                return priority;
            }
            set
            {
                SetField(ref priority, value, () => Priority);
            }
        }

        public double TotalPower
        {
            get
            {
                return totalPower;
            }
            set
            {
                SetField(ref totalPower, value, () => TotalPower);
            }
        }

        public double ActivePower
        {
            get
            {
                return activePower;
            }
            set
            {
                SetField(ref activePower, value, () => ActivePower);
            }
        }

        public BuildingSystem()
        {
            Init();
        }

        /// <summary>
        /// When the constructor runs, Devices is null, so an empty collection is created. After
        /// deserialization the restored collection is kept.
        /// </summary>
        private void Init()
        {
            if (Devices == null) Devices = new ObservablePropertyCollection<Device>();
            Devices.CollectionChanged += new NotifyCollectionChangedEventHandler(Devices_CollectionChanged);
            Devices.OnItemPropertyChanged += Devices_OnItemPropertyChanged;
            // An empty collection leaves both totals at their default of 0. For example, a device
            // of Power 10 that is enabled plus one of Power 5 that is not gives TotalPower 15 and
            // ActivePower 10.
            if (Devices.Count > 0)
            {
                RefreshTotalPower();
                RefreshActivePower();
            }
        }

        /// <summary>
        /// Both totals follow a device being added or removed.
        /// </summary>
        protected void Devices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RefreshTotalPower();
            RefreshActivePower();
        }

        /// <summary>
        /// ActivePower follows a device being enabled, switched or given another power; TotalPower
        /// follows its power.
        /// </summary>
        private void Devices_OnItemPropertyChanged(object sender, ItemPropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Device.Power)) RefreshTotalPower();
            if (e.PropertyName == nameof(Device.Enabled) || e.PropertyName == nameof(Device.SwitchEnabled) || e.PropertyName == nameof(Device.Power))
                RefreshActivePower();
        }

        /// <summary>
        /// отключить систему
        /// </summary>
        public virtual void Stop()
        {
            // Sets SwitchEnabled on every device; ActivePower follows each change.
            foreach (Device device in Devices) device.SwitchEnabled = false;
        }

        /// <summary>
        /// включить систему
        /// </summary>
        public virtual void Start()
        {
            // Each assignment can trigger a recompute through the item-property handler. That
            // recompute sums by Enabled, not by SwitchEnabled.
            foreach (Device device in Devices) device.SwitchEnabled = true;
        }

        /// <summary>
        /// вычислить активную мощность системы
        /// </summary>
        public virtual void RefreshActivePower()
        {
            // An empty collection gives 0. Disabled devices add nothing, even though their Power
            // still counts in TotalPower.
            double power = 0;
            foreach (Device device in Devices)
            {
                if (device.Enabled) power += device.Power;
            }
            ActivePower = power;
        }

        /// <summary>
        /// вычислить общую мощность системы (включая выключенные приборы)
        /// </summary>
        public void RefreshTotalPower()
        {
            double power = 0;
            foreach (Device device in Devices)
            {
                power += device.Power;
            }
            TotalPower = power;
        }
    }
}
