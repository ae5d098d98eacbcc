/*
 * Drives a step-by-step preflight checklist overlay. Rows are tagged Borders in ChecklistPanel,
 * and only the row at _currentIndex in panel order can be stamped. A row gets stamped by a mouse
 * click, a yoke button press from CommandBridge, a remote CHECKLIST command, or a live count from
 * the bridge (breakers, lights, avionics buses, master switches) reaching its total. Each stamp
 * adds the tag to _stampedItems, advances _currentIndex and refreshes progress and lock visuals.
 * The Next button is enabled only when every row is stamped. Finishing either opens the next
 * overlay or closes, depending on the FlightChecklistIsOpen setting.
 */
using RenneRia.ClassSettings;
using RenneRia.Properties;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using WinFormsScreen = System.Windows.Forms.Screen;
using Settings = RenneRia.Properties.Settings;
using MessageBox = System.Windows.MessageBox;
using static RenneRia.VisualTreeSearch;

namespace RenneRia.ClassSettings
{
    public partial class C172CockpitPreflightOverlay : Window
    {
        /// <summary>
        /// Rows at or before the current index use OpacityActive; later rows are dimmed to
        /// OpacityLocked so the user can see which steps are still out of reach.
        /// </summary>
        private const double OpacityActive = 1.0;
        private const double OpacityLocked = 0.35;

        /// <summary>
        /// Indicator dot colors in ARGB order. The first byte is alpha, so every color here is
        /// partly translucent over the window background.
        /// </summary>
        static readonly Color DotRed = Color.FromArgb(0x8D, 0xDC, 0x32, 0x32);
        static readonly Color DotGreen = Color.FromArgb(0xBB, 0x4C, 0xAF, 0x50);
        static readonly Color BorderDefault = Color.FromArgb(0x14, 0xFF, 0xFF, 0xFF);
        static readonly Color BorderChecked = Color.FromArgb(0x40, 0x4C, 0xAF, 0x50);
        static readonly Color BgDefault = Color.FromArgb(0x0A, 0xFF, 0xFF, 0xFF);
        static readonly Color BgChecked = Color.FromArgb(0x12, 0x4C, 0xAF, 0x50);

        /// <summary>
        /// Static so other code can reach the time-lapse overlay that StartButton_Click creates. It
        /// stays null until the intro is started with FlightChecklistIsOpen equal to 0.
        /// </summary>
        public static TimeLapseOverlay RunningTimeLapse { get; private set; }

        /// <summary>
        /// Tags of ChecklistPanel's direct Border children, in panel order, filled in
        /// Window_Loaded. Index positions here define which row is current and which rows are
        /// locked.
        /// </summary>
        private List<string> _orderedTags = new List<string>();
        /// <summary>
        /// Index into _orderedTags of the one row that may be stamped next. It is incremented once
        /// per stamp, so it equals the number of rows stamped in order.
        /// </summary>
        private int _currentIndex = 0;
        /// <summary>
        /// Tags that have been completed. Membership is what counts toward progress; it does not
        /// say whether the row is currently green.
        /// </summary>
        private readonly HashSet<string> _stampedItems = new HashSet<string>();
        /// <summary>
        /// Tags whose dot is currently green. A stamped row can leave this set again when a live
        /// count drops or an UNSET command arrives.
        /// </summary>
        private readonly HashSet<string> _activeItems = new HashSet<string>();
        private TimeLapseOverlay _timeLapseOverlay;
        /// <summary>
        /// Set when ActuateNext triggers Next automatically, so that the final yoke press does not
        /// open the next screen twice. NextButton_Click clears it again on Cancel.
        /// </summary>
        private bool _nextNavigated = false;
        private bool _backNavigated = false;
        /// <summary>
        /// Screen the overlay is placed on. It is resolved lazily in PositionOverlay and refreshed
        /// in Window_Loaded once the window handle exists.
        /// </summary>
        private WinFormsScreen _targetScreen;

        /// <summary>
        /// Order the yoke button walks through. Each entry is looked up in _borders by exact tag,
        /// so an entry that matches no Border's Tag is silently skipped by YokeButton.
        /// </summary>
        private List<string> _checklist = new List<string>
        {
            "Parking Brake",
            "Circuit Breakers",
            "Magnetos",
            "All Lights",
            "STBY BATT Switch",
            "Avionics BUS 1 and 2",
            "Master Switch ON",
            "PFD",
            "Fuel Quantity",
            "Low Fuel L",
            "Low Fuel R",
            "Oil Pressure",
            "Low Volts",
            "Low Vacuum",
            "Avionics BUS1 ON",
            "Fwd Avionics Fan",
            "Avionics BUS1 OFF",
            "Avionics BUS2 ON",
            "Aft Avionics Fan",
            "Avionics BUS2 OFF",
            "PFD-EIS",
            "Pitot Heat Check",
            "Pitot Heat OFF",
            "Master Switch OFF",
            "Elevator Trim",
            "Fuel Selector",
            "Fuel Shutoff",
            "Alt Static Air",
            "Aileron Check",
            "Flap Check"
        };

