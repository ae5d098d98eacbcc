/*
 * Builds the window's whole visual tree in code and wires its event handlers. InitializeComponent
 * creates one root Grid and calls a Build method for each screen, and each of them adds at least
 * one child to that root. The Build methods assign the internal element fields so that handlers
 * elsewhere can reach those elements. Only MainFrame starts visible, and every other screen is
 * added Collapsed until a handler shows it. AddResources runs last: it registers element names for
 * FindName and stores fade-in storyboards for the menu tiles. Several sliders and text boxes are
 * bound two-way to DeviceData.Instance through BindToDeviceData.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Windows.Shapes;
using RenneRia.DeviceSettings;

namespace RenneRia
{
    public partial class MainWindow
    {
        #region ── Named Elements ──────────────────────────────────────────

        // Main frame
        internal Grid MainFrame;
        /// <summary>
        /// The template set in BuildMainFrame replaces the standard chrome, so this button draws
        /// only a white Path named RefreshPath.
        /// </summary>
        internal Button RefreshButton;
        /// <summary>
        /// Stacks the tile containers vertically in the order BuildMainFrame adds them, followed by
        /// the unnamed Logs and Updates click rectangles.
        /// </summary>
        internal StackPanel MainFrameButton;
        /// <summary>
        /// Each *TileContainer Grid pairs its named tile Rectangle with an unnamed click Rectangle
        /// that is added after it and so lies above it.
        /// </summary>
        internal Grid DevicesTileContainer;
        internal Rectangle DevicesTile;
        internal Grid SkyviewTileContainer;
        internal Rectangle SkyviewTile;
        internal Grid ComingSoonTileContainer;
        internal Rectangle ComingSoonTile;
        internal Grid FlightChecklistTileContainer;
        internal Rectangle FlightChecklistTile;
        internal Grid CalibrationTileContainer;
        internal Rectangle CalibrationTile;
        /// <summary>
        /// A TextBlock used as a button: it reacts to MouseLeftButtonDown because a TextBlock has
        /// no Click event.
        /// </summary>
        internal TextBlock KioskButton;
        internal Grid ProfileHeaderRow;
        internal TextBlock ProfileAvatarText;
        internal TextBlock ProfileNameDisplay;
        internal TextBlock ProfileSubLabel;
        internal Path ProfileChevron;
        /// <summary>
        /// This same RotateTransform instance is ProfileChevron's RenderTransform, so changing its
        /// Angle rotates the chevron in place.
        /// </summary>
        internal RotateTransform ChevronRotate;
        /// <summary>
        /// Holds the profile picker, the profile add and save controls, and the registration
        /// inputs. These stack under the header row in the order they are added.
        /// </summary>
        internal StackPanel ProfileExpandSection;
        internal ComboBox ProfileComboBox;
        internal TextBox NewProfileInput;
        internal Button AddProfileButton;
        internal Button SaveProfileButton;
        internal TextBox RegistrationTailNumberInput;
        internal PasswordBox RegistrationPasswordInput;
        internal Button RegisterButton;
        internal Button LoginButton;
        internal TextBlock RegistrationStatusText;

        // Device selection frame
        internal Grid DeviceFrame;
        /// <summary>
        /// BackButtonOverlay2 to 4 and 16 share this overlay's handler. Overlays 5 to 15, on device
        /// subframes, use DeviceBackButtonOverlay_MouseLeftButtonDown.
        /// </summary>
        internal Rectangle BackButtonOverlay;
        internal ComboBox AircraftSelector;
        internal ComboBoxItem C172G1000Item;
        internal ComboBoxItem C172BasicItem;
        internal Grid RudderGrid;
        /// <summary>
        /// Each *StatusIndicator Ellipse is created as the first child of its device Grid by
        /// AddDevicePanel and is assigned through its out parameter.
        /// </summary>
        internal Ellipse RudderStatusIndicator;
        internal Grid IGPGrid;
        internal Ellipse IgnitionStatusIndicator;
        internal Grid YokeGrid;
        internal Ellipse YokeStatusIndicator;
        internal Grid TrimGrid;
        internal Ellipse TrimWheelStatusIndicator;
        internal Grid G1000Grid;
        /// <summary>
        /// Belongs to G1000Grid, as do XFDDeviceName and XFDDevicePicture, which are added after
        /// it.
        /// </summary>
        internal Ellipse XFDStatusIndicator;
        internal TextBlock XFDDeviceName;
        internal Image XFDDevicePicture;
        internal Grid ThrottleGrid;
        internal Ellipse ThrottleStatusIndicator;
        internal Grid CompassGrid;
        internal Ellipse CompassStatusIndicator;
        internal Grid FlapsGrid;
        internal Ellipse FlapsStatusIndicator;
        internal Grid MIPGrid;
        internal Ellipse MIPStatusIndicator;
        internal Grid HobbsGrid;
        internal Ellipse HobbsStatusIndicator;
        internal Grid SwitchPanelGrid;
        internal Ellipse SwitchPanelStatusIndicator;
        internal Grid CircuitBreakerGrid;
        internal Ellipse BreakerStatusIndicator;
        /// <summary>
        /// BrakerPanelText and CbpImage sit in CircuitBreakerGrid after its status Ellipse, so they
        /// draw above it.
        /// </summary>
        internal TextBlock BrakerPanelText;
        internal Image CbpImage;
        internal Grid ParkingBrakeGrid;
        internal Ellipse ParkingBrakeStatusIndicator;
        internal Grid FuelTankGrid;
        internal Ellipse FuelTankStatusIndicator;
        internal Grid EltSwitchGrid;
        internal Ellipse EltStatusIndicator;
        internal Grid AudioPanelGrid;
        internal Ellipse AudioPanelStatusIndicator;

        // Logs frame
        internal Grid LogsFrame;
        internal Rectangle BackButtonOverlay2;
        /// <summary>
        /// A plain Rectangle added before LogPad2, so it lies beneath the scrolling message list in
        /// the same cell.
        /// </summary>
        internal Rectangle LogPad;
        internal Border LogPad2;
        internal ScrollViewer MessageScrollViewer;
        /// <summary>
        /// Rows appended here appear in the Logs frame. MessageScrollViewer wraps this panel and
        /// LogPad2 wraps the viewer.
        /// </summary>
        internal StackPanel MessageList;

        // Updates frame
        internal Grid UpdatesFrame;
        internal Rectangle BackButtonOverlay3;
        internal Rectangle UpdatePad;
        internal Border LogPad3;
        internal ScrollViewer MessageScrollViewer2;
        /// <summary>
        /// Counterpart of MessageList for the Updates frame, wrapped the same way by
        /// MessageScrollViewer2 and LogPad3.
        /// </summary>
        internal StackPanel MessageList2;

        // Password gate
        internal Border DevicePassword;
        /// <summary>
        /// The Child of the DevicePassword Border. The Border carries the Collapsed visibility, so
        /// showing the gate means changing DevicePassword, not this Grid.
        /// </summary>
        internal Grid PasswordGate;
        internal Rectangle GateBackButtonOverlay;
        internal PasswordBox AccessPasswordBox;
        internal TextBlock PasswordErrorText;

        // Popout frame
        internal Grid SkyviewFrame;
        internal Rectangle BackButtonOverlay4;

        // Rudder frame
        internal Grid RudderFrame;
        internal Rectangle BackButtonOverlay5;
        internal StackPanel RudderFrameContent;
        internal TextBlock YawCurrentDisplay;
        internal TextBlock YawMaxDisplay;
        internal TextBlock YawMinDisplay;
        internal TextBlock LeftCurrentDisplay;
        internal TextBlock LeftMinDisplay;
        internal TextBlock LeftMaxDisplay;
        internal TextBlock RightCurrentDisplay;
        internal TextBlock RightMinDisplay;
        internal TextBlock RightMaxDisplay;
        internal ProgressBar ProgressBarYawRight;
        internal ProgressBar ProgressBarYawLeft;
        internal ProgressBar ProgressBarLeftLeft;
        internal ProgressBar ProgressBarLeftRight;
        internal ProgressBar ProgressBarRightLeft;
        internal ProgressBar ProgressBarRightRight;
        internal ComboBox MyDropdownRudder;
        internal TextBlock MaxLeftDisplay;
        internal Slider MaxLeftSlider;
        internal TextBlock MaxRightDisplay;
        internal Slider MaxRightSlider;
        internal TextBlock RudTrimDisplay;
        internal Slider GroundRTrimSlider;
        internal TextBlock AirLevelDisplay_Copy;
        internal Slider AirMaxSlider;
        internal TextBlock AirLevelDisplay_Copy1;
        internal Slider AirTrim;

        // Trim frame
        internal Grid TrimFrame;
        internal Rectangle BackButtonOverlay6;
        /// <summary>
        /// Placed inside TrimFrame and filled by BuildTrimFrame.
        /// </summary>
        internal StackPanel YokeFrameContent;
        internal ToggleButton LockToggleButton;
        internal ProgressBar Sensitivity;
        internal TextBlock CenterIndicator;
        internal ComboBox MyDropdown;
        /// <summary>
        /// Fill of an unnamed Rectangle in the trim content. Only this brush and its four stops are
        /// kept, so code changes that drawing through them.
        /// </summary>
        internal LinearGradientBrush DeviceSplitBrush;
        /// <summary>
        /// The brush holds these four stops in the order TopStop, TopStopEnd, BottomStop,
        /// BottomStopEnd.
        /// </summary>
        internal GradientStop TopStop;
        internal GradientStop TopStopEnd;
        internal GradientStop BottomStop;
        internal GradientStop BottomStopEnd;
        internal ProgressBar Sensitivity_Copy;

        // Yoke frame
        internal Grid YokeFrame;
        internal Rectangle BackButtonOverlay7;
        /// <summary>
        /// Placed inside YokeFrame and filled by BuildYokeFrame.
        /// </summary>
        internal StackPanel TrimFrameContent;
        internal TextBlock RollCurrentDisplay;
        internal TextBlock RollMinDisplay;
        internal TextBlock RollMaxDisplay;
        internal TextBlock PitchCurrentDisplay;
        internal TextBlock PitchMinDisplay;
        internal TextBlock PitchMaxDisplay;
        internal ProgressBar ProgressBarRollMax;
        internal ProgressBar ProgressBarRollMin;
        internal ProgressBar ProgressBarRollMax_Copy;
        internal ProgressBar ProgressBarPitchMin;
        internal ComboBox YokeDropdown;
        internal TextBlock ClimbDisplay;
        internal Slider ClimbSlider;
        internal TextBlock DLTDisplay;
        internal Slider DLTSlider;
        internal TextBlock DescendDisplay;
        internal Slider DescendSlider;
        internal TextBlock FlareDisplay;
        internal Slider FlareSlider;

        // XFD frame
        internal Grid XFDFrame;
        internal Rectangle BackButtonOverlay8;
        internal StackPanel XFDFrameContent;
        internal Image XFDProductPicture;
        internal Button SIXPackButton;
        internal Button XFDButton;

        // Throttle frame
        internal Grid ThrottleFrame;
        internal Rectangle BackButtonOverlay9;
        internal StackPanel ThrottleFrameContent;
        internal TextBlock TCurrentValue;
        internal TextBlock TMinValue;
        internal TextBlock TMaxValue;
        internal TextBlock MCurrentValue;
        internal TextBlock MMinValue;
        internal TextBlock MMaxValue;
        internal ProgressBar Throttle;
        internal ProgressBar Mixture;
        internal ComboBox ThrottleDropdown;

        // Compass frame
        internal Grid CompassFrame;
        internal Rectangle BackButtonOverlay10;
        internal StackPanel CompassFrameContent;

        // Flaps frame
        internal Grid FlapsFrame;
        internal Rectangle BackButtonOverlay11;
        internal StackPanel FlapsFrameContent;
        internal TextBlock TenDegree;
        internal TextBlock TwentyDegree;
        internal ComboBox FlapsDropdown;

        // Hobbs frame
        internal Grid HobbsFrame;
        internal Rectangle BackButtonOverlay12;
        internal StackPanel HobbsFrameContent;
        /// <summary>
        /// Its Checked and Unchecked events drive the same handlers as EngineButton and
        /// ElectricalButton.
        /// </summary>
        internal ToggleButton HobbsSwitchToggle;
        internal Button EngineButton;
        internal Button ElectricalButton;

        // Switch panel frame
        internal Grid SwitchPanelFrame;
        internal Rectangle BackButtonOverlay13;
        internal StackPanel SwitchPanelFrameContent;
        internal TextBlock Pedestal;
        internal TextBlock DLTDisplay2;
        internal TextBlock AVIONICS;
        internal TextBlock SWCB;

        // MIP frame
        internal Grid MIPFrame;
        internal Rectangle BackButtonOverlay14;
        internal StackPanel MIPFrameContent;

        // Circuit breaker frame
        internal Grid CircuitBreakerFrame;
        internal Rectangle BackButtonOverlay15;
        internal StackPanel CircuitBreakerFrameContent;
        internal Image ProductImage;
        internal Button IGPButton;
        internal Button BRKButton;

        // Calibration frame
        internal Grid CalibrationFrame;
        /// <summary>
        /// The three Btn_* grids act as buttons through MouseLeftButtonDown. The in-flight and
        /// factory grids also hold a shade Rectangle and a badge Border drawn over their base
        /// Rectangle.
        /// </summary>
        internal Grid Btn_PreFlightCalibration;
        internal Rectangle PreFlightCalibrationB;
        internal Grid Btn_InFlightCalibration;
        internal Rectangle InFlightCalibrationB;
        internal Rectangle InFlightLockedShade;
        internal Border InFlightLockedBadge;
        internal Grid Btn_FactoryCalibration;
        internal Rectangle FactoryCalibrationB;
        internal Rectangle FactoryLockedShade;
        internal Border FactoryLockedBadge;

        // Factory frame
        internal Grid FactoryFrame;
        /// <summary>
        /// Its SelectionChanged handler is wired in BuildFactoryFrame, alongside
        /// ActiveProfileCombo's.
        /// </summary>
        internal ComboBox TailNumberCombo;
        internal ComboBox ActiveProfileCombo;
        internal TextBlock ProfileCountLabel;
        internal StackPanel ProfileListPanel;
        internal TextBox NewProfileNameBox;
        internal TextBlock StatusMessage;

        // Kiosk frame
        internal Grid KioskFrame;
        internal Rectangle BackButtonOverlay16;

        #endregion

        #region ── Layout ──────────────────────────────────────────────────

        /// <summary>
        /// None of the Build methods sets Grid.Row or Grid.Column, so every screen shares the
        /// root's single cell, and later children draw above earlier ones.
        /// </summary>
        private void InitializeComponent()
        {
            Loaded += Window_Loaded;

            var root = new Grid();

            BuildMainFrame(root);
            BuildDeviceFrame(root);
            BuildLogsFrame(root);
            BuildUpdatesFrame(root);
            BuildPasswordGate(root);
            BuildSkyviewFrame(root);
            BuildRudderFrame(root);
            BuildTrimFrame(root);
            BuildYokeFrame(root);
            BuildXFDFrame(root);
            BuildThrottleFrame(root);
            BuildCompassFrame(root);
            BuildFlapsFrame(root);
            BuildHobbsFrame(root);
            BuildSwitchPanelFrame(root);
            BuildMIPFrame(root);
            BuildCircuitBreakerFrame(root);
            BuildCalibrationFrame(root);
            BuildFactoryFrame(root);
            BuildKioskFrame(root);
            AddResources();

            Content = root;
        }

        private void BuildMainFrame(Panel root)
        {
            // Uses AddTo rather than AddFrame, so this screen keeps the default Visible state and
            // is the one shown at start.
            MainFrame = AddTo(root, new Grid());

            // The logo image is not kept in a field; its handler is the only link to it.
            AddImage(MainFrame, DaldatroLogo_MouseLeftButtonDown);
            RefreshButton = AddButton(MainFrame, RefreshButton_Click);
            // RefreshButton_Click spins the Path its template names RefreshPath.
            var refreshPath = new FrameworkElementFactory(typeof(Path), "RefreshPath");
            refreshPath.SetValue(Path.DataProperty, Geometry.Parse("M 8,2 A 6,6 0 1 0 14,8 L 12,8 A 4,4 0 1 1 8,4 L 8,6 L 11,3 L 8,0 Z"));
            refreshPath.SetValue(Shape.FillProperty, Brushes.White);
            // The template's VisualTree is the Path alone. It has no ContentPresenter, border or
            // background, so any Content set on the button is never drawn.
            RefreshButton.Template = new ControlTemplate(typeof(Button)) { VisualTree = refreshPath };
            // The Insert and Remove buttons are not stored. Only their Click handlers refer to
            // them.
            AddButton(MainFrame, Insert_Click);
            AddButton(MainFrame, Remove_Click);

            MainFrameButton = AddTo(MainFrame, new StackPanel());

            DevicesTileContainer = AddTo(MainFrameButton, new Grid());
            DevicesTile = AddTo(DevicesTileContainer, new Rectangle());
            // Added after DevicesTile in the same container, so this unnamed Rectangle is on top
            // and is the one carrying the click handler. The four tiles below follow the same
            // pattern.
            AddRectangle(DevicesTileContainer, DevicesTile_Click);

            SkyviewTileContainer = AddTo(MainFrameButton, new Grid());
            SkyviewTile = AddTo(SkyviewTileContainer, new Rectangle());
            AddRectangle(SkyviewTileContainer, SkyviewTile_Click);

            ComingSoonTileContainer = AddTo(MainFrameButton, new Grid());
            ComingSoonTile = AddTo(ComingSoonTileContainer, new Rectangle());
            AddRectangle(ComingSoonTileContainer, ComingSoonTile_Click);

            FlightChecklistTileContainer = AddTo(MainFrameButton, new Grid());
            FlightChecklistTile = AddTo(FlightChecklistTileContainer, new Rectangle());
            AddRectangle(FlightChecklistTileContainer, FlightChecklistTile_Click);

            CalibrationTileContainer = AddTo(MainFrameButton, new Grid());
            CalibrationTile = AddTo(CalibrationTileContainer, new Rectangle());
            AddRectangle(CalibrationTileContainer, CalibrationTile_Click);

            // The Logs and Updates tiles.
            AddRectangle(MainFrameButton, LogsTile_Click);
            AddRectangle(MainFrameButton, UpdatesTile_Click);

            // Left and right clicks on this one Image go to two different handlers.
            Image logsImage = AddImage(MainFrame, Image_MouseLeftButtonDown);
            logsImage.MouseRightButtonDown += Logs;

            KioskButton = AddTo(MainFrame, new TextBlock());
            // KioskMenuClick is also a Click handler in BuildKioskFrame. A method group can serve
            // both delegate types only if its second parameter is RoutedEventArgs or a base of it.
            KioskButton.MouseLeftButtonDown += KioskMenuClick;

            ProfileHeaderRow = AddTo(MainFrame, new Grid());
            // Mouse-down events raised on the avatar, name, sub-label or chevron route up to this
            // Grid, so a click anywhere in the row reaches this handler.
            ProfileHeaderRow.MouseLeftButtonDown += ProfileHeader_MouseLeftButtonDown;
            ProfileAvatarText = AddTo(ProfileHeaderRow, new TextBlock());
            ProfileNameDisplay = AddTo(ProfileHeaderRow, new TextBlock());
            ProfileSubLabel = AddTo(ProfileHeaderRow, new TextBlock());
            // Created before the Path so the initializer can set it as RenderTransform while the
            // field keeps a reference for later rotation.
            ChevronRotate = new RotateTransform();
            ProfileChevron = AddTo(ProfileHeaderRow, new Path { RenderTransform = ChevronRotate });

            ProfileExpandSection = AddTo(MainFrame, new StackPanel());
            ProfileComboBox = AddTo(ProfileExpandSection, new ComboBox());
            // Subscribed after the box is created and while it is still empty, so construction
            // itself triggers no selection change.
            ProfileComboBox.SelectionChanged += ProfileComboBox_SelectionChanged;
            NewProfileInput = AddTo(ProfileExpandSection, new TextBox());
            NewProfileInput.KeyDown += NewProfileInput_KeyDown;
            AddProfileButton = AddButton(ProfileExpandSection, AddProfileButton_Click);
            SaveProfileButton = AddButton(ProfileExpandSection, SaveProfileButton_Click);
            RegistrationTailNumberInput = AddTo(ProfileExpandSection, new TextBox());
            RegistrationPasswordInput = AddTo(ProfileExpandSection, new PasswordBox());
            // The registration controls follow the profile controls in the same StackPanel, so
            // they stack below them.
            RegisterButton = AddButton(ProfileExpandSection, RegisterButton_Click);
            LoginButton = AddButton(ProfileExpandSection, LoginButton_Click);
            RegistrationStatusText = AddTo(ProfileExpandSection, new TextBlock());
        }

        private void BuildDeviceFrame(Panel root)
        {
            // Like every AddFrame screen, this one starts Collapsed and stays hidden until a
            // handler changes its Visibility.
            DeviceFrame = AddFrame(root);
            // Both the image and the overlay rectangle act as a way back, each with its own
            // handler. The rectangle is added second, so it lies above the image.
            AddImage(DeviceFrame, Back_MouseLeftButtonDown);
            BackButtonOverlay = AddRectangle(DeviceFrame, BackButtonOverlay_MouseLeftButtonDown);

            AircraftSelector = AddTo(DeviceFrame, new ComboBox());
            AircraftSelector.SelectionChanged += AircraftSelector_SelectionChanged;
            // The two items are created and added in this order. Index 0 is C172G1000Item and
            // index 1 is C172BasicItem, so any code that selects by index depends on this order.
            // AircraftSelector_SelectionChanged reads the choice from the item's Tag.
            C172G1000Item = new ComboBoxItem { Tag = "G1000" };
            C172BasicItem = new ComboBoxItem { Tag = "C172" };
            AircraftSelector.Items.Add(C172G1000Item);
            AircraftSelector.Items.Add(C172BasicItem);

            // Each call adds a Grid with its click handler and an Ellipse as its first child, and
            // assigns that Ellipse to the out field.
            RudderGrid = AddDevicePanel(DeviceFrame, Rudder_MouseLeftButtonDown, out RudderStatusIndicator);
            IGPGrid = AddDevicePanel(DeviceFrame, IgnitionPanel_MouseLeftButtonDown, out IgnitionStatusIndicator);
            YokeGrid = AddDevicePanel(DeviceFrame, Yoke_MouseLeftButtonDown, out YokeStatusIndicator);
            TrimGrid = AddDevicePanel(DeviceFrame, Trim_MouseLeftButtonDown, out TrimWheelStatusIndicator);

            // The name text and picture are added after the Ellipse, so they draw above it within
            // G1000Grid.
            G1000Grid = AddDevicePanel(DeviceFrame, G1000_MouseLeftButtonDown, out XFDStatusIndicator);
            XFDDeviceName = AddTo(G1000Grid, new TextBlock());
            XFDDevicePicture = AddTo(G1000Grid, new Image());

            ThrottleGrid = AddDevicePanel(DeviceFrame, Throttle_MouseLeftButtonDown, out ThrottleStatusIndicator);
            CompassGrid = AddDevicePanel(DeviceFrame, Compass_MouseLeftButtonDown, out CompassStatusIndicator);
            FlapsGrid = AddDevicePanel(DeviceFrame, Flaps_MouseLeftButtonDown, out FlapsStatusIndicator);
            MIPGrid = AddDevicePanel(DeviceFrame, MIP_MouseLeftButtonDown, out MIPStatusIndicator);
            HobbsGrid = AddDevicePanel(DeviceFrame, Hobbs_MouseLeftButtonDown, out HobbsStatusIndicator);
            SwitchPanelGrid = AddDevicePanel(DeviceFrame, SwitchPanel_MouseLeftButton, out SwitchPanelStatusIndicator);

            CircuitBreakerGrid = AddDevicePanel(DeviceFrame, CircuitBreaker_MouseLeftButtonDown, out BreakerStatusIndicator);
            // As with G1000Grid, the extra children follow the status Ellipse in
            // CircuitBreakerGrid.
            BrakerPanelText = AddTo(CircuitBreakerGrid, new TextBlock());
            CbpImage = AddTo(CircuitBreakerGrid, new Image());

            ParkingBrakeGrid = AddDevicePanel(DeviceFrame, ParkingBrake_MouseLeftButtonDown, out ParkingBrakeStatusIndicator);
            FuelTankGrid = AddDevicePanel(DeviceFrame, FuelTank_MouseLeftButtonDown, out FuelTankStatusIndicator);
            EltSwitchGrid = AddDevicePanel(DeviceFrame, EltSwitch_MouseLeftButtonDown, out EltStatusIndicator);
            AudioPanelGrid = AddDevicePanel(DeviceFrame, AudioPanel_MouseLeftButtonDown, out AudioPanelStatusIndicator);
        }

        private void BuildLogsFrame(Panel root)
        {
            LogsFrame = AddFrame(root);
            AddImage(LogsFrame, Back_MouseLeftButtonDown);
            BackButtonOverlay2 = AddRectangle(LogsFrame, BackButtonOverlay_MouseLeftButtonDown);
            // Added before LogPad2, so it sits behind the message list.
            LogPad = AddTo(LogsFrame, new Rectangle());

            // Built inside out: the StackPanel becomes the ScrollViewer's Content and the viewer
            // becomes the Border's Child. Only the Border goes through AddTo, because neither
            // ScrollViewer nor Border is a Panel.
            MessageList = new StackPanel();
            MessageScrollViewer = new ScrollViewer { Content = MessageList };
            LogPad2 = AddTo(LogsFrame, new Border { Child = MessageScrollViewer });
        }

        private void BuildUpdatesFrame(Panel root)
        {
            // Mirrors BuildLogsFrame with its own field set, so the two message lists never share
            // elements.
            UpdatesFrame = AddFrame(root);
            AddImage(UpdatesFrame, Back_MouseLeftButtonDown);
            BackButtonOverlay3 = AddRectangle(UpdatesFrame, BackButtonOverlay_MouseLeftButtonDown);
            UpdatePad = AddTo(UpdatesFrame, new Rectangle());

            MessageList2 = new StackPanel();
            MessageScrollViewer2 = new ScrollViewer { Content = MessageList2 };
            LogPad3 = AddTo(UpdatesFrame, new Border { Child = MessageScrollViewer2 });
        }

        private void BuildPasswordGate(Panel root)
        {
            // A Border is not a Panel, so the gate Grid is set as its Child. The Border itself is
            // collapsed here instead of going through AddFrame.
            PasswordGate = new Grid();
            DevicePassword = AddTo(root, new Border { Child = PasswordGate, Visibility = Visibility.Collapsed });

            // The image and the overlay rectangle share one handler here, unlike the other
            // screens.
            AddImage(PasswordGate, GateBackButtonOverlay_MouseLeftButtonDown);
            GateBackButtonOverlay = AddRectangle(PasswordGate, GateBackButtonOverlay_MouseLeftButtonDown);

            AccessPasswordBox = AddTo(PasswordGate, new PasswordBox());
            // Keys typed in the box reach AccessPasswordBox_KeyDown, and the unlock button below
            // is the other path to UnlockButton_Click.
            AccessPasswordBox.KeyDown += AccessPasswordBox_KeyDown;
            PasswordErrorText = AddTo(PasswordGate, new TextBlock());
            AddButton(PasswordGate, UnlockButton_Click);
        }

        private void BuildSkyviewFrame(Panel root)
        {
            // The buttons in this screen are stored in no fields, so only their handlers refer to
            // them.
            SkyviewFrame = AddFrame(root);
            AddImage(SkyviewFrame, Back_MouseLeftButtonDown);
            BackButtonOverlay4 = AddRectangle(SkyviewFrame, BackButtonOverlay_MouseLeftButtonDown);

            // PFD popout
            AddButton(SkyviewFrame, PFDPopoutPFDButton);
            AddButton(SkyviewFrame, PFDPopoutSixPackButton);
            // CloseG1000Button and CloseSixPackButton are wired here and again in the MFD group,
            // so two separate buttons run each of these handlers.
            AddButton(SkyviewFrame, CloseG1000Button);
            AddButton(SkyviewFrame, CloseSixPackButton);
            // Two-way bound to DeviceData.PFDDisplayValue, with typed input filtered by
            // NumericTextBox_PreviewTextInput.
            AddNumericTextBox(SkyviewFrame, nameof(DeviceData.PFDDisplayValue));

            // MFD popout
            AddButton(SkyviewFrame, MFDPopoutPFDButton);
            AddButton(SkyviewFrame, MFDPopoutSixPackButton);
            AddButton(SkyviewFrame, CloseG1000Button);
            AddButton(SkyviewFrame, CloseSixPackButton);
            AddNumericTextBox(SkyviewFrame, nameof(DeviceData.MFDDisplayValue));

            // MIP popout
            AddButton(SkyviewFrame, PopoutMIPButton);
            AddButton(SkyviewFrame, CloseMIPButton);
            AddNumericTextBox(SkyviewFrame, nameof(DeviceData.MIPDisplayValue));

            // The four MIP arrow buttons and the EFIS and rotate buttons that follow are stored in
            // no fields.
            AddButton(SkyviewFrame, MIPUp);
            AddButton(SkyviewFrame, MIPLeft);
            AddButton(SkyviewFrame, MIPRight);
            AddButton(SkyviewFrame, MIPDown);
            AddButton(SkyviewFrame, IdentifyButton);
            AddButton(SkyviewFrame, SetScreenButton);
            AddButton(SkyviewFrame, InsertEFISButton);
            AddButton(SkyviewFrame, ResetEfisButton);
            AddButton(SkyviewFrame, RotateGrid_Click);
        }

        private void BuildRudderFrame(Panel root)
        {
            RudderFrame = AddFrame(root);
            AddImage(RudderFrame, Back_MouseLeftButtonDown);
            // Device subframes return through DeviceBackButtonOverlay_MouseLeftButtonDown, while
            // the image still uses Back_MouseLeftButtonDown.
            BackButtonOverlay5 = AddRectangle(RudderFrame, DeviceBackButtonOverlay_MouseLeftButtonDown);

            // Everything in the rudder screen stacks vertically in this panel in the order added,
            // so inserting a control here shifts every one after it.
            RudderFrameContent = AddTo(RudderFrame, new StackPanel());
            YawCurrentDisplay = AddTo(RudderFrameContent, new TextBlock());
            YawMaxDisplay = AddTo(RudderFrameContent, new TextBlock());
            YawMinDisplay = AddTo(RudderFrameContent, new TextBlock());
            LeftCurrentDisplay = AddTo(RudderFrameContent, new TextBlock());
            LeftMinDisplay = AddTo(RudderFrameContent, new TextBlock());
            LeftMaxDisplay = AddTo(RudderFrameContent, new TextBlock());
            RightCurrentDisplay = AddTo(RudderFrameContent, new TextBlock());
            RightMinDisplay = AddTo(RudderFrameContent, new TextBlock());
            RightMaxDisplay = AddTo(RudderFrameContent, new TextBlock());
            ProgressBarYawRight = AddTo(RudderFrameContent, new ProgressBar());
            ProgressBarYawLeft = AddTo(RudderFrameContent, new ProgressBar());
            // RudderHCSave sits between the yaw bars and the left and right brake bars.
            AddButton(RudderFrameContent, RudderHCSave);
            ProgressBarLeftLeft = AddTo(RudderFrameContent, new ProgressBar());
            ProgressBarLeftRight = AddTo(RudderFrameContent, new ProgressBar());
            ProgressBarRightLeft = AddTo(RudderFrameContent, new ProgressBar());
            ProgressBarRightRight = AddTo(RudderFrameContent, new ProgressBar());
            MyDropdownRudder = AddTo(RudderFrameContent, new ComboBox());
            AddButton(RudderFrameContent, SwapYawClick);
            AddButton(RudderFrameContent, SwapBrakesClick);

            MaxLeftDisplay = AddTo(RudderFrameContent, new TextBlock());
            MaxLeftSlider = AddTo(RudderFrameContent, new Slider());
            // Two-way bound, so moving the slider writes DeviceData.GroundLeftSLider on
            // DeviceData.Instance. The right, air-max and air-trim sliders follow the same
            // pattern.
            BindToDeviceData(MaxLeftSlider, RangeBase.ValueProperty, nameof(DeviceData.GroundLeftSLider));
            MaxRightDisplay = AddTo(RudderFrameContent, new TextBlock());
            MaxRightSlider = AddTo(RudderFrameContent, new Slider());
            BindToDeviceData(MaxRightSlider, RangeBase.ValueProperty, nameof(DeviceData.GroundRightSLider));
            RudTrimDisplay = AddTo(RudderFrameContent, new TextBlock());
            GroundRTrimSlider = AddTo(RudderFrameContent, new Slider());
            // Of the rudder sliders, only the ground trim slider has a ValueChanged handler at
            // construction. The others are bound to DeviceData.
            GroundRTrimSlider.ValueChanged += GroundRTrimSlider_ValueChanged;
            AirLevelDisplay_Copy = AddTo(RudderFrameContent, new TextBlock());
            AirMaxSlider = AddTo(RudderFrameContent, new Slider());
            BindToDeviceData(AirMaxSlider, RangeBase.ValueProperty, nameof(DeviceData.AirLeftRightSLider));
            AirLevelDisplay_Copy1 = AddTo(RudderFrameContent, new TextBlock());
            AirTrim = AddTo(RudderFrameContent, new Slider());
            BindToDeviceData(AirTrim, RangeBase.ValueProperty, nameof(DeviceData.AirTrimSLider));
            // The two final buttons save the rudder settings and run InFlightButton_Click.
            AddButton(RudderFrameContent, RudderFCSave);
            AddButton(RudderFrameContent, InFlightButton_Click);
        }

        private void BuildTrimFrame(Panel root)
        {
            // Trim and yoke screens each place their content in a panel whose field name belongs
            // to the other screen.
            TrimFrame = AddFrame(root);
            AddImage(TrimFrame, Back_MouseLeftButtonDown);
            BackButtonOverlay6 = AddRectangle(TrimFrame, DeviceBackButtonOverlay_MouseLeftButtonDown);

            YokeFrameContent = AddTo(TrimFrame, new StackPanel());
            LockToggleButton = AddTo(YokeFrameContent, new ToggleButton());
            // Uses Click rather than Checked or Unchecked, so the handler runs on user clicks but
            // not when code sets IsChecked.
            LockToggleButton.Click += LockToggleButton_Click;
            Sensitivity = AddTo(YokeFrameContent, new ProgressBar());
            CenterIndicator = AddTo(YokeFrameContent, new TextBlock());
            AddButton(YokeFrameContent, TrimCenterSave);
            AddButton(YokeFrameContent, SwapTrim);
            MyDropdown = AddTo(YokeFrameContent, new ComboBox());

            // The stops are created first so the fields and the brush's collection hold the same
            // instances. Changing a field's Offset or Color therefore changes the brush.
            TopStop = new GradientStop();
            TopStopEnd = new GradientStop();
            BottomStop = new GradientStop();
            BottomStopEnd = new GradientStop();
            DeviceSplitBrush = new LinearGradientBrush(new GradientStopCollection { TopStop, TopStopEnd, BottomStop, BottomStopEnd });
            // This Rectangle is not stored, so code reaches it only through DeviceSplitBrush.
            AddTo(YokeFrameContent, new Rectangle { Fill = DeviceSplitBrush });

            Sensitivity_Copy = AddTo(YokeFrameContent, new ProgressBar());
        }

        private void BuildYokeFrame(Panel root)
        {
            // Holds the roll and pitch displays and bars, save and swap buttons, and the slider
            // set below.
            YokeFrame = AddFrame(root);
            AddImage(YokeFrame, Back_MouseLeftButtonDown);
            BackButtonOverlay7 = AddRectangle(YokeFrame, DeviceBackButtonOverlay_MouseLeftButtonDown);

            TrimFrameContent = AddTo(YokeFrame, new StackPanel());
            RollCurrentDisplay = AddTo(TrimFrameContent, new TextBlock());
            RollMinDisplay = AddTo(TrimFrameContent, new TextBlock());
            RollMaxDisplay = AddTo(TrimFrameContent, new TextBlock());
            PitchCurrentDisplay = AddTo(TrimFrameContent, new TextBlock());
            PitchMinDisplay = AddTo(TrimFrameContent, new TextBlock());
            PitchMaxDisplay = AddTo(TrimFrameContent, new TextBlock());
            ProgressBarRollMax = AddTo(TrimFrameContent, new ProgressBar());
            ProgressBarRollMin = AddTo(TrimFrameContent, new ProgressBar());
            ProgressBarRollMax_Copy = AddTo(TrimFrameContent, new ProgressBar());
            ProgressBarPitchMin = AddTo(TrimFrameContent, new ProgressBar());
            // YokeHCSave sits after the four bars and before the dropdown and swap buttons.
            AddButton(TrimFrameContent, YokeHCSave);
            YokeDropdown = AddTo(TrimFrameContent, new ComboBox());
            AddButton(TrimFrameContent, SwapRollClick);
            AddButton(TrimFrameContent, SwapPitchClick);
            AddButton(TrimFrameContent, ClearButton);

            // None of the four sliders in this group is bound or has a handler at construction.
            ClimbDisplay = AddTo(TrimFrameContent, new TextBlock());
            ClimbSlider = AddTo(TrimFrameContent, new Slider());
            // The drift correction and reset buttons sit between the climb slider and the DLT
            // slider.
            AddButton(TrimFrameContent, DriftCorrectionButton);
            AddButton(TrimFrameContent, DriftResetButton);
            DLTDisplay = AddTo(TrimFrameContent, new TextBlock());
            DLTSlider = AddTo(TrimFrameContent, new Slider());
            DescendDisplay = AddTo(TrimFrameContent, new TextBlock());
            DescendSlider = AddTo(TrimFrameContent, new Slider());
            FlareDisplay = AddTo(TrimFrameContent, new TextBlock());
            FlareSlider = AddTo(TrimFrameContent, new Slider());
            // The two final buttons save the yoke settings and run InFlightButton_Click_Yoke.
            AddButton(TrimFrameContent, YokeFCSave);
            AddButton(TrimFrameContent, InFlightButton_Click_Yoke);
        }

        private void BuildXFDFrame(Panel root)
        {
            // Shows a product picture and four buttons in one vertical stack.
            XFDFrame = AddFrame(root);
            AddImage(XFDFrame, Back_MouseLeftButtonDown);
            BackButtonOverlay8 = AddRectangle(XFDFrame, DeviceBackButtonOverlay_MouseLeftButtonDown);

            XFDFrameContent = AddTo(XFDFrame, new StackPanel());
            XFDProductPicture = AddTo(XFDFrameContent, new Image());
            AddButton(XFDFrameContent, SwitchPFDButton);
            // Only SIXPackButton and XFDButton are kept in fields. The switch and calibrate
            // buttons are reached only through their handlers.
            SIXPackButton = AddButton(XFDFrameContent, SixPackModeButton);
            AddButton(XFDFrameContent, CalibrateButton);
            XFDButton = AddButton(XFDFrameContent, G1000Button);
        }

        private void BuildThrottleFrame(Panel root)
        {
            // Shows current, min and max values for throttle and mixture above their bars.
            ThrottleFrame = AddFrame(root);
            AddImage(ThrottleFrame, Back_MouseLeftButtonDown);
            BackButtonOverlay9 = AddRectangle(ThrottleFrame, DeviceBackButtonOverlay_MouseLeftButtonDown);

            ThrottleFrameContent = AddTo(ThrottleFrame, new StackPanel());
            TCurrentValue = AddTo(ThrottleFrameContent, new TextBlock());
            TMinValue = AddTo(ThrottleFrameContent, new TextBlock());
            TMaxValue = AddTo(ThrottleFrameContent, new TextBlock());
            MCurrentValue = AddTo(ThrottleFrameContent, new TextBlock());
            MMinValue = AddTo(ThrottleFrameContent, new TextBlock());
            MMaxValue = AddTo(ThrottleFrameContent, new TextBlock());
            Throttle = AddTo(ThrottleFrameContent, new ProgressBar());
            // The save button sits between the Throttle and Mixture bars.
            AddButton(ThrottleFrameContent, ThrottleHCSave);
            Mixture = AddTo(ThrottleFrameContent, new ProgressBar());
            ThrottleDropdown = AddTo(ThrottleFrameContent, new ComboBox());
        }

        private void BuildCompassFrame(Panel root)
        {
            // Two buttons only, and neither is kept in a field.
            CompassFrame = AddFrame(root);
            AddImage(CompassFrame, Back_MouseLeftButtonDown);
            BackButtonOverlay10 = AddRectangle(CompassFrame, DeviceBackButtonOverlay_MouseLeftButtonDown);

            CompassFrameContent = AddTo(CompassFrame, new StackPanel());
            AddButton(CompassFrameContent, CompassLeft);
            AddButton(CompassFrameContent, CompassRight);
        }

        private void BuildFlapsFrame(Panel root)
        {
            // The two TextBlocks are kept as fields so code can update them after construction.
            FlapsFrame = AddFrame(root);
            AddImage(FlapsFrame, Back_MouseLeftButtonDown);
            BackButtonOverlay11 = AddRectangle(FlapsFrame, DeviceBackButtonOverlay_MouseLeftButtonDown);

            FlapsFrameContent = AddTo(FlapsFrame, new StackPanel());
            TenDegree = AddTo(FlapsFrameContent, new TextBlock());
            TwentyDegree = AddTo(FlapsFrameContent, new TextBlock());
            AddButton(FlapsFrameContent, FlapsHCSave);
            FlapsDropdown = AddTo(FlapsFrameContent, new ComboBox());
        }

        private void BuildHobbsFrame(Panel root)
        {
            // The save button comes first, then the switch toggle and the two power buttons.
            HobbsFrame = AddFrame(root);
            AddImage(HobbsFrame, Back_MouseLeftButtonDown);
            BackButtonOverlay12 = AddRectangle(HobbsFrame, DeviceBackButtonOverlay_MouseLeftButtonDown);

            HobbsFrameContent = AddTo(HobbsFrame, new StackPanel());
            AddButton(HobbsFrameContent, HobbsSaveButton);

            HobbsSwitchToggle = AddTo(HobbsFrameContent, new ToggleButton());
            // Checked and Unchecked fire on any IsChecked change, including one made from code, so
            // these handlers also run for those changes.
            HobbsSwitchToggle.Checked += Engine_Powered;
            HobbsSwitchToggle.Unchecked += Electrical_Powered;
            // Fires when the toggle joins the loaded visual tree, which happens after
            // InitializeComponent has assigned every field.
            HobbsSwitchToggle.Loaded += HobbsSwitchToggle_Loaded;

            // The same two handlers back the toggle states and these buttons. Each must accept
            // plain RoutedEventArgs, since both Click and Checked supply that type.
            EngineButton = AddButton(HobbsFrameContent, Engine_Powered);
            ElectricalButton = AddButton(HobbsFrameContent, Electrical_Powered);
        }

        private void BuildSwitchPanelFrame(Panel root)
        {
            SwitchPanelFrame = AddFrame(root);
            // Unlike most screens, the back image sits inside its own Grid, and that Grid carries
            // the same Back handler as the image.
            Grid backGrid = AddTo(SwitchPanelFrame, new Grid());
            backGrid.MouseLeftButtonDown += Back_MouseLeftButtonDown;
            AddImage(backGrid, Back_MouseLeftButtonDown);
            // The overlay is added to the frame itself, after backGrid, so it lies above that
            // grid.
            BackButtonOverlay13 = AddRectangle(SwitchPanelFrame, DeviceBackButtonOverlay_MouseLeftButtonDown);

            SwitchPanelFrameContent = AddTo(SwitchPanelFrame, new StackPanel());
            Pedestal = AddTo(SwitchPanelFrameContent, new TextBlock());
            DLTDisplay2 = AddTo(SwitchPanelFrameContent, new TextBlock());
            AVIONICS = AddTo(SwitchPanelFrameContent, new TextBlock());
            SWCB = AddTo(SwitchPanelFrameContent, new TextBlock());
            AddButton(SwitchPanelFrameContent, SwitchPanelSaveButton);
        }

        private void BuildMIPFrame(Panel root)
        {
            // Built with the same back layout as BuildSwitchPanelFrame: a handler-carrying Grid
            // wrapping the back image, then a device overlay.
            MIPFrame = AddFrame(root);
            Grid backGrid = AddTo(MIPFrame, new Grid());
            backGrid.MouseLeftButtonDown += Back_MouseLeftButtonDown;
            AddImage(backGrid, Back_MouseLeftButtonDown);
            BackButtonOverlay14 = AddRectangle(MIPFrame, DeviceBackButtonOverlay_MouseLeftButtonDown);

            MIPFrameContent = AddTo(MIPFrame, new StackPanel());
            // The three buttons are stored in no fields.
            AddButton(MIPFrameContent, MIPAltimeter);
            AddButton(MIPFrameContent, MIPAirSpeed);
            AddButton(MIPFrameContent, MIPAttitude);
        }

        private void BuildCircuitBreakerFrame(Panel root)
        {
            // The screen holds a product image and four buttons in one stack.
            CircuitBreakerFrame = AddFrame(root);
            AddImage(CircuitBreakerFrame, Back_MouseLeftButtonDown);
            BackButtonOverlay15 = AddRectangle(CircuitBreakerFrame, DeviceBackButtonOverlay_MouseLeftButtonDown);

            CircuitBreakerFrameContent = AddTo(CircuitBreakerFrame, new StackPanel());
            ProductImage = AddTo(CircuitBreakerFrameContent, new Image());
            AddButton(CircuitBreakerFrameContent, FailureOverlay);
            // Only IGPButton and BRKButton are stored. The failure-overlay and test buttons are
            // reached only through their handlers.
            IGPButton = AddButton(CircuitBreakerFrameContent, IgnitionPanelSwap);
            BRKButton = AddButton(CircuitBreakerFrameContent, CircuitBreakerSwap);
            AddButton(CircuitBreakerFrameContent, TestButton);
        }

        private void BuildCalibrationFrame(Panel root)
        {
            // This screen has no back image or overlay rectangle. Its only way back is an empty
            // Grid with BackButton_MouseLeftButtonDown.
            CalibrationFrame = AddFrame(root);
            Grid backGrid = AddTo(CalibrationFrame, new Grid());
            backGrid.MouseLeftButtonDown += BackButton_MouseLeftButtonDown;

            // Each calibration option is a Grid with a mouse handler, not a Button, so it has no
            // Click event and no keyboard activation.
            Btn_PreFlightCalibration = AddTo(CalibrationFrame, new Grid());
            Btn_PreFlightCalibration.MouseLeftButtonDown += PreFlightCalibration_Click;
            PreFlightCalibrationB = AddTo(Btn_PreFlightCalibration, new Rectangle());

            Btn_InFlightCalibration = AddTo(CalibrationFrame, new Grid());
            Btn_InFlightCalibration.MouseLeftButtonDown += InFlightCalibration_Click;
            InFlightCalibrationB = AddTo(Btn_InFlightCalibration, new Rectangle());
            // The shade and badge are added after the base Rectangle, so they draw over it. The
            // pre-flight option has neither.
            InFlightLockedShade = AddTo(Btn_InFlightCalibration, new Rectangle());
            InFlightLockedBadge = AddTo(Btn_InFlightCalibration, new Border());

            Btn_FactoryCalibration = AddTo(CalibrationFrame, new Grid());
            Btn_FactoryCalibration.MouseLeftButtonDown += FactoryCalibration_Click;
            FactoryCalibrationB = AddTo(Btn_FactoryCalibration, new Rectangle());
            FactoryLockedShade = AddTo(Btn_FactoryCalibration, new Rectangle());
            FactoryLockedBadge = AddTo(Btn_FactoryCalibration, new Border());
        }

        private void BuildFactoryFrame(Panel root)
        {
            // Also has no back image. FactoryBackButton_MouseLeftButtonDown on an empty Grid is
            // its way out.
            FactoryFrame = AddFrame(root);
            Grid backGrid = AddTo(FactoryFrame, new Grid());
            backGrid.MouseLeftButtonDown += FactoryBackButton_MouseLeftButtonDown;

            // Both combos react to SelectionChanged, so filling or selecting items from code will
            // run their handlers too.
            TailNumberCombo = AddTo(FactoryFrame, new ComboBox());
            TailNumberCombo.SelectionChanged += TailNumberCombo_SelectionChanged;
            ActiveProfileCombo = AddTo(FactoryFrame, new ComboBox());
            ActiveProfileCombo.SelectionChanged += ActiveProfileCombo_SelectionChanged;
            ProfileCountLabel = AddTo(FactoryFrame, new TextBlock());
            ProfileListPanel = AddTo(FactoryFrame, new StackPanel());
            NewProfileNameBox = AddTo(FactoryFrame, new TextBox());
            // The add, load and save buttons are not stored. StatusMessage is the field these
            // handlers can write results to.
            AddButton(FactoryFrame, AddProfile_Click);
            AddButton(FactoryFrame, LoadProfile_Click);
            AddButton(FactoryFrame, SaveProfile_Click);
            StatusMessage = AddTo(FactoryFrame, new TextBlock());
        }

        private void BuildKioskFrame(Panel root)
        {
            // Uses the same top-level back handlers as the Logs and Updates screens.
            KioskFrame = AddFrame(root);
            AddImage(KioskFrame, Back_MouseLeftButtonDown);
            BackButtonOverlay16 = AddRectangle(KioskFrame, BackButtonOverlay_MouseLeftButtonDown);
            // Four numeric boxes, each bound two-way to its own DeviceData.MonitorN value.
            AddNumericTextBox(KioskFrame, nameof(DeviceData.Monitor1));
            AddNumericTextBox(KioskFrame, nameof(DeviceData.Monitor2));
            AddNumericTextBox(KioskFrame, nameof(DeviceData.Monitor3));
            AddNumericTextBox(KioskFrame, nameof(DeviceData.Monitor4));

            // The same KioskMenuClick that serves KioskButton's mouse event, here as a Click
            // handler.
            AddButton(KioskFrame, KioskMenuClick);
            AddButton(KioskFrame, KioskModeOn);
            AddButton(KioskFrame, KioskModeOff);
        }

        /// <summary>
        /// What the handlers look up by name or key: the device tiles ApplyAircraftSelection finds
        /// with FindName and the main-menu entry animations that
        /// BackButtonOverlay_MouseLeftButtonDown replays. The tile brushes are in App.xaml.
        /// </summary>
        private void AddResources()
        {
            // RegisterName on the window needs a NameScope on it. A new one is set first so
            // FindName on the window resolves the names registered next.
            NameScope.SetNameScope(this, new NameScope());
            // Each entry must match an instance field name exactly, and internal fields count as
            // NonPublic for reflection. A missing name makes GetField return null, so GetValue
            // then throws. A name listed twice makes RegisterName throw, since a NameScope rejects
            // duplicates.
            foreach (string name in _allOverlayNames)
                RegisterName(name, GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!.GetValue(this));

            // Only four tiles get a storyboard, keyed AnimateBox to AnimateBox4. DevicesTile has
            // none.
            var boxes = new[] { ("AnimateBox", CalibrationTile), ("AnimateBox2", FlightChecklistTile), ("AnimateBox3", ComingSoonTile), ("AnimateBox4", SkyviewTile) };
            foreach (var (key, box) in boxes)
            {
                // Animates Opacity from 0 to 1 over 400 ms. Because From is 0, each replay starts
                // the tile fully transparent, even if it was already visible.
                var fadeIn = new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(400));
                // Targets the element object directly, so the storyboard needs no name lookup to
                // find its tile.
                Storyboard.SetTarget(fadeIn, box);
                Storyboard.SetTargetProperty(fadeIn, new PropertyPath(OpacityProperty));
                // The indexer adds the key or replaces an existing entry, so a repeated key would
                // keep only the last storyboard.
                Resources[key] = new Storyboard { Children = { fadeIn } };
            }
        }

        #endregion

        #region ── Layout Helpers ──────────────────────────────────────────

        /// <summary>
        /// Returns the same element typed as T, so callers can add and assign a field in one
        /// expression. WPF allows one parent per element, so adding an element that already has a
        /// parent throws.
        /// </summary>
        private static T AddTo<T>(Panel parent, T element) where T : UIElement
        {
            parent.Children.Add(element);
            return element;
        }

        // Submenu frames start hidden; navigation swaps their visibility.
        private static Grid AddFrame(Panel root)
        {
            // Every submenu screen starts Collapsed. Navigation handlers change Visibility to show
            // one.
            return AddTo(root, new Grid { Visibility = Visibility.Collapsed });
        }

        private static Button AddButton(Panel parent, RoutedEventHandler click)
        {
            // The Button has no content or template here. Any look comes from styles or from
            // setting it afterwards, as BuildMainFrame does for RefreshButton.
            Button button = AddTo(parent, new Button());
            button.Click += click;
            return button;
        }

        private static Image AddImage(Panel parent, MouseButtonEventHandler leftButtonDown)
        {
            Image image = AddTo(parent, new Image());
            // Returns the Image so a caller can attach further handlers, as BuildMainFrame does
            // for right clicks.
            image.MouseLeftButtonDown += leftButtonDown;
            return image;
        }

        private static Rectangle AddRectangle(Panel parent, MouseButtonEventHandler leftButtonDown)
        {
            // The Rectangle is returned so callers can store it, as with the BackButtonOverlay
            // fields.
            Rectangle rectangle = AddTo(parent, new Rectangle());
            rectangle.MouseLeftButtonDown += leftButtonDown;
            return rectangle;
        }

        private static Grid AddDevicePanel(Panel parent, MouseButtonEventHandler leftButtonDown, out Ellipse statusIndicator)
        {
            // The handler sits on the Grid, so mouse-down events raised on any child, including
            // the Ellipse and later additions, route up to it.
            Grid panel = AddTo(parent, new Grid());
            panel.MouseLeftButtonDown += leftButtonDown;
            // The Ellipse is the panel's first child, so anything a caller adds afterwards draws
            // above it.
            statusIndicator = AddTo(panel, new Ellipse());
            return panel;
        }

        /// <summary>
        /// An instance method, unlike the other helpers, because NumericTextBox_PreviewTextInput is
        /// an instance handler.
        /// </summary>
        private TextBox AddNumericTextBox(Panel parent, string property)
        {
            TextBox textBox = AddTo(parent, new TextBox());
            BindToDeviceData(textBox, TextBox.TextProperty, property);
            // PreviewTextInput is raised before typed text reaches the box, so the handler can
            // block a character by marking the event handled.
            textBox.PreviewTextInput += NumericTextBox_PreviewTextInput;
            return textBox;
        }

        /// <summary>
        /// Binds the control's property two-way to the DeviceData value of that name.
        /// </summary>
        private static void BindToDeviceData(FrameworkElement element, DependencyProperty property, string name)
        {
            // The path is a plain property-name string, which call sites build with nameof. An
            // unmatched name gives a WPF binding error at run time, not an exception. Source is
            // read once per call, so each binding keeps the object DeviceData.Instance returned at
            // that moment.
            element.SetBinding(property, new Binding(name) { Source = DeviceData.Instance, Mode = BindingMode.TwoWay });
        }

        #endregion
    }
}
