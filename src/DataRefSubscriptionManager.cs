/*
 * Holds one shared subscription to each simulator value the instruments read. For every value, the
 * connector callback stores the latest reading under a string key and raises the matching public
 * event. Instance creates the object lazily under a lock, and constructing it performs all the
 * Subscribe calls, so the first access starts the data flow. The Retrigger methods replay cached
 * readings to current handlers so a newly shown gauge can draw without waiting for fresh data.
 * ResetSubscriptions drops every handler and cached value and subscribes again.
 */
using System;
using System.Collections.Generic;
using XPlaneConnector;
using XPlaneConnector.DataRefs;

namespace RenneRia
{
    public class DataRefSubscriptionManager
    {
        /// <summary>
        /// Created on the first read of Instance and kept for the life of the process.
        /// </summary>
        private static DataRefSubscriptionManager _instance;

        public static DataRefSubscriptionManager Instance
        {
            get
            {
                // Every read takes the lock, even after creation. _lock is a static field
                // initialised before any static member is used, so it is non-null here despite
                // being declared at the end of the class.
                lock (_lock) // Ensure thread safety
                {
                    if (_instance == null)
                    {
                        _instance = new DataRefSubscriptionManager();
                    }
                    return _instance;
                }
            }
        }
        /// <summary>
        /// Latest reading per dataref, keyed by the same string as the event it feeds. Written by
        /// connector callbacks and read by the Retrigger methods; a key that was never written
        /// reads as 0.
        /// </summary>
        private readonly Dictionary<string, float> _lastValues = new();

        // Private constructor to prevent multiple instances
        private DataRefSubscriptionManager()
        {
            // Subscribing from the constructor ties the start of all data delivery to the first
            // Instance access.
            SubscribeToAllDataRefs();
        }

        ///
        /// AirSpeed Trigger
        /// 
        
        #region AirspeedTrigger

        public event Action<float> Airspeed;
        public event Action<float> TrueAirspeed;
        /// <summary>
        /// Fed by the laminar/c172/knob_TAS dataref, not by an airspeed gauge dataref like
        /// TrueAirspeed.
        /// </summary>
        public event Action<float> TAS;

        #endregion

        /// 
        /// Attitude Indicator Trigger - G1000
        /// 

        #region AttitudeIndicatorTrigger

        public event Action<float> Pitch;
        public event Action<float> Roll;
        public event Action<float> AHAdjust;
        /// <summary>
        /// Fed by ENGN_running[0]. It is replayed by both RetriggerAttitudeIndicator and
        /// RetriggerDirectionalGyro, so its handlers may run once from each.
        /// </summary>
        public event Action<float> Engine;

        #endregion

        /// 
        /// Altimeter Trigger
        /// 
        
        #region AltimeterTrigger

        public event Action<float> Altimeter;
        public event Action<float> Altimeter2;
        public event Action<float> Barometer;
        public event Action<float> Barometer2;
        #endregion

        /// 
        /// Turn and Slip Indicator Trigger
        /// 
        
        #region TurnAndSlipIndicatorTrigger

        public event Action<float> TurnRate;
        public event Action<float> SlipDeg;
        public event Action<float> Battery;

        #endregion

        /// 
        /// Directional Gyro Trigger
        /// 

        #region DirectionalGyroTrigger

        public event Action<float> Heading;
        public event Action<float> Gyro;

        #endregion

        /// 
        /// Variometer Trigger
        /// 

        #region VariometerTrigger

        public event Action<float> VSI;

        #endregion

        /// 
        /// Brightness
        /// 

        #region Brightness

        public event Action<float> Brightness;
        #endregion

        /// 
        /// Vacuum
        /// 

        #region Vacuum

        public event Action<float> Vacuum;

        #endregion