        /// <summary>
        /// Position in _checklist for yoke presses. It only moves past entries that are already
        /// stamped, so a press on a row that is not current leaves it in place.
        /// </summary>
        private int _clickIndex = 0;

        // Circuit Breaker
        private int _breakersOff = 0;
        /// <summary>
        /// Full count for the breaker bar. Incoming counts are clamped to 0..30, and only exactly
        /// 30 completes the row.
        /// </summary>
        private const int TotalBreakers = 30;

        // Tag → Border lookup for the checklist rows
        private Dictionary<string, Border> _borders = new Dictionary<string, Border>();

        // Build the map by walking the visual tree
        private void BuildBordersMap(DependencyObject root)
        {
            // Cleared first so that a rebuild never keeps Borders from an earlier tree.
            _borders.Clear();
            foreach (var b in GetAllBorders(root))
            {
                var key = b.Tag as string;
                if (key == null) continue;
                // GetAllBorders yields parents before their children, so the outermost Border
                // carrying a tag wins and nested Borders with the same tag are ignored.
                if (!_borders.ContainsKey(key))
                    _borders[key] = b;
            }
        }
        // Breakers/Busses
        private uint number;
        private string jsonString;
        private string binary;
        private int onesCount;

        // All Lights
        private int _lightsOff = 0;
        private const int TotalLights = 8;

        // Avionics BUS
        private int _avionicsBusOff = 0;
        private const int TotalAvionicsBuses = 2;

        // Master Switch ON
        private int _masterOnCount = 0;
        private const int TotalMasterSwitches = 2;

        /// <summary>
        /// The bridge is told to acquire control before the XAML is loaded. RollPitchCalSequence is
        /// then set to 1 each time the overlay is created.
        /// </summary>
        public C172CockpitPreflightOverlay()
        {
            CommandBridge.AcquireControllerStateSend("Acquire");

            InitializeComponent();
            PositionOverlay();
            Settings.Default.RollPitchCalSequence = 1;
        }

        /// <summary>
        /// Places the window in the top-right corner of the target screen's working area, converted
        /// to device-independent units by OverlayManager.WorkingAreaInDips.
        /// </summary>
        private void PositionOverlay()
        {
            // Only resolves the screen when none is known yet. Later calls reuse the screen that
            // Window_Loaded stored.
            if (_targetScreen == null)
            {
                var interopHelper = new WindowInteropHelper(this);
                _targetScreen = WinFormsScreen.FromHandle(interopHelper.Handle);
            }

            var workingArea = OverlayManager.WorkingAreaInDips(this, _targetScreen);

            const double margin = 14;
            // Right-aligns with a 14-unit gap. For example, a working area ending at 1920 and a
            // 400-wide window give left = 1920 - 400 - 14 = 1506.
            double left = workingArea.Right - this.Width - margin;
            double top = workingArea.Top + margin;

            this.Left = left;
            this.Top = top;
        }

        /// <summary>
        /// Runs once the window has a handle, so the screen lookup here reflects where the window
        /// actually opened.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var interopHelper = new WindowInteropHelper(this);
            _targetScreen = WinFormsScreen.FromHandle(interopHelper.Handle);

            // A value of 1 means the checklist is opened from the flight checklist screen. The
            // intro is skipped by disabling Start and playing the slide-out at once, which leads
            // to SlideOutIntro_Completed showing the main panel.
            if (Settings.Default.FlightChecklistIsOpen == 1)
            {
                StartBtn.IsEnabled = false;
                var openFromSetting = Settings.Default.FlightChecklistIsOpen;
                ((Storyboard)FindResource("SlideOutIntro")).Begin(this);
            }

            // Rows without a Tag become empty strings here, so they still take an index position
            // and must be stamped for progress to reach 100%.
            _orderedTags = ChecklistPanel.Children
                .OfType<Border>()
                .Select(b => (b.Tag ?? "").ToString())
                .ToList();

            _currentIndex = 0;

            // The same bridge events OnClosed unsubscribes: the checklist commands, the yoke
            // button, and the breaker, lights, avionics bus and master switch counts.
            CommandBridge.BreakerOffCountChanged += OnBreakerOffCountChanged;
            CommandBridge.BreakerToggled += BreakerProcess;
            CommandBridge.LightsOffCountChanged += OnLightsOffCountChanged;
            CommandBridge.AvionicsBusOffCountChanged += OnAvionicsBusOffCountChanged;
            CommandBridge.MasterSwitchOnCountChanged += OnMasterSwitchOnCountChanged;
            CommandBridge.ChecklistCommand += OnChecklistCommand;
            CommandBridge.YokePushToTalk += YokeButton;
            // Built after subscribing and from the whole visual tree, so yoke presses can find any
            // tagged Border, not only direct panel children.
            BuildBordersMap(ChecklistPanel);

