using System.Collections.Generic;
using System.Threading.Tasks;
using XPlaneConnector;
using XPlaneConnector.DataRefs;

namespace RenneRia.DataRef;

/// <summary>
/// Subscribes to a fixed list of simulator values and forwards each change to CommandBridge,
/// identified only by the value's position in that list. The receiving side must use the same
/// order.
/// </summary>
public class DatarefSubscribe
{
    /// <summary>
    /// Consumers size their tables from this count, so it always matches the number of entries in
    /// the list below.
    /// </summary>
    public static int DatarefCount => DefaultFrequencyDatarefs.Count;

    private XPlaneConnector.XPlaneConnector connector = new XPlaneConnector.XPlaneConnector("127.0.0.1", 49000);
    private int count;
    /// <summary>
    /// Sized from the same list, so every position a callback captures is a valid slot.
    /// </summary>
    private double[] values = new double[DatarefCount];
    readonly List<DataRefElement> AddedSpeedDatarefs = new List<DataRefElement>();

    public DatarefSubscribe()
    {
        
    }

    public async Task SubscribeToDataRefs()
    {
        for (var i = 0; i < DefaultFrequencyDatarefs.Count; i++)
        {
            // Copies the loop variable because the lambda captures a variable, not a value.
            // Capturing i would give every callback the same final value.
            var index = i;
            var element = DefaultFrequencyDatarefs[i];
            await connector.SubscribeAsync(element, 25, (element, value) =>
            {
                // Keeps a stray position from writing outside the buffer and from being forwarded.
                if(index >= 0 && index < values.Length)
                {
                    values[index] = value;
                    // The simulator delivers a float, which the bridge widens to a double, so large
                    // values such as latitude or longitude carry only float precision.
                    CommandBridge.SendDataref(index, value);
                }
            });
        }
        // Starts the connector only after every subscription is registered, so no entry is left
        // out of the first updates.
        connector.Start();
    }

    public async Task UnSubscribeToDataRefs()
    {
        for (var i = 0; i < DefaultFrequencyDatarefs.Count; i++)
        {
            var element = DefaultFrequencyDatarefs[i];
            // Unsubscribes by the dataref name string, in the same list order used to subscribe.
            connector.Unsubscribe(element.DataRef);
        }

        // Stops the connector after the unsubscribes, passing 5000 as the stop timeout.
        connector.Stop(5000);

    }

