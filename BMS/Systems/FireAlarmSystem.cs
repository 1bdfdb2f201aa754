/*
 * Tracks a smoke reading against an alarm threshold. Any accepted write to either rate raises an
 * event, and both constructors hook those events to AlarmHandler. When smoke exceeds the
 * threshold, AlarmHandler starts the system, stops every related system and (re)creates a
 * one-second timer. Each tick of that timer, AlarmStopped lowers smoke by each ventilator's power.
 * Once smoke drops below the threshold, it halts the timer and switches off the non-sensor
 * devices. The timer is not serialized.
 */
using BMS.Abstract;
using BMS.Devices;
using BMS.Enum;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace BMS.Systems
{
    [Serializable]
    public class FireAlarmSystem : ConsumerBuildingSystem
    {
        /// <summary>
        /// These defaults put a new instance at 600 smoke under a 1000 threshold, so it starts out
        /// of alarm.
        /// </summary>
        private int alarmSmokeRate = 1000;
        private int currentSmokeRate = 600;
        public event EventHandler<EventArgs> OnCurrentSmokeRateChanged;
        public event EventHandler<EventArgs> OnAlarmSmokeRateChanged;

        public List<BuildingSystem> RelatedSystems { get; set; }

        public int AlarmSmokeRate
        {
            get
            {
                return alarmSmokeRate;
            }
            set
            {
                // A negative value is dropped silently, and no event is raised.
                if (value < 0)
                    return;

                SetField(ref alarmSmokeRate, value, () => AlarmSmokeRate);
                if (OnAlarmSmokeRateChanged != null)
                {
                    OnAlarmSmokeRateChanged(this, new EventArgs());
                }

            }
        }

        public int CurrentSmokeRate
        {
            get
            {
                return currentSmokeRate;
            }
            set
            {
                if (value < 0)
                    return;
                SetField(ref currentSmokeRate, value, () => CurrentSmokeRate);
                if (OnCurrentSmokeRateChanged != null)
                    OnCurrentSmokeRateChanged(this, new EventArgs());
            }
        }

        [NonSerialized]
        private Timer timer;

        public FireAlarmSystem() : base()
        {
            RelatedSystems = new List<BuildingSystem>();
            // Both subscriptions re-run the alarm check with a period of 10 after any accepted
            // write to either rate.
            OnAlarmSmokeRateChanged += FireAlarmSystem_OnAlarmSmokeRateChanged;
            OnCurrentSmokeRateChanged += FireAlarmSystem_OnCurrentSmokeRateChanged;
        }

        public FireAlarmSystem(SupplyPriority priority) : base(priority)
        {
            RelatedSystems = new List<BuildingSystem>();
            OnAlarmSmokeRateChanged += FireAlarmSystem_OnAlarmSmokeRateChanged;
            OnCurrentSmokeRateChanged += FireAlarmSystem_OnCurrentSmokeRateChanged;
        }

        private void FireAlarmSystem_OnCurrentSmokeRateChanged(object sender, EventArgs e)
        {
            AlarmHandler(10);
        }

        private void FireAlarmSystem_OnAlarmSmokeRateChanged(object sender, EventArgs e)
        {
            AlarmHandler(10);
        }

        public void AlarmHandler(int period)
        {
            // The start test is strictly greater, while AlarmStopped keeps venting on equality, so
            // an exact match neither starts a new alarm nor ends a running one.
            if (CurrentSmokeRate > AlarmSmokeRate)
            {
                TriggerAlarm(period);
                SprayWater(period);
                Start();
                // Polls every second, first tick after one second; each trigger replaces the field
                // with a new timer and disposes the one before.
                timer?.Dispose();
                timer = new Timer(new TimerCallback(AlarmStopped), null, 1000, 1000);
                // Related systems are only stopped here; nothing in this class starts them again.
                foreach (var system in RelatedSystems)
                    system.Stop();
            }
        }

        public override void Stop()
        {
            // Because the test compares exact types, a subclass of Sensor is disabled as well.
            foreach (var device in Devices.Where(x => x.GetType() != typeof(Sensor)))
            {
                device.SwitchEnabled = false;
            }
        }

        private void SprayWater(int seconds)
        {
        }

        private void TriggerAlarm(int seconds)
        {
        }

        /// <summary>
        /// Example: threshold 1000, smoke 1100 and one ventilator of power 60 give 1040 and then
        /// 980 on the first two ticks; the third tick takes the else branch and shuts down.
        /// </summary>
        private void AlarmStopped(object state)
        {
            if (CurrentSmokeRate >= AlarmSmokeRate)
            {
                // Unsubscribes so that lowering smoke here does not re-enter the alarm check on
                // each step, and subscribes again after, whoever else listens.
                if (OnCurrentSmokeRateChanged != null)
                    OnCurrentSmokeRateChanged -= FireAlarmSystem_OnCurrentSmokeRateChanged;
                foreach (var ventilator in Devices.OfType<Ventilator>())
                {
                    // Power is truncated to int, and a write that would go below zero is rejected
                    // by the setter, leaving the reading unchanged.
                    CurrentSmokeRate -= (int)ventilator.Power;
                }
                OnCurrentSmokeRateChanged += FireAlarmSystem_OnCurrentSmokeRateChanged;
            }
            else
            {
                // The timer is halted but not disposed; the next trigger disposes it.
                timer.Change(-1, -1);
                Stop();
            }
        }
    }
}