            // The Skip button is shown only when DaldatroProperties.PanelSkipEnabled is true.
            SkipBtn.Visibility = DaldatroProperties.PanelSkipEnabled
                 ? Visibility.Visible : Visibility.Collapsed;

            ((Storyboard)FindResource("FadeIn")).Begin(this);
        }

        protected override void OnClosed(EventArgs e)
        {
            // Reset runs before the bridge events are detached, clearing the row visuals and
            // counters while the window is closing.
            Reset();
            // Unsubscribe
            CommandBridge.BreakerOffCountChanged -= OnBreakerOffCountChanged;
            CommandBridge.BreakerToggled -= BreakerProcess;
            CommandBridge.LightsOffCountChanged -= OnLightsOffCountChanged;
            CommandBridge.AvionicsBusOffCountChanged -= OnAvionicsBusOffCountChanged;
            CommandBridge.MasterSwitchOnCountChanged -= OnMasterSwitchOnCountChanged;
            CommandBridge.ChecklistCommand -= OnChecklistCommand;
            CommandBridge.YokePushToTalk -= YokeButton;
            base.OnClosed(e);
        }

        // --- Intro to Main transition ---

        private void StartButton_Click(object sender, RoutedEventArgs e)
        {
            // Disabled at once so a double click cannot start a second slide-out or create a
            // second time-lapse overlay.
            StartBtn.IsEnabled = false;

            // The time-lapse overlay is only started on the normal flow; when the checklist was
            // reopened (setting 1), no new one is created.
            if ((Settings.Default.FlightChecklistIsOpen) == 0)
            {
                _timeLapseOverlay = new TimeLapseOverlay();
                RunningTimeLapse = _timeLapseOverlay;
                _timeLapseOverlay.Show();
            }

            ((Storyboard)FindResource("SlideOutIntro")).Begin(this);
        }

        /// <summary>
        /// Swaps the intro for the main panel only after the slide-out finishes. Positioning,
        /// progress and lock visuals are then applied before the main panel slides in.
        /// </summary>
        private void SlideOutIntro_Completed(object sender, EventArgs e)
        {
            IntroPanel.Visibility = Visibility.Collapsed;
            MainPanel.Visibility = Visibility.Visible;

            // Repositions after the panel swap, using the screen resolved in Window_Loaded.
            PositionOverlay();
            UpdateProgress();
            ApplyLockVisuals();

            ((Storyboard)FindResource("SlideInMain")).Begin(this);
        }


        // --- Current-item gating ---

        private bool IsCurrentItem(string tag)
        {
            // Once every row is stamped, _currentIndex equals the row count and no tag is current
            // any more, which stops any further stamping.
            if (_currentIndex >= _orderedTags.Count)
                return false;

            return _orderedTags[_currentIndex] == tag;
        }

        // --- Window drag ---

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        // --- Close / Skip ---

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Marks every unstamped row as done in panel order, as if each had been completed
        /// normally. Progress and lock visuals are refreshed once at the end rather than per row.
        /// </summary>
        private void SkipButton_Click(object sender, RoutedEventArgs e)
        {
            // Iterates a copy of the tag list. Rows with no matching Border are skipped without
            // advancing _currentIndex.
            foreach (var tag in _orderedTags.ToList())
            {
                if (_stampedItems.Contains(tag))
                    continue;

                var border = GetBorder(tag);
                if (border == null)
                    continue;

                // Same bookkeeping as StampAndActivate, inlined here to avoid a progress and
                // visuals refresh on every row.
                _stampedItems.Add(tag);
                _currentIndex++;
                ShowCheckmarkOverlay(border);
                SetActivation(border, tag, true);

                switch (tag)
                {
                    case "Circuit Breakers":
                        // Counter rows are drawn as full. These bars use the row Border's width
                        // instead of the inner track width the live updates use.
                        BreakerFillBar.Width = Border_CircuitBreakers.ActualWidth;
                        BreakerCountText.Text = $"{TotalBreakers} / {TotalBreakers} OFF";
                        break;
                    case "All Lights":
                        LightsFillBar.Width = Border_AllLights.ActualWidth;
                        LightsOffCountText.Text = $"{TotalLights} / {TotalLights} OFF";
                        break;
                    case "Avionics BUS 1 and 2":
                        AvionicsBusFillBar.Width = Border_AvionicsBus12.ActualWidth;
                        AvionicsBusOffCountText.Text = $"{TotalAvionicsBuses} / {TotalAvionicsBuses} OFF";
                        break;
                    case "Master Switch ON":
                        MasterOnFillBar.Width = Border_MasterOn.ActualWidth;
                        MasterOnCountText.Text = $"{TotalMasterSwitches} / {TotalMasterSwitches} ON";
                        break;
                    case "Master Switch OFF":
                        MasterOffFillBar.Width = Border_MasterOff.ActualWidth;
                        MasterOffCountText.Text = $"{TotalMasterSwitches} / {TotalMasterSwitches} OFF";
                        break;
                }
            }

            // With every row stamped, this enables Next and clears every blink marker.
            UpdateProgress();
            ApplyLockVisuals();
        }

