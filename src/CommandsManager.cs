using System.Collections.Generic;
using System.Diagnostics;
using XPlaneConnector;

namespace RenneRia
{
    /// <summary>
    /// Keys fall into groups: a few free-standing entries, then a block prefixed N3- for the
    /// g1000n3 command paths and a block prefixed N1- for the g1000n1 paths. After those come
    /// unprefixed electrical, lighting, engine, instrument, audio-panel and pop-out entries. The
    /// constructor is private, so Instance is the only way to obtain an object.
    /// </summary>
    public class CommandsManager
    {
        /// <summary>
        /// Holds the one instance once the Instance getter has built it. It stays null until the
        /// first getter call that succeeds, and it is read and written only while _lock is held.
        /// </summary>
        private static CommandsManager _instance;
        /// <summary>
        /// Private monitor object for the lazy creation. Because it is private and readonly, no
        /// outside code can lock on it or replace it while the program runs.
        /// </summary>
        private static readonly object _lock = new object();

        /// <summary>
        /// Returns the shared manager and builds it on first use. Construction runs the whole table
        /// fill, so the first caller pays that cost. Every later caller gets the same object, and
        /// with it the same connector and the same table.
        /// </summary>
        public static CommandsManager Instance
        {
            get
            {
                // The lock is taken on every read, not only the first. Without it, two threads
                // arriving together could both see null and build two managers, each with its own
                // connector.
                lock (_lock)
                {
                    // If the constructor throws, for example on a repeated key in
                    // InitializeCommands, the assignment never happens and _instance stays null.
                    // Every later access then runs the constructor again and throws again.
                    if (_instance == null)
                    {
                        _instance = new CommandsManager();
                    }
                    return _instance;
                }
            }
        }

        /// <summary>
        /// Client for the simulator at the loopback address on port 49000, so commands go only to
        /// this machine. As a field initializer it is created before the constructor body runs,
        /// which means it already exists while the table is filled. Since Instance is the only
        /// creator, this happens once per process.
        /// </summary>
        private XPlaneConnector.XPlaneConnector connector
            = new XPlaneConnector.XPlaneConnector("127.0.0.1", 49000);

        private readonly Dictionary<string, XPlaneCommand> _activeCommandTasks = new Dictionary<string, XPlaneCommand>();

        /// <summary>
        /// Lookup table from caller-facing key to command, filled only by InitializeCommands during
        /// construction. It uses the default Dictionary comparer, so lookups are case-sensitive:
        /// "BeaconOn" matches, "beaconon" does not.
        /// </summary>
        private Dictionary<string, XPlaneCommand> _commands;

        private CommandsManager()
        {
            // The table must exist before InitializeCommands runs, because every Add there writes
            // into it. With these two lines swapped, the first Add would throw
            // NullReferenceException.
            _commands = new Dictionary<string, XPlaneCommand>();
            InitializeCommands();
        }

