/*
 * Keeps one shared table from short string keys to simulator dataref elements and writes float
 * values to them through an XPlaneConnector aimed at the local machine. Callers reach the single
 * instance through Instance, which builds it on first use. The private constructor fills the table
 * once, and SetDataRefValue then looks up a key and sends the value asynchronously. A key missing
 * from the table is ignored, so a misspelt key sends nothing and reports nothing.
 */
using System.Collections.Generic;
using XPlaneConnector;
using XPlaneConnector.DataRefs;

namespace RenneRia
{
    public class SetDataRefManager
    {
        /// <summary>
        /// Null until the first read of Instance; after that it holds the only instance for the
        /// life of the process.
        /// </summary>
        private static SetDataRefManager? _instance;
        /// <summary>
        /// Guards creation of _instance so that threads reading Instance at the same time still
        /// build only one manager.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// Filled once in the constructor and only read afterwards. The default comparer is used,
        /// so keys are case-sensitive: "knobTAS" matches but "KnobTAS" does not.
        /// </summary>
        private Dictionary<string, DataRefElement> _dataRefs;
        /// <summary>
        /// Created together with the manager, so every value sent goes out through this one
        /// connector to the loopback address and the given port.
        /// </summary>
        XPlaneConnector.XPlaneConnector connector = new XPlaneConnector.XPlaneConnector("127.0.0.1", 49000);