        /// <summary>
        /// Each callback ignores the element argument. It caches the value before raising the
        /// event, so a handler that calls a Retrigger method sees the new reading. With no handlers
        /// attached, the value is still cached.
        /// </summary>
        private void SubscribeToAllDataRefs()
        {

            // Airspeed
            XPC.Instance.Connector.Subscribe(
                DataRefs.Cockpit2GaugesIndicatorsAirspeedKtsPilot,
                100000,
                (element, value) =>
                {
                    // The second Subscribe argument is 100000 for every dataref except Roll, which
                    // passes 1000000.
                    _lastValues["Airspeed"] = value;
                    Airspeed?.Invoke(value);
                }
            );

            //TrueAirSpeed
            XPC.Instance.Connector.Subscribe(
                DataRefs.Cockpit2GaugesIndicatorsTrueAirspeedKtsPilot,
                100000,
                (element, value) =>
                {
                    _lastValues["TrueAirspeed"] = value;
                    TrueAirspeed?.Invoke(value);
                }
            );

            ///
            /// TAS Knob value
            ///

            XPC.Instance.Connector.Subscribe(
                new DataRefElement
                {
                    DataRef = "laminar/c172/knob_TAS"
                },
                100000,
                (element, value) =>
                {
                    // TAS, Engine and Brightness are subscribed by raw dataref path through a new
                    // DataRefElement rather than a predefined DataRefs entry.
                    _lastValues["TAS"] = value;
                    TAS?.Invoke(value);
                }
            );

            //Roll 1000000 [IN ATTITUDE INDICATOR]
            XPC.Instance.Connector.Subscribe(
                DataRefs.Cockpit2GaugesIndicatorsRollVacuumDegPilot,
                1000000,
                (element, value) =>
                {
                    // The only subscription passing 1000000 as the second argument.
                    _lastValues["Roll"] = value;
                    Roll?.Invoke(value);
                }
            );

            //Pitch
            XPC.Instance.Connector.Subscribe(
                DataRefs.Cockpit2GaugesIndicatorsPitchVacuumDegPilot,
                100000,
                (element, value) =>
                {
                    _lastValues["Pitch"] = value;
                    Pitch?.Invoke(value);
                }
            );

            //AHAdjust
            XPC.Instance.Connector.Subscribe(
                DataRefs.CockpitMiscAhAdjust,
                100000,
                (element, value) =>
                {
                    _lastValues["AHAdjust"] = value;
                    AHAdjust?.Invoke(value);
                }
            );

            //Engine
            XPC.Instance.Connector.Subscribe(
                new DataRefElement
                {
                    DataRef = "sim/flightmodel/engine/ENGN_running[0]"
                },
                100000,
                (element, value) =>
                {
                    // Only index [0] of the engine running array is read.
                    _lastValues["Engine"] = value;
                    Engine?.Invoke(value);
                }
            );

            //Altimeter
            XPC.Instance.Connector.Subscribe(
                DataRefs.FlightmodelMiscHInd,
                100000,
                (element, value) =>
                {
                    _lastValues["Altimeter"] = value;
                    Altimeter?.Invoke(value);
                }
            );

            //Altimeter2
            XPC.Instance.Connector.Subscribe(
                DataRefs.FlightmodelMiscHIndCopilot,
                100000,
                (element, value) =>
                {
                    _lastValues["Altimeter2"] = value;
                    Altimeter2?.Invoke(value);
                }
            );

            //Barometer
            XPC.Instance.Connector.Subscribe(
                DataRefs.CockpitMiscBarometerSetting,
                100000,
                (element, value) =>
                {
                    _lastValues["Barometer"] = value;
                    Barometer?.Invoke(value);
                }
            );

            //Barometer2
            XPC.Instance.Connector.Subscribe(
                DataRefs.CockpitMiscBarometerSetting2,
                100000,
                (element, value) =>
                {
                    _lastValues["Barometer2"] = value;
                    Barometer2?.Invoke(value);
                }
            );

            //TurnRate
            XPC.Instance.Connector.Subscribe(
                DataRefs.FlightmodelMiscTurnrateRoll,
                100000,
                (element, value) =>
                {
                    _lastValues["TurnRate"] = value;
                    TurnRate?.Invoke(value);
                }
            );

            //SlipDeg
            XPC.Instance.Connector.Subscribe(
                DataRefs.Cockpit2GaugesIndicatorsSlipDeg,
                100000,
                (element, value) =>
                {
                    _lastValues["SlipDeg"] = value;
                    SlipDeg?.Invoke(value);
                }
            );

            //Battery
            XPC.Instance.Connector.Subscribe(
                DataRefs.CockpitElectricalBatteryOn,
                100000,
                (element, value) =>
                {
                    _lastValues["Battery"] = value;
                    Battery?.Invoke(value);
                }
            );

            //Gyro
            XPC.Instance.Connector.Subscribe(
                DataRefs.Cockpit2GaugesIndicatorsHeadingVacuumDegMagPilot,
                100000,
                (element, value) =>
                {
                    // Gyro comes from the vacuum-driven magnetic heading gauge, while Heading
                    // below comes from the autopilot heading setting.
                    _lastValues["Gyro"] = value;
                    Gyro?.Invoke(value);
                }
            );

            //Heading
            XPC.Instance.Connector.Subscribe(
                DataRefs.CockpitAutopilotHeadingMag,
                100000,
                (element, value) =>
                {
                    _lastValues["Heading"] = value;
                    Heading?.Invoke(value);
                }
            );

            //VSI
            XPC.Instance.Connector.Subscribe(
                DataRefs.Cockpit2GaugesIndicatorsVviFpmPilot,
                100000,
                (element, value) =>
                {
                    _lastValues["VSI"] = value;
                    VSI?.Invoke(value);
                }
            );

            //Brightness
            XPC.Instance.Connector.Subscribe(
                new DataRefElement
                {
                    DataRef = "sim/cockpit2/electrical/instrument_brightness_ratio_manual[3]"
                },
                100000,
                (element, value) =>
                {
                    // Only index [3] of the manual instrument brightness array is read.
                    _lastValues["Brightness"] = value;
                    Brightness?.Invoke(value);
                }
            );

            //Vacuum
            XPC.Instance.Connector.Subscribe(
                DataRefs.OperationFailuresRelVacuum,
                100000,
                (element, value) =>
                {
                    _lastValues["Vacuum"] = value;
                    Vacuum?.Invoke(value);
                }
            );
        }