    /// <summary>
    /// The order of this list is the index contract with the rest of the program. Inserting,
    /// removing or moving an entry shifts every later position. The Com1 and Com2 frequencies each
    /// appear twice, once under Com1/Com2 and once under Radios, and each occurrence is subscribed
    /// with its own position.
    /// </summary>
    private static readonly List<DataRefElement> DefaultFrequencyDatarefs = new()
    {
        //Autopilot
        DataRefs.OperationFailuresRelGArthorz,
        //Heading
        DataRefs.OperationFailuresRelAdcComp,//Failure_ADC
        //Autopilot2
        DataRefs.OperationFailuresRelGArthorz2,
        //Heading2
        DataRefs.OperationFailuresRelAdcComp2,//Failure_ADC2
        //Radios Audio Knobs
        DataRefs.Cockpit2RadiosActuatorsAudioSelectionAdf1, // ADFbutton
        DataRefs.Cockpit2RadiosActuatorsAudioComSelectionMan, // Manual Mode
        DataRefs.Cockpit2RadiosActuatorsAudioSelectionCom1, // Com1 Send/Recieve
        DataRefs.Cockpit2RadiosActuatorsAudioSelectionCom2, // Com2 Send/Recieve
        DataRefs.Cockpit2RadiosActuatorsAudioDmeEnabled, // DMEbutton
        DataRefs.Cockpit2RadiosActuatorsAudioMarkerEnabled, // MKRbutton
        DataRefs.Cockpit2RadiosActuatorsAudioSelectionNav1,// Nav1 Send/Recieve
        DataRefs.Cockpit2RadiosActuatorsAudioSelectionNav2,// Nav2 Send/Recieve
        DataRefs.OperationSoundRadioVolumeRatio, //ADPvolume
        //Speed Bug
        DataRefs.Cockpit2GaugesIndicatorsAirspeedKtsPilot,
        //Failures/Annuciators
        DataRefs.OperationFailuresRelAdf1,//Failure_ADF
        DataRefs.OperationFailuresRelGenera0,//Failure_AltField
        DataRefs.OperationFailuresRelLitesBeac,//Failure_BeaconLights
        DataRefs.OperationFailuresRelClights,//Failure_FloodLights
        DataRefs.OperationFailuresRelCom1,//Failure_COMM1
        DataRefs.OperationFailuresRelCom2,//Failure_COMM2
        DataRefs.OperationFailuresRelEfis1,//Failure_FIS
        DataRefs.OperationFailuresRelFlapAct,//Failure_Flaps
        DataRefs.OperationFailuresRelEleFuepmp0,//Failure_FuelPump
        DataRefs.OperationFailuresRelLitesLand, //Failure_LandingLights
        DataRefs.OperationFailuresRelGMfd,//Failure_MFD
        DataRefs.OperationFailuresRelNav1,//Failure_NAV1ENG
        DataRefs.OperationFailuresRelNav2,//Failure_NAV2
        DataRefs.OperationFailuresRelLitesNav,//Failure_NavLights
        DataRefs.OperationFailuresRelGPfd,//Failure_PFD
        DataRefs.OperationFailuresRelGPfd2,//Failure_PFD2
        DataRefs.OperationFailuresRelStallWarn,//Failure_StallWarning
        DataRefs.OperationFailuresRelBatter0,//Failure_STDBY_BATT
        DataRefs.OperationFailuresRelLitesIns,//Failure_STDBY_IND_LTS
        DataRefs.OperationFailuresRelLitesStrobe,//Failure_StrobeLights
        DataRefs.OperationFailuresRelLitesTaxi, //Failure_TaxiLights
        DataRefs.OperationFailuresRelXpndr,//Failure_XPNDR
        //Compass
        DataRefs.CockpitMiscCompassIndicated,
        //Crash
        DataRefs.Flightmodel2MiscHasCrashed,
        //Com1
        DataRefs.CockpitRadiosCom1FreqHz, //Com1freq
        //Com2
        DataRefs.CockpitRadiosCom2FreqHz, //Com2freq
        //Engine
        DataRefs.CockpitEngineOn, // EngBtn

        //Flaps
        DataRefs.Cockpit2ControlsFlapHandleDeployRatio, // FlapsRatio

        DataRefs.FuelCutoff, // CutOff
        //BackupFuelselector
        DataRefs.CockpitEngineFuelTankSelector,
        //PausedGame
        DataRefs.TimePaused,
        //Elec_Bus_1
        DataRefs.OperationFailuresRelEsys,
        //Elect_Bus_2
        DataRefs.OperationFailuresRelEsys2,

        //Form1
        DataRefs.TimeTotalFlightTimeSec, // KitsButton
        DataRefs.CockpitMiscAhAdjust, // AHpitch
        DataRefs.FlightmodelMiscHIndCopilot, // Altitude
        DataRefs.CockpitMiscBarometerSetting2, // BaroC

        //FlightinstrumentsUserControls
        DataRefs.Cockpit2GaugesIndicatorsPitchVacuumDegPilot,  // KnobPitch
        DataRefs.Cockpit2GaugesIndicatorsRollVacuumDegPilot, // KnobBank
        DataRefs.MIPKnotTas, // KnobTas
        DataRefs.Cockpit2GaugesIndicatorsTrueAirspeedKtsPilot, // KnobVs
        DataRefs.OperationFailuresRelVacuum, // PFDbutton

        //FlogerHatThingers
        DataRefs.Cockpit2ControlsParkingBrakeRatio, // ParkingBrake
        DataRefs.Cockpit2GaugesIndicatorsRadioAltimeterHeightFtPilot, // RadAltitude
        DataRefs.Cockpit2ControlsRudderYaw, // RudderHead

        //JNRatios
        DataRefs.FlightmodelMiscHInd, // knobAltitude
        DataRefs.CockpitMiscBarometerSetting, // knobBaroc
        DataRefs.CockpitElectricalBatteryOn, // knobMaster

        //RightSide
        DataRefs.Cockpit2GaugesIndicatorsHeadingVacuumDegMagPilot, // Heading (Gyro Compass)
        DataRefs.CockpitAutopilotHeadingMag, // HDG
        DataRefs.Cockpit2GaugesIndicatorsSlipDeg, // IAS Circular Dial
        DataRefs.FlightmodelMiscTurnrateRoll, // RateofTurn
        DataRefs.Cockpit2GaugesIndicatorsVviFpmPilot, // VertSpeed (and VVI)
        DataRefs.CockpitWarningsAnnunciatorTestPressed, // WarningBtn
        //Lights_Backlighting
        DataRefs.Cockpit2ElectricalInstrumentBrightnessRatioManual1, //GlareShield
        DataRefs.Cockpit2ElectricalInstrumentBrightnessRatioManual2, //Avionics
        DataRefs.Cockpit2ElectricalInstrumentBrightnessRatioManual3, //Pedestal
        DataRefs.Cockpit2ElectricalInstrumentBrightnessRatioManual4, //StbyInstruments

        //Trimmer
        DataRefs.Cockpit2ControlsElevatorTrim, // ElevatorTrim
        DataRefs.Cockpit2ControlsTotalPitchRatio, //YokePitch
        DataRefs.Cockpit2ControlsTotalRollRatio, //YokeRoll

        //Hobbs
        DataRefs.TimeHobbsTime,

        // Pitot Heat
        DataRefs.OperationFailuresRelIcePitotHeat1,

        //Battery
        DataRefs.CockpitElectricalBatteryArrayOn0, // Bat1
        DataRefs.CockpitElectricalBatteryArrayOn1, //Bat2
        
        // Location
        DataRefs.FlightmodelPositionLatitude,  //Location1
        DataRefs.FlightmodelPositionLongitude,  //Location2

        //LocalX
        DataRefs.FlightmodelPositionLocalX,  //Local0
        DataRefs.FlightmodelPositionLocalY,  //Local1
        DataRefs.FlightmodelPositionLocalZ,  //Local2
        DataRefs.FlightmodelPositionLocalVx,  //Local3

        //LocalY
        DataRefs.FlightmodelPositionLocalVy,  //Local4
        DataRefs.FlightmodelPositionLocalVz,  //Local5

        //Cabin Pressure
        DataRefs.CockpitPressureCabinAltitudeActualMMsl,  //CabPressure

        //Orientation
        DataRefs.FlightmodelPositionPsi,  //Orientation0
        DataRefs.FlightmodelPositionPhi,  //Orientation1
        DataRefs.FlightmodelPositionTheta,  //Orientation2

        //Radios
        DataRefs.CockpitRadiosCom1FreqHz,  //Tuner_Active1
        DataRefs.CockpitRadiosCom1StdbyFreqHz,  //Tuner_Standby1
        DataRefs.CockpitRadiosCom2FreqHz,  //Tuner_Active2
        DataRefs.CockpitRadiosCom2StdbyFreqHz  //Tuner_Standby2
    };
}
