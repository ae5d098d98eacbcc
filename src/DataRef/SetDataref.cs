/*
 * Mirrors cockpit controls between the simulator and CommandBridge through a fixed table of named
 * dataref elements. SetDataRefs subscribes every element through one connector to the local
 * simulator on port 49000. Each update is cached in values and forwarded to
 * CommandBridge.SetDataref under the entry's enumeration slot. SetDataRefValue writes a value back
 * by name, and UnSetDataRefs removes the subscriptions and stops the connector.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using XPlaneConnector;
using XPlaneConnector.DataRefs;

namespace RenneRia.DataRef;

public class SetDataref
{
    /// <summary>
    /// The one connector through which subscriptions, writes and Stop all go, aimed at port 49000
    /// on the local machine.
    /// </summary>
    private XPlaneConnector.XPlaneConnector connector = new XPlaneConnector.XPlaneConnector("127.0.0.1", 49000);
    private int count;
    /// <summary>
    /// Holds the latest value for each slot. The 74 dictionary entries use slots 0 to 73, which fit
    /// within its 87 entries.
    /// </summary>
    private float[] values = new float[87];
    /// <summary>
    /// Holds the slot of the most recent callback. It is shared by every callback and overwritten
    /// on each update.
    /// </summary>
    private int index;

    /// <summary>
    /// The keys are the names that SetDataRefValue accepts, and the entry order fixes the slot
    /// numbers sent to CommandBridge, so inserting or reordering entries shifts every later slot.
    /// OverrideHeading and OverrideJoystick map to the same element, so both names write the same
    /// dataref and that element is subscribed twice.
    /// </summary>
    private readonly Dictionary<string, DataRefElement> DefaultFrequencyDatarefs = new()
    {
        { "ElevatorTrim", DataRefs.Cockpit2ControlsElevatorTrim },
        { "TotalPitchRatio", DataRefs.Cockpit2ControlsTotalPitchRatio },
        { "TotalRollRatio", DataRefs.Cockpit2ControlsTotalRollRatio },
        { "ParkingBrake", DataRefs.Cockpit2ControlsParkingBrakeRatio },
        { "RudderHead", DataRefs.Cockpit2ControlsYokeHeadingRatio },
        { "RudderLeft", DataRefs.Cockpit2ControlsLeftBrakeRatio },
        { "RudderRight", DataRefs.Cockpit2ControlsRightBrakeRatio },
        { "Throttlelvl", DataRefs.Cockpit2EngineActuatorsThrottleRatioAll },
        { "Mixturelvl", DataRefs.Cockpit2EngineActuatorsMixtureRatioAll },
        { "FuelSelector", DataRefs.CockpitEngineFuelTankSelector },
        { "IgnitionKey", DataRefs.Cockpit2EngineActuatorsIgnitionKey1 },
        { "CutOff", DataRefs.FuelCutoff },
        { "ADFButton", DataRefs.Cockpit2RadiosActuatorsAudioSelectionAdf1 },
        { "DMEButton", DataRefs.Cockpit2RadiosActuatorsAudioDmeEnabled },
        { "MKRButton", DataRefs.Cockpit2RadiosActuatorsAudioMarkerEnabled },
        { "ComSelection", DataRefs.Cockpit2RadiosActuatorsAudioComSelection },
        { "Com1", DataRefs.Cockpit2RadiosActuatorsAudioSelectionCom1 },
        { "Com2", DataRefs.Cockpit2RadiosActuatorsAudioSelectionCom2 },
        { "Nav1", DataRefs.Cockpit2RadiosActuatorsAudioSelectionNav1 },
        { "Nav2", DataRefs.Cockpit2RadiosActuatorsAudioSelectionNav2 },
        { "ADPVolume", DataRefs.OperationSoundRadioVolumeRatio },
        { "SwBc", DataRefs.Cockpit2SwitchesInstrumentBrightnessRatio1 }, //GlareShield
        { "Avionics", DataRefs.Cockpit2SwitchesInstrumentBrightnessRatio2 }, //Avionics
        { "Pedestal", DataRefs.Cockpit2SwitchesInstrumentBrightnessRatio3 }, //Pedestal
        { "STBY", DataRefs.Cockpit2SwitchesInstrumentBrightnessRatio4 }, //StbyInstruments
        { "YokePitch", DataRefs.Cockpit2ControlsYokePitchRatio },
        { "YokeRoll", DataRefs.Cockpit2ControlsYokeRollRatio },
        { "FlapsRatio", DataRefs.Cockpit2ControlsFlapRatio },
        { "Failure_FuelPump", DataRefs.OperationFailuresRelEleFuepmp0 },
        { "Failure_LandingLights", DataRefs.OperationFailuresRelLitesLand },
        { "Failure_BeaconLights", DataRefs.OperationFailuresRelLitesBeac },
        { "Failure_NavLights", DataRefs.OperationFailuresRelLitesNav },
        { "Failure_TaxiLights", DataRefs.OperationFailuresRelLitesTaxi },
        { "Failure_StrobeLights", DataRefs.OperationFailuresRelLitesStrobe },
        { "Failure_PFD", DataRefs.OperationFailuresRelGPfd },
        { "Failure_PFD2", DataRefs.OperationFailuresRelGPfd2 },
        { "Failure_MFD", DataRefs.OperationFailuresRelGMfd },
        { "Failure_FIS", DataRefs.OperationFailuresRelEfis1 },
        { "Failure_COMM1", DataRefs.OperationFailuresRelCom1 },
        { "Failure_COMM2", DataRefs.OperationFailuresRelCom2 },
        { "Failure_PitotHeat", DataRefs.OperationFailuresRelIcePitotHeat1 },
        { "Failure_Flaps", DataRefs.OperationFailuresRelFlapAct },
        { "Failure_XPNDR", DataRefs.OperationFailuresRelXpndr },
        { "Failure_AltField", DataRefs.OperationFailuresRelGenera0 },
        { "Failure_FloodLights", DataRefs.OperationFailuresRelClights },
        { "Failure_NAV2", DataRefs.OperationFailuresRelNav2 },
        { "Failure_STDBY_BATT", DataRefs.OperationFailuresRelBatter0 },
        { "Failure_STDBY_IND_LTS", DataRefs.OperationFailuresRelLitesIns },
        { "Failure_AHRS", DataRefs.OperationFailuresRelGArthorz },
        { "Failure_ADC", DataRefs.OperationFailuresRelAdcComp },
        { "Failure_NAV1ENG", DataRefs.OperationFailuresRelNav1 },
        { "Failure_ADF", DataRefs.OperationFailuresRelAdf1 },
        { "Failure_AHRS2", DataRefs.OperationFailuresRelGArthorz2 },
        { "Failure_ADC2", DataRefs.OperationFailuresRelAdcComp2 },
        { "Failure_Autopilot", DataRefs.OperationFailuresRelAutoPilot },
        { "StallWarning", DataRefs.OperationFailuresRelStallWarn },
        { "OverrideToe", DataRefs.OperationOverrideOverrideToeBrakes },
        { "OverrideGear", DataRefs.OperationOverrideOverrideGearbrake},
        { "OverrideHeading", DataRefs.OperationOverrideOverrideJoystickHeading },
        { "Override_Heading", DataRefs.OperationOverrideOverridePlanepath1 },
        { "OverrideJoystick", DataRefs.OperationOverrideOverrideJoystickHeading },
        { "Compass_Heading", DataRefs.CockpitMiscCompassIndicated },
        { "AtlStatic", DataRefs.Cockpit2SwitchesAlternateStaticAirRatio },
        { "PauseGame", DataRefs.PausedToggle },
        { "HDG", DataRefs.CockpitAutopilotHeadingMag },
        { "knobTAS", DataRefs.MIPKnotTas },
        { "ElecBus1", DataRefs.OperationFailuresRelEsys },
        { "ElecBus2", DataRefs.OperationFailuresRelEsys2 },
        { "location1", DataRefs.FlightmodelPositionLocalX },
        { "location2", DataRefs.FlightmodelPositionLocalY },
        { "location3", DataRefs.FlightmodelPositionLocalZ },
        { "location4", DataRefs.Cockpit2TcasTargetsPositionVx },
        { "location5", DataRefs.Cockpit2TcasTargetsPositionVy },
        { "location6", DataRefs.Cockpit2TcasTargetsPositionVz }
    };

    public SetDataref()
    {
    }

    public async Task SetDataRefs()
    {
        var position = 0;
        foreach (var keyValuePair in DefaultFrequencyDatarefs)
        {
            var key = keyValuePair.Key;
            // Post-increment gives the first entry slot 0, the second slot 1, and so on. Copying
            // the number into slot keeps each closure on its own value rather than on the shared
            // counter, which has reached the entry count by the time callbacks run.
            var slot = position++;
            var element = keyValuePair.Value;
            // Each callback caches the value and forwards it under its slot number rather than its
            // key name.
            await connector.SubscribeAsync(element, 25, (element, value) =>
            {
                // The index is the position of this entry in the dictionary, taken when it was
                // subscribed.
                index = slot;
                values[index] = value;
                // The receiver gets only the slot number, so it must follow this dictionary's
                // order to know which control changed.
                CommandBridge.SetDataref(index, value);
            });
        }

        // Called only after every subscription in the loop has been registered.
        connector.Start();
    }

    public async Task UnSetDataRefs()
    {
        foreach (var keyValuePair in DefaultFrequencyDatarefs)
        {
            // Unsubscribes by the element's DataRef path, so the element shared by two override
            // keys is unsubscribed once for each key.
            connector.Unsubscribe(keyValuePair.Value.DataRef);
        }

        // Called only once every entry has been unsubscribed.
        connector.Stop(5000);

    }

    public async void SetDataRefValue(string dataRefKey, float value)
    {
        // Looks up the element by name, so a name that is not in the dictionary throws
        // KeyNotFoundException. Because the method is async void, callers cannot await the write
        // or catch its exceptions.
        await connector.SetDataRefValueAsync(DefaultFrequencyDatarefs[dataRefKey], value);
    }
}