        // Method to reset subscriptions
        public void ResetSubscriptions()
        {
            // Inside the declaring class, assigning null to a field-like event removes every
            // handler. Instruments that attached earlier stop receiving values until they
            // subscribe again.
            Airspeed = null;
            TrueAirspeed = null;
            TAS = null;
            Pitch = null;
            Roll = null;
            AHAdjust = null;
            Engine = null;
            Altimeter = null;
            Altimeter2 = null;
            Barometer = null;
            Barometer2 = null;
            TurnRate = null;
            SlipDeg = null;
            Battery = null;
            Heading = null;
            Gyro = null;
            VSI = null;
            Brightness = null;
            Vacuum = null;
            // After clearing, every Retrigger call sends 0 until the connector delivers new
            // readings.
            _lastValues.Clear();

            // Calls Subscribe again for every dataref, with the same callbacks that write to the
            // now-empty cache.
            SubscribeToAllDataRefs();
        }

        ///
        /// Provide the last stored dataref values to trigger events without waiting for new data.
        ///

        #region RetriggerMethods
        public void RetriggerAirspeed()
        {
            // GetValueOrDefault sends 0f for any value not yet received. For example, calling this
            // before the first airspeed update gives handlers 0 rather than skipping them.
            Airspeed?.Invoke(_lastValues.GetValueOrDefault("Airspeed", 0f));
            TrueAirspeed?.Invoke(_lastValues.GetValueOrDefault("TrueAirspeed", 0f));
            TAS?.Invoke(_lastValues.GetValueOrDefault("TAS", 0f));
        }

        public void RetriggerAttitudeIndicator()
        {
            // Replays in the order roll, pitch, AH adjust, engine, vacuum; handlers see pitch
            // after roll.
            Roll?.Invoke(_lastValues.GetValueOrDefault("Roll", 0f));
            Pitch?.Invoke(_lastValues.GetValueOrDefault("Pitch", 0f));
            AHAdjust?.Invoke(_lastValues.GetValueOrDefault("AHAdjust", 0f));
            Engine?.Invoke(_lastValues.GetValueOrDefault("Engine", 0f));
            Vacuum?.Invoke(_lastValues.GetValueOrDefault("Vacuum", 0f));
        }

        public void RetriggerAltimeter()
        {
            Altimeter?.Invoke(_lastValues.GetValueOrDefault("Altimeter", 0f));
            Altimeter2?.Invoke(_lastValues.GetValueOrDefault("Altimeter2", 0f));
            Barometer?.Invoke(_lastValues.GetValueOrDefault("Barometer", 0f));
            Barometer2?.Invoke(_lastValues.GetValueOrDefault("Barometer2", 0f));
        }

        public void RetriggerTurnAndSlip()
        {
            TurnRate?.Invoke(_lastValues.GetValueOrDefault("TurnRate", 0f));
            SlipDeg?.Invoke(_lastValues.GetValueOrDefault("SlipDeg", 0f));
            Battery?.Invoke(_lastValues.GetValueOrDefault("Battery", 0f));
        }
        public void RetriggerDirectionalGyro()
        {
            Gyro?.Invoke(_lastValues.GetValueOrDefault("Gyro", 0f));
            Heading?.Invoke(_lastValues.GetValueOrDefault("Heading", 0f));
            // Engine is included here as well as in RetriggerAttitudeIndicator.
            Engine?.Invoke(_lastValues.GetValueOrDefault("Engine", 0f));
        }

        public void RetriggerVariometer()
        {
            VSI?.Invoke(_lastValues.GetValueOrDefault("VSI", 0f));
        }

        public void RetriggerBrightness()
        {
            Brightness?.Invoke(_lastValues.GetValueOrDefault("Brightness", 0f));
        }
        #endregion

        /// <summary>
        /// Guards only the creation check in Instance; the events and _lastValues are not accessed
        /// under it.
        /// </summary>
        private static readonly object _lock = new();
    }
}