        /// <summary>
        /// Add all commands here
        /// </summary>
        private void InitializeCommands()
        {
            // Dictionary.Add throws ArgumentException on a key already present, so every key in
            // this method must be unique. The same simulator path may appear under several keys:
            // N1-comff and comffOFF both hold sim/GPS/g1000n1_com_ff. The first XPlaneCommand
            // argument is the command path and the second is descriptive text. N1-comff is
            // registered here, so the N1- block further down must not add it again.
            _commands.Add("N1-comff", new XPlaneCommand("sim/GPS/g1000n1_com_ff", "Switch comff"));
            _commands.Add("comffOFF", new XPlaneCommand("sim/GPS/g1000n1_com_ff", "Switch Off comff"));
            // PitchTrimUp and PitchUp further down hold the same trim path, so either key sends
            // the same command.
            _commands.Add("PitchTrimUp", new XPlaneCommand("sim/flight_controls/pitch_trim_up", "Trim Up"));
            // FuelLeft, FuelRight and FuelBoth, together with FuelNone further down, each send a
            // separate selector path, one per position.
            _commands.Add("FuelLeft", new XPlaneCommand("sim/fuel/fuel_selector_lft", "Fuel Left"));
            _commands.Add("FuelRight", new XPlaneCommand("sim/fuel/fuel_selector_rgt", "Fuel Right"));
            _commands.Add("FuelBoth", new XPlaneCommand("sim/fuel/fuel_selector_all", "Fuel Both"));
            _commands.Add("DisplayReverse", new XPlaneCommand("sim/GPS/G1000_display_reversion", "Reverse Display"));
            _commands.Add("AudioCom1", new XPlaneCommand("sim/audio_panel/transmit_audio_com1", "Select Com1"));
            _commands.Add("AudioCom2", new XPlaneCommand("sim/audio_panel/transmit_audio_com2", "Select Com2"));


            // In the N3- block each key is the prefix plus a short control name, and each path is
            // sim/GPS/g1000n3_ plus the matching function name. The block mirrors the N1- block
            // entry for entry, with n1 in place of n3; the one exception is N1-comff, which sits
            // at the top. To keep the two blocks matched, add a control to both, with distinct
            // prefixes so the keys stay unique.
            _commands.Add("N3-nvol", new XPlaneCommand("sim/GPS/g1000n3_nvol", "Select nvol"));
            _commands.Add("N3-nvolup", new XPlaneCommand("sim/GPS/g1000n3_nvol_up", "Select nvol up"));
            _commands.Add("N3-nvoldn", new XPlaneCommand("sim/GPS/g1000n3_nvol_dn", "Select nvol down"));
            _commands.Add("N3-navff", new XPlaneCommand("sim/GPS/g1000n3_nav_ff", "Switch navff"));
            _commands.Add("N3-nav12", new XPlaneCommand("sim/GPS/g1000n3_nav12", "Switch nav12"));
            _commands.Add("N3-navupinner", new XPlaneCommand("sim/GPS/g1000n3_nav_inner_up", "nav inner up"));
            _commands.Add("N3-navdninner", new XPlaneCommand("sim/GPS/g1000n3_nav_inner_down", "nav inner up down"));
            _commands.Add("N3-navupouter", new XPlaneCommand("sim/GPS/g1000n3_nav_outer_up", "nav outer up"));
            _commands.Add("N3-navdnouter", new XPlaneCommand("sim/GPS/g1000n3_nav_outer_down", "nav outer up down"));
            _commands.Add("N3-HDGSync", new XPlaneCommand("sim/GPS/g1000n3_hdg_sync", "HDG Sync"));
            _commands.Add("N3-HDGup", new XPlaneCommand("sim/GPS/g1000n3_hdg_up", "HDG Up"));
            _commands.Add("N3-HDGdn", new XPlaneCommand("sim/GPS/g1000n3_hdg_down", "HDG Down"));
            _commands.Add("N3-AltInnerdn", new XPlaneCommand("sim/GPS/g1000n3_alt_inner_down", "Alt Inner down"));
            _commands.Add("N3-AltInnerup", new XPlaneCommand("sim/GPS/g1000n3_alt_inner_up", "Alt Inner Up"));
            _commands.Add("N3-AltOuterdn", new XPlaneCommand("sim/GPS/g1000n3_alt_outer_down", "Alt Outer down"));
            _commands.Add("N3-AltOuterup", new XPlaneCommand("sim/GPS/g1000n3_alt_outer_up", "Alt Outer Up"));
            _commands.Add("N3-cvol", new XPlaneCommand("sim/GPS/g1000n3_cvol", "Select cvol"));
            _commands.Add("N3-cvolup", new XPlaneCommand("sim/GPS/g1000n3_cvol_up", "Select cvol up"));
            _commands.Add("N3-cvoldn", new XPlaneCommand("sim/GPS/g1000n3_cvol_dn", "Select cvol down"));
            _commands.Add("N3-comff", new XPlaneCommand("sim/GPS/g1000n3_com_ff", "Switch comff"));
            _commands.Add("N3-com12", new XPlaneCommand("sim/GPS/g1000n3_com12", "Switch com12"));
            _commands.Add("N3-comupinner", new XPlaneCommand("sim/GPS/g1000n3_com_inner_up", "com inner up"));
            _commands.Add("N3-comdninner", new XPlaneCommand("sim/GPS/g1000n3_com_inner_down", "com inner up down"));
            _commands.Add("N3-comupouter", new XPlaneCommand("sim/GPS/g1000n3_com_outer_up", "com outer up"));
            _commands.Add("N3-comdnouter", new XPlaneCommand("sim/GPS/g1000n3_com_outer_down", "com outer up down"));
            _commands.Add("N3-CRSsync", new XPlaneCommand("sim/GPS/g1000n3_crs_sync", "Switch CRS Sync"));
            _commands.Add("N3-CRSup", new XPlaneCommand("sim/GPS/g1000n3_crs_up", "CRS up"));
            _commands.Add("N3-CRSdn", new XPlaneCommand("sim/GPS/g1000n3_crs_down", "CRS down"));
            _commands.Add("N3-Baroup", new XPlaneCommand("sim/GPS/g1000n3_baro_up", "Baro up"));
            _commands.Add("N3-Barodn", new XPlaneCommand("sim/GPS/g1000n3_baro_down", "Baro down"));
            _commands.Add("N3-PanPush", new XPlaneCommand("sim/GPS/g1000n3_pan_push", "Pan Push"));
            _commands.Add("N3-PanLeft", new XPlaneCommand("sim/GPS/g1000n3_pan_left", "Pan Left"));
            _commands.Add("N3-PanUp", new XPlaneCommand("sim/GPS/g1000n3_pan_up", "Pan Up"));
            _commands.Add("N3-PanRight", new XPlaneCommand("sim/GPS/g1000n3_pan_right", "Pan Right"));
            _commands.Add("N3-PanDown", new XPlaneCommand("sim/GPS/g1000n3_pan_down", "Pan Down"));
            _commands.Add("N3-RangeUp", new XPlaneCommand("sim/GPS/g1000n3_range_up", "range up"));
            _commands.Add("N3-RangeDn", new XPlaneCommand("sim/GPS/g1000n3_range_down", "range down"));
            _commands.Add("N3-Cursor", new XPlaneCommand("sim/GPS/g1000n3_cursor", "Switch cursor"));
            _commands.Add("N3-fmsupinner", new XPlaneCommand("sim/GPS/g1000n3_fms_inner_up", "fms inner up"));
            _commands.Add("N3-fmsdninner", new XPlaneCommand("sim/GPS/g1000n3_fms_inner_down", "fms inner up down"));
            _commands.Add("N3-fmsupouter", new XPlaneCommand("sim/GPS/g1000n3_fms_outer_up", "fms outer up"));
            _commands.Add("N3-fmsdnouter", new XPlaneCommand("sim/GPS/g1000n3_fms_outer_down", "fms outer up down"));
            // Each autopilot button key ends in Button and maps to the bare function name, for
            // example N3-APButton to sim/GPS/g1000n3_ap.
            _commands.Add("N3-APButton", new XPlaneCommand("sim/GPS/g1000n3_ap", "AP Button"));
            _commands.Add("N3-HDGButton", new XPlaneCommand("sim/GPS/g1000n3_hdg", "HDG Button"));
            _commands.Add("N3-NAVButton", new XPlaneCommand("sim/GPS/g1000n3_nav", "NAV Button"));
            _commands.Add("N3-APRButton", new XPlaneCommand("sim/GPS/g1000n3_apr", "APR Button"));
            _commands.Add("N3-VSButton", new XPlaneCommand("sim/GPS/g1000n3_vs", "VS Button"));
            _commands.Add("N3-FLCButton", new XPlaneCommand("sim/GPS/g1000n3_flc", "FLC Button"));
            _commands.Add("N3-FDButton", new XPlaneCommand("sim/GPS/g1000n3_fd", "FD Button"));
            _commands.Add("N3-ALTButton", new XPlaneCommand("sim/GPS/g1000n3_alt", "ALT Button"));
            _commands.Add("N3-VNVButton", new XPlaneCommand("sim/GPS/g1000n3_vnv", "VNV Button"));
            _commands.Add("N3-BCButton", new XPlaneCommand("sim/GPS/g1000n3_bc", "BC Button"));
            _commands.Add("N3-NoseUpButton", new XPlaneCommand("sim/GPS/g1000n3_nose_up", "Nose Up Button"));
            _commands.Add("N3-NoseDnButton", new XPlaneCommand("sim/GPS/g1000n3_nose_down", "Nose Down Button"));
            _commands.Add("N3-DirectButton", new XPlaneCommand("sim/GPS/g1000n3_direct", "Direct Button"));
            _commands.Add("N3-FPLButton", new XPlaneCommand("sim/GPS/g1000n3_fpl", "FPL Button"));
            _commands.Add("N3-CLRButton", new XPlaneCommand("sim/GPS/g1000n3_clr", "CLR Button"));
            _commands.Add("N3-MenuButton", new XPlaneCommand("sim/GPS/g1000n3_menu", "Menu Button"));
            _commands.Add("N3-ProcButton", new XPlaneCommand("sim/GPS/g1000n3_proc", "Proc Button"));
            _commands.Add("N3-ENTButton", new XPlaneCommand("sim/GPS/g1000n3_ent", "ENT Button"));
            // Softkey keys N3-key1Button through N3-key12Button map to paths g1000n3_softkey1
            // through g1000n3_softkey12, with the same number in key and path.
            _commands.Add("N3-key1Button", new XPlaneCommand("sim/GPS/g1000n3_softkey1", "key1 Button"));
            _commands.Add("N3-key2Button", new XPlaneCommand("sim/GPS/g1000n3_softkey2", "key2 Button"));
            _commands.Add("N3-key3Button", new XPlaneCommand("sim/GPS/g1000n3_softkey3", "key3 Button"));
            _commands.Add("N3-key4Button", new XPlaneCommand("sim/GPS/g1000n3_softkey4", "key4 Button"));
            _commands.Add("N3-key5Button", new XPlaneCommand("sim/GPS/g1000n3_softkey5", "key5 Button"));
            _commands.Add("N3-key6Button", new XPlaneCommand("sim/GPS/g1000n3_softkey6", "key6 Button"));
            _commands.Add("N3-key7Button", new XPlaneCommand("sim/GPS/g1000n3_softkey7", "key7 Button"));
            _commands.Add("N3-key8Button", new XPlaneCommand("sim/GPS/g1000n3_softkey8", "key8 Button"));
            _commands.Add("N3-key9Button", new XPlaneCommand("sim/GPS/g1000n3_softkey9", "key9 Button"));
            _commands.Add("N3-key10Button", new XPlaneCommand("sim/GPS/g1000n3_softkey10", "key11 Button"));
            _commands.Add("N3-key11Button", new XPlaneCommand("sim/GPS/g1000n3_softkey11", "key11 Button"));
            _commands.Add("N3-key12Button", new XPlaneCommand("sim/GPS/g1000n3_softkey12", "key12 Button"));





            /// G1000-1 commands-------------------------------------------------

            _commands.Add("N1-nvol", new XPlaneCommand("sim/GPS/g1000n1_nvol", "Select nvol"));
            // N1- block, laid out like the N3- block but with g1000n1 paths. N1-comff is absent
            // here because it was already added at the start of the method.
            _commands.Add("N1-nvolup", new XPlaneCommand("sim/GPS/g1000n1_nvol_up", "Select nvol up"));
            _commands.Add("N1-nvoldn", new XPlaneCommand("sim/GPS/g1000n1_nvol_dn", "Select nvol down"));
            _commands.Add("N1-navff", new XPlaneCommand("sim/GPS/g1000n1_nav_ff", "Switch navff"));
            _commands.Add("N1-nav12", new XPlaneCommand("sim/GPS/g1000n1_nav12", "Switch nav12"));
            _commands.Add("N1-navupinner", new XPlaneCommand("sim/GPS/g1000n1_nav_inner_up", "nav inner up"));
            _commands.Add("N1-navdninner", new XPlaneCommand("sim/GPS/g1000n1_nav_inner_down", "nav inner up down"));
            _commands.Add("N1-navupouter", new XPlaneCommand("sim/GPS/g1000n1_nav_outer_up", "nav outer up"));
            _commands.Add("N1-navdnouter", new XPlaneCommand("sim/GPS/g1000n1_nav_outer_down", "nav outer up down"));
            _commands.Add("N1-HDGSync", new XPlaneCommand("sim/GPS/g1000n1_hdg_sync", "HDG Sync"));
            _commands.Add("N1-HDGup", new XPlaneCommand("sim/GPS/g1000n1_hdg_up", "HDG Up"));
            _commands.Add("N1-HDGdn", new XPlaneCommand("sim/GPS/g1000n1_hdg_down", "HDG Down"));
            _commands.Add("N1-AltInnerdn", new XPlaneCommand("sim/GPS/g1000n1_alt_inner_down", "Alt Inner down"));
            _commands.Add("N1-AltInnerup", new XPlaneCommand("sim/GPS/g1000n1_alt_inner_up", "Alt Inner Up"));
            _commands.Add("N1-AltOuterdn", new XPlaneCommand("sim/GPS/g1000n1_alt_outer_down", "Alt Outer down"));
            _commands.Add("N1-AltOuterup", new XPlaneCommand("sim/GPS/g1000n1_alt_outer_up", "Alt Outer Up"));
            _commands.Add("N1-cvol", new XPlaneCommand("sim/GPS/g1000n1_cvol", "Select cvol"));
            _commands.Add("N1-cvolup", new XPlaneCommand("sim/GPS/g1000n1_cvol_up", "Select cvol up"));
            _commands.Add("N1-cvoldn", new XPlaneCommand("sim/GPS/g1000n1_cvol_dn", "Select cvol down"));
            _commands.Add("N1-com12", new XPlaneCommand("sim/GPS/g1000n1_com12", "Switch com12"));
            _commands.Add("N1-comupinner", new XPlaneCommand("sim/GPS/g1000n1_com_inner_up", "com inner up"));
            _commands.Add("N1-comdninner", new XPlaneCommand("sim/GPS/g1000n1_com_inner_down", "com inner up down"));
            _commands.Add("N1-comupouter", new XPlaneCommand("sim/GPS/g1000n1_com_outer_up", "com outer up"));
            _commands.Add("N1-comdnouter", new XPlaneCommand("sim/GPS/g1000n1_com_outer_down", "com outer up down"));
            _commands.Add("N1-CRSsync", new XPlaneCommand("sim/GPS/g1000n1_crs_sync", "Switch CRS Sync"));
            _commands.Add("N1-CRSup", new XPlaneCommand("sim/GPS/g1000n1_crs_up", "CRS up"));
            _commands.Add("N1-CRSdn", new XPlaneCommand("sim/GPS/g1000n1_crs_down", "CRS down"));
            _commands.Add("N1-Baroup", new XPlaneCommand("sim/GPS/g1000n1_baro_up", "Baro up"));
            _commands.Add("N1-Barodn", new XPlaneCommand("sim/GPS/g1000n1_baro_down", "Baro down"));
            _commands.Add("N1-PanPush", new XPlaneCommand("sim/GPS/g1000n1_pan_push", "Pan Push"));
            _commands.Add("N1-PanLeft", new XPlaneCommand("sim/GPS/g1000n1_pan_left", "Pan Left"));
            _commands.Add("N1-PanUp", new XPlaneCommand("sim/GPS/g1000n1_pan_up", "Pan Up"));
            _commands.Add("N1-PanRight", new XPlaneCommand("sim/GPS/g1000n1_pan_right", "Pan Right"));
            _commands.Add("N1-PanDown", new XPlaneCommand("sim/GPS/g1000n1_pan_down", "Pan Down"));
            _commands.Add("N1-RangeUp", new XPlaneCommand("sim/GPS/g1000n1_range_up", "range up"));
            _commands.Add("N1-RangeDn", new XPlaneCommand("sim/GPS/g1000n1_range_down", "range down"));
            _commands.Add("N1-Cursor", new XPlaneCommand("sim/GPS/g1000n1_cursor", "Switch cursor"));
            _commands.Add("N1-fmsupinner", new XPlaneCommand("sim/GPS/g1000n1_fms_inner_up", "fms inner up"));
            _commands.Add("N1-fmsdninner", new XPlaneCommand("sim/GPS/g1000n1_fms_inner_down", "fms inner up down"));
            _commands.Add("N1-fmsupouter", new XPlaneCommand("sim/GPS/g1000n1_fms_outer_up", "fms outer up"));
            _commands.Add("N1-fmsdnouter", new XPlaneCommand("sim/GPS/g1000n1_fms_outer_down", "fms outer up down"));
            _commands.Add("N1-APButton", new XPlaneCommand("sim/GPS/g1000n1_ap", "AP Button"));
            _commands.Add("N1-HDGButton", new XPlaneCommand("sim/GPS/g1000n1_hdg", "HDG Button"));
            _commands.Add("N1-NAVButton", new XPlaneCommand("sim/GPS/g1000n1_nav", "NAV Button"));
            _commands.Add("N1-APRButton", new XPlaneCommand("sim/GPS/g1000n1_apr", "APR Button"));
            _commands.Add("N1-VSButton", new XPlaneCommand("sim/GPS/g1000n1_vs", "VS Button"));
            _commands.Add("N1-FLCButton", new XPlaneCommand("sim/GPS/g1000n1_flc", "FLC Button"));
            _commands.Add("N1-FDButton", new XPlaneCommand("sim/GPS/g1000n1_fd", "FD Button"));
            _commands.Add("N1-ALTButton", new XPlaneCommand("sim/GPS/g1000n1_alt", "ALT Button"));
            _commands.Add("N1-VNVButton", new XPlaneCommand("sim/GPS/g1000n1_vnv", "VNV Button"));
            _commands.Add("N1-BCButton", new XPlaneCommand("sim/GPS/g1000n1_bc", "BC Button"));
            _commands.Add("N1-NoseUpButton", new XPlaneCommand("sim/GPS/g1000n1_nose_up", "Nose Up Button"));
            _commands.Add("N1-NoseDnButton", new XPlaneCommand("sim/GPS/g1000n1_nose_down", "Nose Down Button"));
            _commands.Add("N1-DirectButton", new XPlaneCommand("sim/GPS/g1000n1_direct", "Direct Button"));
            _commands.Add("N1-FPLButton", new XPlaneCommand("sim/GPS/g1000n1_fpl", "FPL Button"));
            _commands.Add("N1-CLRButton", new XPlaneCommand("sim/GPS/g1000n1_clr", "CLR Button"));
            _commands.Add("N1-MenuButton", new XPlaneCommand("sim/GPS/g1000n1_menu", "Menu Button"));
            _commands.Add("N1-ProcButton", new XPlaneCommand("sim/GPS/g1000n1_proc", "Proc Button"));
            _commands.Add("N1-ENTButton", new XPlaneCommand("sim/GPS/g1000n1_ent", "ENT Button"));
            _commands.Add("N1-key1Button", new XPlaneCommand("sim/GPS/g1000n1_softkey1", "key1 Button"));
            _commands.Add("N1-key2Button", new XPlaneCommand("sim/GPS/g1000n1_softkey2", "key2 Button"));
            _commands.Add("N1-key3Button", new XPlaneCommand("sim/GPS/g1000n1_softkey3", "key3 Button"));
            _commands.Add("N1-key4Button", new XPlaneCommand("sim/GPS/g1000n1_softkey4", "key4 Button"));
            _commands.Add("N1-key5Button", new XPlaneCommand("sim/GPS/g1000n1_softkey5", "key5 Button"));
            _commands.Add("N1-key6Button", new XPlaneCommand("sim/GPS/g1000n1_softkey6", "key6 Button"));
            _commands.Add("N1-key7Button", new XPlaneCommand("sim/GPS/g1000n1_softkey7", "key7 Button"));
            _commands.Add("N1-key8Button", new XPlaneCommand("sim/GPS/g1000n1_softkey8", "key8 Button"));
            _commands.Add("N1-key9Button", new XPlaneCommand("sim/GPS/g1000n1_softkey9", "key9 Button"));
            _commands.Add("N1-key10Button", new XPlaneCommand("sim/GPS/g1000n1_softkey10", "key11 Button"));
            _commands.Add("N1-key11Button", new XPlaneCommand("sim/GPS/g1000n1_softkey11", "key11 Button"));
            _commands.Add("N1-key12Button", new XPlaneCommand("sim/GPS/g1000n1_softkey12", "key12 Button"));


            // Keys without a unit prefix are aircraft-wide switches, mostly in On/Off pairs. Each
            // key in a pair sends its own path, so a caller chooses the direction rather than
            // toggling.
            _commands.Add("Battery2On", new XPlaneCommand("sim/electrical/battery_2_on", "Battery 2 On"));
            _commands.Add("Battery2Off", new XPlaneCommand("sim/electrical/battery_2_off", "Battery 2 Off")); 
            _commands.Add("Annunciators", new XPlaneCommand("sim/annunciator/test_all_annunciators", "Test Annunciators")); 
            _commands.Add("GeneratorOn", new XPlaneCommand("sim/electrical/generator_1_on", "Generator 1 On")); 
            _commands.Add("Battery1On", new XPlaneCommand("sim/electrical/battery_1_on", "Battery 1 On")); 
            _commands.Add("GeneratorOff", new XPlaneCommand("sim/electrical/generator_1_off", "Generator 1 Off")); 
            _commands.Add("Battery1Off", new XPlaneCommand("sim/electrical/battery_1_off", "Battery 1 Off")); 
            _commands.Add("AvionicsOn", new XPlaneCommand("sim/systems/avionics_on", "Avionics Lights On")); 
            _commands.Add("AvionicsOff", new XPlaneCommand("sim/systems/avionics_off", "Avionics Lights Off")); 
            _commands.Add("CrossTieOn", new XPlaneCommand("sim/electrical/cross_tie_on", "Cross Tie On")); 
            _commands.Add("CrossTieOff", new XPlaneCommand("sim/electrical/cross_tie_off", "Cross Tie Off")); 
            _commands.Add("BeaconOn", new XPlaneCommand("sim/lights/beacon_lights_on", "Beacon Lights On")); 
            _commands.Add("BeaconOff", new XPlaneCommand("sim/lights/beacon_lights_off", "Beacon Lights Off")); 
            _commands.Add("LandingOn", new XPlaneCommand("sim/lights/landing_lights_on", "Landing Lights On")); 
            _commands.Add("LandingOff", new XPlaneCommand("sim/lights/landing_lights_off", "Landing Lights Off")); 
            _commands.Add("TaxiOn", new XPlaneCommand("sim/lights/taxi_lights_on", "Taxi Lights On")); 
            _commands.Add("TaxiOff", new XPlaneCommand("sim/lights/taxi_lights_off", "Taxi Lights Off")); 
            _commands.Add("NavOn", new XPlaneCommand("sim/lights/nav_lights_on", "Nav Lights On")); 
            _commands.Add("NavOff", new XPlaneCommand("sim/lights/nav_lights_off", "Nav Lights Off")); 
            _commands.Add("StrobeOn", new XPlaneCommand("sim/lights/strobe_lights_on", "Strobe Lights On")); 
            _commands.Add("StrobeOff", new XPlaneCommand("sim/lights/strobe_lights_off", "Strobe Lights Off")); 
            _commands.Add("FuelOn", new XPlaneCommand("sim/fuel/fuel_pumps_on", "Fuel Lights On")); 
            _commands.Add("FuelOff", new XPlaneCommand("sim/fuel/fuel_pumps_off", "Fuel Lights Off")); 
            _commands.Add("Pitot0On", new XPlaneCommand("sim/ice/pitot_heat0_on", "Pitot0 Lights On")); 
            _commands.Add("Pitot0Off", new XPlaneCommand("sim/ice/pitot_heat0_off", "Pitot0 Lights Off")); 
            _commands.Add("Pitot2On", new XPlaneCommand("sim/ice/pitot_heat_2_on", "Pitot2 Lights On")); 
            _commands.Add("Pitot2Off", new XPlaneCommand("sim/ice/pitot_heat_2_off", "Pitot2 Lights Off")); 
            // FuelValve and FuelCutoff further down both hold sim/starters/shut_down, so they
            // differ only in key and descriptive text.
            _commands.Add("FuelValve", new XPlaneCommand("sim/starters/shut_down", "Fuel Valve"));
            _commands.Add("PitchDown", new XPlaneCommand("sim/flight_controls/pitch_trim_down", "Pitch Trim Down")); 
            _commands.Add("PitchUp", new XPlaneCommand("sim/flight_controls/pitch_trim_up", "Pitch Trim Up")); 
            _commands.Add("ContactATC", new XPlaneCommand("sim/operation/contact_atc", "Contact ATC")); 
            _commands.Add("YokeAutopilot", new XPlaneCommand("sim/autopilot/servos_off_any", "Yoke AutoPilot")); 
            _commands.Add("RefUp", new XPlaneCommand("sim/instruments/ah_ref_down", "ah_ref_down")); 
            _commands.Add("RefDown", new XPlaneCommand("sim/instruments/ah_ref_up", "ah_ref_up")); 
            _commands.Add("BaroCoPilotDn", new XPlaneCommand("sim/instruments/barometer_copilot_down", "barometer_copilot_down")); 
            _commands.Add("BaroCoPilotUp", new XPlaneCommand("sim/instruments/barometer_copilot_up", "barometer_copilot_up")); 
            _commands.Add("Barometer_2992", new XPlaneCommand("sim/instruments/barometer_2992", "Barometer 2992")); 
            // StartEngine engages the starters. StopEngine sends magnetos_off, and the three
            // Magnetos keys select left, right or both through their own paths.
            _commands.Add("StartEngine", new XPlaneCommand("sim/engines/engage_starters", "Start Engine"));
            _commands.Add("StopEngine", new XPlaneCommand("sim/magnetos/magnetos_off", "Stop Engine"));
            _commands.Add("MagnetosLeft", new XPlaneCommand("sim/magnetos/magnetos_left_1", "Left Engine"));
            _commands.Add("MagnetosRight", new XPlaneCommand("sim/magnetos/magnetos_right_1", "Right Engine"));
            _commands.Add("MagnetosBoth", new XPlaneCommand("sim/magnetos/magnetos_both", "Both Engine"));
            _commands.Add("FuelCutoff", new XPlaneCommand("sim/starters/shut_down", "Shut Off"));
            _commands.Add("FuelNone", new XPlaneCommand("sim/fuel/fuel_selector_none", "None Fuel")); 
            _commands.Add("AutoBoard", new XPlaneCommand("sim/operation/auto_board", "Auto Board")); 
            _commands.Add("BaroUp", new XPlaneCommand("sim/instruments/barometer_up", "barometer_up")); 
            _commands.Add("BaroDown", new XPlaneCommand("sim/instruments/barometer_down", "barometer_down")); 
            _commands.Add("DGUp", new XPlaneCommand("sim/instruments/DG_sync_up", "DG_sync_up")); 
            _commands.Add("DGDown", new XPlaneCommand("sim/instruments/DG_sync_down", "DG_sync_down")); 
            _commands.Add("HeadingUp", new XPlaneCommand("sim/autopilot/heading_up", "heading_up")); 
            _commands.Add("HeadingDown", new XPlaneCommand("sim/autopilot/heading_down", "heading_down")); 
            // PauseOff and PauseOn are separate paths, so the caller must name the direction;
            // there is no single toggle key.
            _commands.Add("PauseOff", new XPlaneCommand("sim/operation/pause_off", "pause_off")); 
            _commands.Add("PauseOn", new XPlaneCommand("sim/operation/pause_on", "pause_on")); 
            // ADP_ keys use monitor_audio paths. AudioCom1 and AudioCom2 at the top use
            // transmit_audio paths for the COM radios, so ADP_COM1 and AudioCom1 send different
            // commands.
            _commands.Add("ADP_ADF", new XPlaneCommand("sim/audio_panel/monitor_audio_adf1", "ADF_button"));
            _commands.Add("ADP_DME", new XPlaneCommand("sim/audio_panel/monitor_audio_dme", "DME_button"));
            _commands.Add("ADP_MKR", new XPlaneCommand("sim/audio_panel/monitor_audio_mkr", "MKR_button"));
            _commands.Add("ADP_NAV1", new XPlaneCommand("sim/audio_panel/monitor_audio_nav1", "NAV1_button"));
            _commands.Add("ADP_NAV2", new XPlaneCommand("sim/audio_panel/monitor_audio_nav2", "NAV2_button"));
            _commands.Add("ADP_COM1", new XPlaneCommand("sim/audio_panel/monitor_audio_com1", "COM1_button"));
            _commands.Add("ADP_COM2", new XPlaneCommand("sim/audio_panel/monitor_audio_com2", "COM2_button"));

            // Popout_PFD sends the g1000n1 pop-out path and Popout_MFD sends the g1000n3 one,
            // matching the N1- and N3- prefixes used above.
            _commands.Add("Popout_PFD", new XPlaneCommand("sim/GPS/g1000n1_popout", "Popout_PFD"));
            _commands.Add("Popout_MFD", new XPlaneCommand("sim/GPS/g1000n3_popout", "Popout_MFD"));
        }

        /// <summary>
        /// Sends the command stored under commandKey, or does nothing if the key is absent. It is
        /// async void, so callers cannot await it or learn when the send finishes. Control returns
        /// to the caller at the first await that has not yet completed. Example:
        /// SendCommand("BeaconOn") finds the entry holding sim/lights/beacon_lights_on and passes
        /// it to the connector, while SendCommand("Beacon") finds nothing and returns.
        /// </summary>
        public async void SendCommand(string commandKey)
        {
            // An unknown key drops out here with no log and no exception. A null key behaves
            // differently, because Dictionary.ContainsKey throws ArgumentNullException for null.
            if (_commands.ContainsKey(commandKey))
            {
                // The indexer repeats the lookup, but it cannot miss: only InitializeCommands
                // writes to the table, during construction. Each call for a given key passes the
                // same stored XPlaneCommand object.
                await connector.SendCommandAsync(_commands[commandKey]);
            }
        }
    }
}