        /// <summary>
        /// Takes the lock on every read, not just the first, so each caller sees the instance that
        /// was fully built, including its filled table.
        /// </summary>
        public static SetDataRefManager Instance
        {
            get
            {
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        _instance = new SetDataRefManager();
                    }
                    return _instance;
                }
            }
        }

        /// <summary>
        /// Private, so Instance is the only way to get a manager, and the table is ready before any
        /// caller can send.
        /// </summary>
        private SetDataRefManager()
        {
            _dataRefs = new Dictionary<string, DataRefElement>();
            InitializeDataRefs();
        }

        /// <summary>
        /// Each Add fails with an exception if its key is already in the table. A duplicate key
        /// here therefore stops the constructor, and the first read of Instance fails with it.
        /// </summary>
        private void InitializeDataRefs()
        {
            _dataRefs.Add("ElevatorTrim", DataRefs.Cockpit2ControlsElevatorTrim);
            _dataRefs.Add("ParkingBrake", DataRefs.Cockpit2ControlsParkingBrakeRatio);
            _dataRefs.Add("Throttlelvl", DataRefs.Cockpit2EngineActuatorsThrottleRatioAll);
            _dataRefs.Add("Mixturelvl", DataRefs.Cockpit2EngineActuatorsMixtureRatioAll);
            _dataRefs.Add("ADFButton", DataRefs.Cockpit2RadiosActuatorsAudioSelectionAdf1);
            _dataRefs.Add("DMEButton", DataRefs.Cockpit2RadiosActuatorsAudioDmeEnabled);
            _dataRefs.Add("MKRButton", DataRefs.Cockpit2RadiosActuatorsAudioMarkerEnabled);
            _dataRefs.Add("ComSelection", DataRefs.Cockpit2RadiosActuatorsAudioComSelection);
            _dataRefs.Add("Com2", DataRefs.Cockpit2RadiosActuatorsAudioSelectionCom2);
            _dataRefs.Add("Com1", DataRefs.Cockpit2RadiosActuatorsAudioSelectionCom1);
            _dataRefs.Add("Nav1", DataRefs.Cockpit2RadiosActuatorsAudioSelectionNav1);
            _dataRefs.Add("Nav2", DataRefs.Cockpit2RadiosActuatorsAudioSelectionNav2);
            // Each element of an array dataref gets its own key, with the index written into the
            // path, so these four keys write four separate entries of the same array.
            _dataRefs.Add("SwBc", new DataRefElement { DataRef = "sim/cockpit2/switches/instrument_brightness_ratio[0]" });
            _dataRefs.Add("Avionics", new DataRefElement { DataRef = "sim/cockpit2/switches/instrument_brightness_ratio[1]" });
            _dataRefs.Add("Pedestal", new DataRefElement { DataRef = "sim/cockpit2/switches/instrument_brightness_ratio[2]" });
            _dataRefs.Add("STBY", new DataRefElement { DataRef = "sim/cockpit2/switches/instrument_brightness_ratio[3]" });
            _dataRefs.Add("RudderHead", DataRefs.Cockpit2ControlsYokeHeadingRatio);
            _dataRefs.Add("RudderLeft", DataRefs.Cockpit2ControlsLeftBrakeRatio);
            _dataRefs.Add("RudderRight", DataRefs.Cockpit2ControlsRightBrakeRatio);
            _dataRefs.Add("FuelSelector", DataRefs.CockpitEngineFuelTankSelector);
            _dataRefs.Add("OverrideToe", DataRefs.OperationOverrideOverrideToeBrakes);
            _dataRefs.Add("OverrideGear", DataRefs.OperationOverrideOverrideGearbrake);
            _dataRefs.Add("OverrideHeading", DataRefs.OperationOverrideOverrideJoystickHeading);
            _dataRefs.Add("YokePitch", DataRefs.Cockpit2ControlsYokePitchRatio);
            _dataRefs.Add("YokeRoll", DataRefs.Cockpit2ControlsYokeRollRatio);
            _dataRefs.Add("FlapsRatio", DataRefs.Cockpit2ControlsFlapRatio);
            // Entries like this one are built from a path string rather than taken from the
            // library's DataRefs members. The path must be typed exactly, because it is passed on
            // as written.
            _dataRefs.Add("knobTAS", new DataRefElement { DataRef = "laminar/c172/knob_TAS" });
            _dataRefs.Add("Failure_FuelPump", DataRefs.OperationFailuresRelEleFuepmp0);
            _dataRefs.Add("Failure_LandingLights", DataRefs.OperationFailuresRelLitesLand);
            _dataRefs.Add("Failure_BeaconLights", DataRefs.OperationFailuresRelLitesBeac);
            _dataRefs.Add("Failure_NavLights", DataRefs.OperationFailuresRelLitesNav);
            _dataRefs.Add("Failure_TaxiLights", DataRefs.OperationFailuresRelLitesTaxi);
            _dataRefs.Add("Failure_StrobeLights", DataRefs.OperationFailuresRelLitesStrobe);
            _dataRefs.Add("Failure_PFD", DataRefs.OperationFailuresRelGPfd);
            _dataRefs.Add("Failure_PFD2", DataRefs.OperationFailuresRelGPfd2);
            _dataRefs.Add("Failure_MFD", DataRefs.OperationFailuresRelGMfd);
            _dataRefs.Add("Failure_FIS", DataRefs.OperationFailuresRelEfis1);
            _dataRefs.Add("Failure_COMM1", DataRefs.OperationFailuresRelCom1);
            _dataRefs.Add("Failure_COMM2", DataRefs.OperationFailuresRelCom2);
            _dataRefs.Add("Failure_PitotHeat", DataRefs.OperationFailuresRelIcePitotHeat1);
            _dataRefs.Add("Failure_Flaps", DataRefs.OperationFailuresRelFlapAct);
            _dataRefs.Add("Failure_XPNDR", DataRefs.OperationFailuresRelXpndr);
            _dataRefs.Add("Failure_AltField", DataRefs.OperationFailuresRelGenera0);
            _dataRefs.Add("Failure_FloodLights", DataRefs.OperationFailuresRelClights);
            _dataRefs.Add("Failure_Nav2", DataRefs.OperationFailuresRelNav2);
            _dataRefs.Add("Failure_STDBY_BATT", DataRefs.OperationFailuresRelBatter0);
            _dataRefs.Add("Failure_STDBY_IND_LTS", DataRefs.OperationFailuresRelLitesIns);
            _dataRefs.Add("Failure_AHRS", DataRefs.OperationFailuresRelGArthorz);
            _dataRefs.Add("Failure_ADC", DataRefs.OperationFailuresRelAdcComp);
            _dataRefs.Add("Failure_NAV1ENG", DataRefs.OperationFailuresRelNav1);
            _dataRefs.Add("Failure_ADF", DataRefs.OperationFailuresRelAdf1);
            _dataRefs.Add("Failure_AHRS2", new DataRefElement { DataRef = "sim/operation/failures/rel_g_arthorz_2" });
            _dataRefs.Add("Failure_ADC2", new DataRefElement { DataRef = "sim/operation/failures/rel_adc_comp_2" });
            // The "Override_Heading" key, with an underscore, goes to this path, while
            // "OverrideHeading" and "OverrideJoystick" point to other elements; callers must use
            // the exact key for the dataref they mean.
            _dataRefs.Add("Override_Heading", new DataRefElement { DataRef = "sim/operation/override/override_planepath[0]" });
            _dataRefs.Add("Compass_Heading", DataRefs.CockpitMiscCompassIndicated);
            _dataRefs.Add("IgnitionKey", new DataRefElement { DataRef = "sim/cockpit2/engine/actuators/ignition_key[0]" });
            _dataRefs.Add("AtlStatic", new DataRefElement { DataRef = "sim/cockpit2/switches/alternate_static_air_ratio" });
            _dataRefs.Add("CutOff", new DataRefElement { DataRef = "laminar/c172/fuel/fuel_cutoff_selector" });
            _dataRefs.Add("PauseGame", new DataRefElement { DataRef = "sim/operation/pause_toggle" });
            _dataRefs.Add("ADPVolume", new DataRefElement { DataRef = "sim/operation/sound/radio_volume_ratio" });
            _dataRefs.Add("OverrideJoystick", new DataRefElement { DataRef = "sim/operation/override/override_joystick_heading" });
            _dataRefs.Add("AutoPilotFailure", new DataRefElement { DataRef = "sim/operation/failures/rel_autopilot" });
            _dataRefs.Add("StallWarning", new DataRefElement { DataRef = "sim/operation/failures/rel_stall_warn" });
            _dataRefs.Add("HDG", new DataRefElement { DataRef = "sim/cockpit/autopilot/heading_mag" });
            _dataRefs.Add("ElecBus1", new DataRefElement { DataRef = "sim/operation/failures/rel_esys" });
            _dataRefs.Add("ElecBus2", new DataRefElement { DataRef = "sim/operation/failures/rel_esys2" });
            _dataRefs.Add("location1", new DataRefElement { DataRef = "sim/flightmodel/position/local_x" });
            _dataRefs.Add("location2", new DataRefElement { DataRef = "sim/flightmodel/position/local_y" });
            _dataRefs.Add("location3", new DataRefElement { DataRef = "sim/flightmodel/position/local_z" });
            _dataRefs.Add("location4", new DataRefElement { DataRef = "sim/cockpit2/tcas/targets/position/vx" });
            _dataRefs.Add("location5", new DataRefElement { DataRef = "sim/cockpit2/tcas/targets/position/vy" });
            _dataRefs.Add("location6", new DataRefElement { DataRef = "sim/cockpit2/tcas/targets/position/vz" });
            _dataRefs.Add("Longitude", new DataRefElement { DataRef = "sim/flightmodel/position/longitude" });
            _dataRefs.Add("Latitude", new DataRefElement { DataRef = "sim/flightmodel/position/latitude" });
            _dataRefs.Add("PsiPosition", DataRefs.FlightmodelPositionPsi);
            _dataRefs.Add("PhiPosition", DataRefs.FlightmodelPositionPhi);
            _dataRefs.Add("ThetaPosition", DataRefs.FlightmodelPositionTheta);
            _dataRefs.Add("HobbsValue", DataRefs.TimeHobbsTime);
            _dataRefs.Add("Weather", DataRefs.WeatherPreset);
            _dataRefs.Add("Com1freq", new DataRefElement { DataRef = "sim/cockpit/radios/com1_freq_hz" });
            _dataRefs.Add("Com1stdby", new DataRefElement { DataRef = "sim/cockpit/radios/com1_stdby_freq_hz" });
            _dataRefs.Add("Com2freq", new DataRefElement { DataRef = "sim/cockpit/radios/com2_freq_hz" });
            _dataRefs.Add("Com2stdby", new DataRefElement { DataRef = "sim/cockpit/radios/com2_stdby_freq_hz" });
        }

        /// <summary>
        /// Worked example: SetDataRefValue("knobTAS", 0.5f) finds the element for
        /// laminar/c172/knob_TAS and sends 0.5 through the connector, while
        /// SetDataRefValue("KnobTAS", 0.5f) matches no key and returns without sending. Being async
        /// void, it hands the caller no task, so the caller carries on before the send has
        /// finished.
        /// </summary>
        public async void SetDataRefValue(string dataRefKey, float value)
        {
            // The lookup is the only check on the key; the value itself is passed on unchanged,
            // with no range check.
            if (_dataRefs.ContainsKey(dataRefKey))
            {
                // Awaits the connector's send, so the rest of the method runs only after the send
                // completes.
                await connector.SetDataRefValueAsync(_dataRefs[dataRefKey], value);
            }
        }
    }
}