        /// <summary>
        /// Handler for the bridge's yoke push-to-talk event. The command text is not used; each
        /// press just actuates the next unstamped entry of _checklist.
        /// </summary>
        private void YokeButton(string command)
        {
            // Invoke runs the body on the window's UI thread and waits for it, since WPF elements
            // may only be touched from the thread that owns them.
            Dispatcher.Invoke(() =>
            {
                // Skip anything already stamped/active
                while (_clickIndex < _checklist.Count &&
                       _stampedItems.Contains(_checklist[_clickIndex]))
                {
                    _clickIndex++;
                }

                // When every entry is stamped, _clickIndex ends past the list and a press does
                // nothing.
                if (_clickIndex < _checklist.Count)
                {
                    string tag = _checklist[_clickIndex];
                    // The lookup goes through _borders, so the tag must match a Border's Tag
                    // exactly, including case.
                    if (_borders.TryGetValue(tag, out var border))
                    {
                        // Use the regular actuation path with the Border
                        ActuateNext(border);
                    }
                }
            });
        }
        /// <summary>
        /// Depth-first walk of the visual tree yielding every Border, each parent before its
        /// descendants, and also searching inside Borders that were already yielded.
        /// </summary>
        private IEnumerable<Border> GetAllBorders(DependencyObject parent)
        {
            int count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
                if (child is Border b) yield return b;
                foreach (var sub in GetAllBorders(child))
                    yield return sub;
            }
        }

        /// <summary>
        /// Shared path for mouse clicks and yoke presses. It stamps the row if it is current and,
        /// once the yoke list is exhausted, moves on to the next screen automatically.
        /// </summary>
        private void ActuateNext(Border border)
        {
            if (border == null) return;

            var tagObj = border.Tag?.ToString();
            if (string.IsNullOrEmpty(tagObj)) return;

            var key = tagObj;

            // Rows that are already stamped are ignored here, so clicking a finished row does not
            // change it.
            if (_stampedItems.Contains(key)) return;

            // Do the real work (sets fills/visuals, advances step, triggers hooks)
            HandleCheckItem(border);

            // Keep scanning our logical list for the next non-stamped row
            while (_clickIndex < _checklist.Count &&
                   _stampedItems.Contains(_checklist[_clickIndex]))
            {
                _clickIndex++;
            }

            // If we just completed the last required item...
            if (_clickIndex >= _checklist.Count && !_nextNavigated)
            {
                _nextNavigated = true;                 // guard against double nav
                NextBtn.IsEnabled = false;             // lock the button
                NextButton_Click(null, null);
            }


        }

        // --- Check item click / gating ---

        private void CheckItem_Click(object sender, MouseButtonEventArgs e)
        {
            if (sender is Border border)
                ActuateNext(border);
        }

        /// <summary>
        /// Stamps a current, unstamped row; a row that is not current is ignored. A row that is
        /// already stamped has its green/red state flipped instead.
        /// </summary>
        private void HandleCheckItem(Border border)
        {
            if (border == null)
                return;

            var tagObj = border.Tag?.ToString();
            if (string.IsNullOrEmpty(tagObj))
                return;

            var key = tagObj;

            // Gating example: with _currentIndex at 2, only the third tag in panel order can be
            // stamped, and clicks on any later row return here.
            if (!_stampedItems.Contains(key))
            {
                if (!IsCurrentItem(key))
                    return;

                StampAndActivate(border, key);
            }
            else
            {
                ToggleActivation(border, key);
            }
        }

        /// <summary>
        /// Bridge → overlay: remote control of the checklist.
        /// Commands:
        ///   "CHECKLIST:SET:Magnetos"
        ///   "CHECKLIST:UNSET:Magnetos"
        ///   "CHECKLIST:TOGGLE:Magnetos"
        ///   "CHECKLIST:RESET"
        /// </summary>
        private void OnChecklistCommand(string command)
        {
            if (string.IsNullOrEmpty(command))
                return;

            // The prefix check is case-sensitive, while the action part below is upper-cased, so
            // "CHECKLIST:set:PFD" is accepted but "checklist:SET:PFD" is not.
            if (!command.StartsWith("CHECKLIST:"))
                return;

            // Bridge events are handled on the UI thread because the handlers change WPF elements.
            Dispatcher.Invoke(() =>
            {
                // Splitting into at most three parts keeps colons inside the tag. For example,
                // "CHECKLIST:TOGGLE:A:B" gives action TOGGLE and tag "A:B".
                var parts = command.Split(new[] { ':' }, 3);
                if (parts.Length < 2)
                    return;

                // RESET needs no tag, so it is handled before the three-part check.
                var action = parts[1].ToUpperInvariant();

                if (action == "RESET")
                {
                    ResetButton_Click(this, new RoutedEventArgs());
                    return;
                }

                if (parts.Length < 3)
                    return;

                // The tag is used as sent and compared exactly against direct children of
                // ChecklistPanel; unknown tags are dropped.
                var tag = parts[2];
                var border = GetBorder(tag);
                if (border == null)
                    return;

                switch (action)
                {
                    case "SET":
                        // SET follows the same gating as a click: an unstamped row is stamped only
                        // if it is current. An already stamped row is just forced green.
                        if (!_stampedItems.Contains(tag))
                        {
                            if (!IsCurrentItem(tag))
                                return;

                            StampAndActivate(border, tag);
                        }
                        else
                        {
                            SetActivation(border, tag, true);
                        }
                        break;

                    case "UNSET":
                        // UNSET only turns the dot red and the row tint to default. It does not
                        // unstamp the row or move _currentIndex back, so progress is unchanged.
                        SetActivation(border, tag, false);
                        break;

                    case "TOGGLE":
                        if (!_stampedItems.Contains(tag))
                        {
                            if (!IsCurrentItem(tag))
                                return;

                            StampAndActivate(border, tag);
                        }
                        else
                        {
                            ToggleActivation(border, tag);
                        }
                        break;
                }
            });
        }

        /// <summary>
        /// The single path that completes a row. Because _currentIndex is incremented rather than
        /// set, callers must stamp only the current row, which every caller checks with
        /// IsCurrentItem first.
        /// </summary>
        private void StampAndActivate(Border border, string key)
        {
            _stampedItems.Add(key);
            // This moves the current row to the next tag in panel order; ApplyLockVisuals below
            // un-dims it and shows its blink marker.
            _currentIndex++;

            ShowCheckmarkOverlay(border);
            SetActivation(border, key, true);

            UpdateProgress();
            ApplyLockVisuals();
        }

        /// <summary>
        /// Flips the row between green and red based on _activeItems; it does not touch stamping or
        /// progress.
        /// </summary>
        private void ToggleActivation(Border border, string key)
        {
            bool currentlyActive = _activeItems.Contains(key);
            SetActivation(border, key, !currentlyActive);
        }

        /// <summary>
        /// Authoritative on/off setter for a stamped checklist item.
        /// Updates the dot color (green/red) and the border/background tint.
        /// </summary>
        private void SetActivation(Border border, string key, bool on)
        {
            // Update internal set
            if (on)
                _activeItems.Add(key);
            else
                _activeItems.Remove(key);

            // Update the indicator dot in the checklist row
            var dot = FindInVisualTree<Ellipse>(border);
            if (dot != null)
            {
                // A new brush is created on every call. When FindInVisualTree returns no Ellipse
                // for the row, only the row tint changes.
                dot.Fill = new SolidColorBrush(on ? DotGreen : DotRed);
            }

            // Update the border/background sheen
            border.Background = new SolidColorBrush(on ? BgChecked : BgDefault);
            border.BorderBrush = new SolidColorBrush(on ? BorderChecked : BorderDefault);
        }

        /// <summary>
        /// Shows the elements tagged ChkCircle and ChkMark anywhere inside the row and hides its
        /// BlinkText elements.
        /// </summary>
        private void ShowCheckmarkOverlay(Border checklistItem)
        {
            foreach (var circle in FindTaggedElements(checklistItem, "ChkCircle"))
                circle.Visibility = Visibility.Visible;

            foreach (var mark in FindTaggedElements(checklistItem, "ChkMark"))
                mark.Visibility = Visibility.Visible;

            foreach (var blink in FindTaggedElements(checklistItem, "BlinkText"))
                blink.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Recomputes opacity and blink markers for every row from _currentIndex. It must run after
        /// any change to the index or to the stamped set.
        /// </summary>
        private void ApplyLockVisuals()
        {
            for (int i = 0; i < _orderedTags.Count; i++)
            {
                var tag = _orderedTags[i];
                var border = GetBorder(tag);
                if (border == null)
                    continue;

                // Example: with _currentIndex 3, rows 0 to 3 are fully opaque and rows 4 and later
                // are dimmed to 0.35.
                border.Opacity = (i <= _currentIndex) ? OpacityActive : OpacityLocked;

                // Only the current row blinks, and only while it is still unstamped.
                bool isCurrent = (i == _currentIndex) && !_stampedItems.Contains(tag);
                foreach (var blink in FindTaggedElements(border, "BlinkText"))
                    blink.Visibility = isCurrent ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Looks only at direct children of ChecklistPanel and returns the first whose Tag text
        /// matches, or null when none does.
        /// </summary>
        private Border GetBorder(string tag)
        {
            return ChecklistPanel.Children
                .OfType<Border>()
                .FirstOrDefault(b => b.Tag?.ToString() == tag);
        }

        // --- Progress ---

        private void UpdateProgress()
        {
            int stamped = _stampedItems.Count;
            // An empty list is treated as a total of 1, which avoids a division by zero and shows
            // 0 / 1.
            int total = _orderedTags.Count > 0 ? _orderedTags.Count : 1;
            double pct = (double)stamped / total;

            if (ProgressFill.Parent is Border track)
                ProgressFill.Width = track.ActualWidth * pct;

            Color progressColor;
            // Three color bands keyed to completion. For example, 15 stamped of 30 gives 0.5,
            // which selects the middle band, while 14 of 30 stays in the lowest band.
            if (pct >= 1.0)
                progressColor = Color.FromRgb(0x4C, 0xAF, 0x50);
            else if (pct >= 0.5)
                progressColor = Color.FromRgb(0xFF, 0xB7, 0x4D);
            else
                progressColor = Color.FromRgb(0x64, 0xB5, 0xF6);

            ProgressColor.Color = progressColor;
            ProgressText.Text = $"{stamped} / {total}";

            // Next is enabled only when the stamped count equals the row count, so any change that
            // leaves a row unstamped keeps it disabled.
            bool allDone = (stamped == total);
            SetNextButtonEnabled(allDone);
        }

        /// <summary>
        /// Enabling also swaps in a solid gradient background and white text; disabling restores
        /// the faint translucent look.
        /// </summary>
        private void SetNextButtonEnabled(bool enabled)
        {
            NextBtn.IsEnabled = enabled;

            if (enabled)
            {
                NextBtn.Background = new LinearGradientBrush(
                    Color.FromRgb(0x2E, 0x7D, 0x32),
                    Color.FromRgb(0x1B, 0x5E, 0x20),
                    0);
                NextBtn.BorderBrush = new SolidColorBrush(Color.FromArgb(0x00, 0xFF, 0xFF, 0xFF));
                NextBtn.Foreground = new SolidColorBrush(Color.FromRgb(0xFF, 0xFF, 0xFF));
            }
            else
            {
                NextBtn.Background = new SolidColorBrush(Color.FromArgb(0x14, 0xFF, 0xFF, 0xFF));
                NextBtn.BorderBrush = new SolidColorBrush(Color.FromArgb(0x1A, 0xFF, 0xFF, 0xFF));
                NextBtn.Foreground = new SolidColorBrush(Color.FromArgb(0x40, 0xFF, 0xFF, 0xFF));
            }
        }

        // -------------------------------------------------------------------
        // Circuit Breaker
        // -------------------------------------------------------------------
        private void OnBreakerOffCountChanged(int offCount)
        {
            // Marshals live breaker counts onto the UI thread before updating the bar.
            Dispatcher.Invoke(() =>
            {
                UpdateBreakerBar(offCount);
                return;
            });
        }

        /// <summary>
        /// Counts the '1' characters in the text and ignores every other character. For example,
        /// "10110" gives 3.
        /// </summary>
        private int CountOnes(string binary)
        {
            int count = 0;
            foreach (char bit in binary)
            {
                if (bit == '1') count++;
            }
            return count;
        }

        /// <summary>
        /// Only events named "BRK" are used. The state text is taken as a bit string in which each
        /// '1' counts as one breaker off.
        /// </summary>
        private void BreakerProcess(string name, string state)
        {
            // Update only if value is within the expected range
            if (name == "BRK")
            {
                binary = Convert.ToString(number, 2).PadLeft(31, '0');
                jsonString = JsonConvert.SerializeObject(binary);

                // The count is passed through OnBreakerOffCountChanged, so the bar update runs on
                // the UI thread.
                onesCount = CountOnes(state);
                OnBreakerOffCountChanged(onesCount);
            }
        }

        /// <summary>
        /// Updates the breaker row from a live count of breakers that are off, and stamps the row
        /// when all are off while it is current.
        /// </summary>
        private void UpdateBreakerBar(int offCount)
        {
            // The count is stored even while the row is hidden behind the gate below, so an
            // out-of-range value like 35 is kept as 30.
            _breakersOff = Math.Clamp(offCount, 0, TotalBreakers);

            // Update the progress bar if it's currently visible/active
            if (!IsCurrentItem("Circuit Breakers") && !_stampedItems.Contains("Circuit Breakers"))
                return;


            // Example: 15 off gives 15 / 30 = 0.5, so the fill covers half the track and the text
            // reads "15 / 30 OFF".
            double pct = (double)_breakersOff / TotalBreakers;
            // The fill's parent Grid sets the track width. If the parent is not a Grid, the whole
            // row width is used instead.
            var trackWidth = (BreakerFillBar.Parent as Grid)?.ActualWidth
                     ?? Border_CircuitBreakers.ActualWidth;

            BreakerFillBar.Width = trackWidth * pct;
            BreakerCountText.Text = $"{_breakersOff} / {TotalBreakers} OFF";

            // All breakers off → stamp the item
            bool fullyDone = (_breakersOff == TotalBreakers);
            // Runs on every update, even after stamping, so the dot turns red again if a breaker
            // is switched back on, while the row stays stamped.
            SetActivation(Border_CircuitBreakers, "Circuit Breakers", fullyDone);

            // Stamping happens only while the row is current; a stamped row only changes color.
            if (fullyDone && IsCurrentItem("Circuit Breakers"))
            {
                StampAndActivate(Border_CircuitBreakers, "Circuit Breakers");
            }

        }

        // -------------------------------------------------------------------
        // All Lights
        // -------------------------------------------------------------------
        private void OnLightsOffCountChanged(int offCount)
        {
            Dispatcher.Invoke(() =>
            {
                UpdateLightsBar(offCount);
                return;
            });
        }

        /// <summary>
        /// Same flow as the breaker bar, for the 8 lights. For example, 6 off gives a 75% fill, "6
        /// / 8 OFF", and a red dot.
        /// </summary>
        private void UpdateLightsBar(int offCount)
        {
            _lightsOff = Math.Clamp(offCount, 0, TotalLights);

            if (!IsCurrentItem("All Lights") && !_stampedItems.Contains("All Lights"))
                return;

            double pct = (double)_lightsOff / TotalLights;
            var trackWidth = (LightsFillBar.Parent as Grid)?.ActualWidth
                     ?? Border_AllLights.ActualWidth;
            LightsFillBar.Width = trackWidth * pct;
            LightsOffCountText.Text = $"{_lightsOff} / {TotalLights} OFF";

            bool fullyDone = (_lightsOff == TotalLights);
            SetActivation(Border_AllLights, "All Lights", fullyDone);

            if (fullyDone && IsCurrentItem("All Lights"))
            {
                StampAndActivate(Border_AllLights, "All Lights");
            }
        }

        // -------------------------------------------------------------------
        // Avionics BUS 1 and 2
        // -------------------------------------------------------------------
        private void OnAvionicsBusOffCountChanged(int offCount)
        {
            Dispatcher.Invoke(() =>
            {
                UpdateAvionicsBusBar(offCount);
                return;
            });
        }

        /// <summary>
        /// Same flow for the 2 avionics buses. The row goes green and is stamped only when both are
        /// reported off.
        /// </summary>
        private void UpdateAvionicsBusBar(int offCount)
        {
            _avionicsBusOff = Math.Clamp(offCount, 0, TotalAvionicsBuses);

            if (!IsCurrentItem("Avionics BUS 1 and 2") && !_stampedItems.Contains("Avionics BUS 1 and 2"))
                return;

            double pct = (double)_avionicsBusOff / TotalAvionicsBuses;
            var trackWidth = (AvionicsBusFillBar.Parent as Grid)?.ActualWidth
                     ?? Border_AvionicsBus12.ActualWidth;
            AvionicsBusFillBar.Width = trackWidth * pct;
            AvionicsBusOffCountText.Text = $"{_avionicsBusOff} / {TotalAvionicsBuses} OFF";

            bool fullyDone = (_avionicsBusOff == TotalAvionicsBuses);
            SetActivation(Border_AvionicsBus12, "Avionics BUS 1 and 2", fullyDone);

            if (fullyDone && IsCurrentItem("Avionics BUS 1 and 2"))
            {
                StampAndActivate(Border_AvionicsBus12, "Avionics BUS 1 and 2");
            }
        }

        // -------------------------------------------------------------------
        // Master Switch ON / OFF
        // -------------------------------------------------------------------
        private void OnMasterSwitchOnCountChanged(int onCount)
        {
            Dispatcher.Invoke(() =>
            {
                UpdateMasterSwitchBars(onCount);
                return;
            });
        }
        /// <summary>
        /// Feeds two rows from one on-count: the ON row shows it directly, and the OFF row shows
        /// its complement.
        /// </summary>
        private void UpdateMasterSwitchBars(int onCount)
        {
            _masterOnCount = Math.Clamp(onCount, 0, TotalMasterSwitches);
            // Example: 0 switches on gives 2 off, which completes Master Switch OFF; 2 on gives 0
            // off, which completes Master Switch ON.
            int masterOffCount = TotalMasterSwitches - _masterOnCount;

            // Both track widths are read up front because either or both rows may be updated
            // below.
            var onTrack = (MasterOnFillBar.Parent as Grid)?.ActualWidth ?? Border_MasterOn.ActualWidth;
            var offTrack = (MasterOffFillBar.Parent as Grid)?.ActualWidth ?? Border_MasterOff.ActualWidth;

            // === MASTER ON ===
            if (IsCurrentItem("Master Switch ON") || _stampedItems.Contains("Master Switch ON"))
            {
                // The ON and OFF rows are each gated on their own; whichever is current or already
                // stamped gets updated.
                MasterOnFillBar.Width = onTrack * ((double)_masterOnCount / TotalMasterSwitches);
                MasterOnCountText.Text = $"{_masterOnCount} / {TotalMasterSwitches} ON";

                bool onDone = (_masterOnCount == TotalMasterSwitches);
                SetActivation(Border_MasterOn, "Master Switch ON", onDone);

                if (onDone && IsCurrentItem("Master Switch ON"))
                {
                    StampAndActivate(Border_MasterOn, "Master Switch ON");
                }
            }

            // === MASTER OFF ===
            if (IsCurrentItem("Master Switch OFF") || _stampedItems.Contains("Master Switch OFF"))
            {
                // The OFF bar fills as switches go off. For example, an on-count of 1 shows "1 / 2
                // OFF" at half width.
                MasterOffFillBar.Width = offTrack * ((double)masterOffCount / TotalMasterSwitches);
                MasterOffCountText.Text = $"{masterOffCount} / {TotalMasterSwitches} OFF";

                bool offDone = (masterOffCount == TotalMasterSwitches);
                SetActivation(Border_MasterOff, "Master Switch OFF", offDone);

                if (offDone && IsCurrentItem("Master Switch OFF"))
                {
                    StampAndActivate(Border_MasterOff, "Master Switch OFF");
                }
            }
        }

        // --- Reset ---

        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            Reset();
        }

        /// <summary>
        /// Returns the checklist to its first step. It clears both tag sets and both indexes, puts
        /// every row back to a visible red dot with default tint, hides the checkmarks, and empties
        /// all counter bars.
        /// </summary>
        private void Reset()
        {
            _stampedItems.Clear();
            _activeItems.Clear();
            _currentIndex = 0;

            _clickIndex = 0;

            // Blink markers are hidden here for every row; ApplyLockVisuals at the end shows the
            // one on the first row again.
            foreach (var child in ChecklistPanel.Children.OfType<Border>())
            {
                var dot = FindInVisualTree<Ellipse>(child);
                if (dot != null)
                {
                    dot.Visibility = Visibility.Visible;
                    dot.Fill = new SolidColorBrush(DotRed);
                }

                foreach (var circle in FindTaggedElements(child, "ChkCircle"))
                    circle.Visibility = Visibility.Collapsed;

                foreach (var mark in FindTaggedElements(child, "ChkMark"))
                    mark.Visibility = Visibility.Collapsed;

                foreach (var blink in FindTaggedElements(child, "BlinkText"))
                    blink.Visibility = Visibility.Collapsed;

                child.Background = new SolidColorBrush(BgDefault);
                child.BorderBrush = new SolidColorBrush(BorderDefault);
            }

            // Only the bars and texts are zeroed. The stored counts such as _breakersOff keep
            // their last values until the bridge sends new ones.
            BreakerFillBar.Width = 0;
            BreakerCountText.Text = $"0 / {TotalBreakers} OFF";

            LightsFillBar.Width = 0;
            LightsOffCountText.Text = $"0 / {TotalLights} OFF";

            AvionicsBusFillBar.Width = 0;
            AvionicsBusOffCountText.Text = $"0 / {TotalAvionicsBuses} OFF";

            MasterOnFillBar.Width = 0;
            MasterOnCountText.Text = $"0 / {TotalMasterSwitches} ON";

            MasterOffFillBar.Width = 0;
            MasterOffCountText.Text = $"0 / {TotalMasterSwitches} OFF";

            // With nothing stamped, this shows 0 / total, disables Next, dims every row after the
            // first and restarts its blink.
            UpdateProgress();
            ApplyLockVisuals();
        }

        // --- Visual tree helpers ---

        private static IEnumerable<UIElement> FindTaggedElements(DependencyObject parent, string tag)
        {
            // Depth-first search over the visual tree. It yields every FrameworkElement whose Tag
            // text equals tag, treating a null Tag as empty, and keeps searching inside matches.
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                if (child is FrameworkElement fe)
                {
                    if ((fe.Tag ?? "").ToString() == tag)
                        yield return fe;
                }

                foreach (var descendant in FindTaggedElements(child, tag))
                    yield return descendant;
            }
        }

        // --- Back / Next ---

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            var checklistIsOpen = Settings.Default.FlightChecklistIsOpen;
            // When opened from the flight checklist screen (setting 1), Back just closes this
            // window.
            if (checklistIsOpen == 1)
            {
                Close();
                return;
            }

            // Prevents a second FlightChecklistSetting window from opening on repeated clicks
            // before this one closes.
            if (_backNavigated) return; // one-time guard
            _backNavigated = true;

            new FlightChecklistSetting().Show();
            Close();
        }

        /// <summary>
        /// ActuateNext also calls this handler directly with null arguments, which is fine because
        /// the arguments are never read.
        /// </summary>
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // In the reopened mode there is no next screen: OK closes the overlay, and Cancel
            // keeps it open and re-arms automatic navigation.
            if (Settings.Default.FlightChecklistIsOpen == 1)
            {
                var result = MessageBox.Show(
                    "Checklist is complete. Close this panel?",
                    "Checklist Finished",
                    MessageBoxButton.OKCancel,
                    MessageBoxImage.Information
                );

                // OK → close overlay
                if (result == MessageBoxResult.OK)
                {
                    Close();
                    return;
                }

                // Cancel → return to cockpit panel
                _nextNavigated = false;   // allow retry
                return;
            }


            // In the normal flow the next overlay is shown before this one closes, so OnClosed
            // then resets this checklist and detaches its bridge handlers.
            new C172BeforeStartingEngineOverlay().Show();
            Close();
        }
    }
}
