/*
 * Shows an end-of-session summary: on load it reads a SessionData via
 * SessionData.MigrateFromLegacy, then fills a profile pill, a flight time from application
 * settings, nine checklist tiles and five calibration cards, all built in code. Every Populate
 * method reads the _session field, so Window_Loaded must set it first. The save panel's open and
 * close animations are guarded by the _savePanelOpen flag, and confirming a save writes the
 * session as indented JSON into a folder under the user's application-data directory. Export
 * copies a plain-text summary to the clipboard. Done sends a command, updates settings, fades the
 * window out and closes it.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace RenneRia
{
    /// <summary>
    /// Pre-flight checklist + calibration summary window.
    /// </summary>
    public partial class CalibrationChecklistSummaryWindow : Window
    {
        // ── Palette ──────────────────────────────────────────────────────────
        static readonly Color Blue        = Color.FromRgb(0x15, 0x65, 0xC0);
        static readonly Color BlueDeep    = Color.FromRgb(0x0D, 0x47, 0xA1);
        static readonly Color BlueLight   = Color.FromRgb(0x64, 0xB5, 0xF6);
        /// <summary>
        /// Background variants use alpha 0x10 (16/255, about 6% opacity), border variants 0x22
        /// (about 13%) and text variants 0x77 (about 47%), all over the same base colour.
        /// </summary>
        static readonly Color BlueBg      = Color.FromArgb(0x10, 0x15, 0x65, 0xc0);
        static readonly Color BlueBorder  = Color.FromArgb(0x22, 0x15, 0x65, 0xc0);
        static readonly Color BlueText    = Color.FromArgb(0x77, 0x64, 0xb5, 0xf6);

        static readonly Color Green       = Color.FromRgb(0x81, 0xC7, 0x84);
        static readonly Color GreenDeep   = Color.FromRgb(0x38, 0x8E, 0x3C);
        static readonly Color GreenBg     = Color.FromArgb(0x10, 0x81, 0xc7, 0x84);
        static readonly Color GreenBorder = Color.FromArgb(0x22, 0x81, 0xc7, 0x84);
        static readonly Color GreenText   = Color.FromArgb(0x77, 0x81, 0xc7, 0x84);

        static readonly Color Orange       = Color.FromRgb(0xFF, 0xB7, 0x4D);
        static readonly Color OrangeBg     = Color.FromArgb(0x10, 0xFF, 0xB7, 0x4D);
        static readonly Color OrangeBorder = Color.FromArgb(0x22, 0xFF, 0xB7, 0x4D);
        static readonly Color OrangeText   = Color.FromArgb(0x77, 0xFF, 0xB7, 0x4D);

        /// <summary>
        /// Card fill is nearly transparent (alpha 0x0e, about 5%), so the window background shows
        /// through each calibration card.
        /// </summary>
        static readonly Color CardBg      = Color.FromArgb(0x0e, 0x0d, 0x1a, 0x2e);
        static readonly Color TextPrimary = Color.FromRgb(0xff, 0xff, 0xff);
        /// <summary>
        /// Muted text is white at alpha 0x55, about 33% opacity; calibration row labels use it.
        /// </summary>
        static readonly Color TextMuted   = Color.FromArgb(0x55, 0xff, 0xff, 0xff);

        // ── Checklist definitions ─────────────────────────────────────────────
        static readonly string[] ChecklistNames =
        {
            "PRE-FLIGHT INSPECTION",
            "BEFORE STARTING ENGINE",
            "STARTING ENGINE",
            "BEFORE TAKEOFF",
            "NORMAL TAKEOFF",
            "ENROUTE CLIMB & CRUISE",
            "BEFORE LANDING",
            "NORMAL LANDING",
            "AFTER LANDING & SECURING"
        };

        // ── State ─────────────────────────────────────────────────────────────
        private SessionData _session;
        /// <summary>
        /// Set true when the save panel opens, and false on cancel or after a successful write; a
        /// failed save leaves it true, so the panel stays open.
        /// </summary>
        private bool _savePanelOpen = false;

        // ── Save folder ───────────────────────────────────────────────────────
        private static string SaveFolder =>
            Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "DaldaTro", "Sessions");

        // ── Constructor ───────────────────────────────────────────────────────
        public CalibrationChecklistSummaryWindow()
        {
            // PositionWindow reads this.Width and this.Height, so it runs only after
            // InitializeComponent has applied the markup.
            InitializeComponent();
            PositionWindow();
        }

        /// <summary>
        /// Centres the window in the working area of the first non-primary screen, or of the
        /// primary screen when no other is attached; e.g. a 1920-wide area and an 800-wide window
        /// give Left = bounds.Left + 560.
        /// </summary>
        private void PositionWindow()
        {
            var target = System.Windows.Forms.Screen.PrimaryScreen;
            foreach (var screen in System.Windows.Forms.Screen.AllScreens)
            {
                // Breaks on the first non-primary screen, so with three monitors the earliest
                // non-primary entry in AllScreens order wins.
                if (!screen.Primary) { target = screen; break; }
            }

            // Left and Top are in device-independent units, so the bounds come back from
            // OverlayManager.WorkingAreaInDips rather than as raw Screen pixels.
            var bounds      = OverlayManager.WorkingAreaInDips(this, target);
            this.Left       = bounds.Left + (bounds.Width  - this.Width)  / 2.0;
            this.Top        = bounds.Top  + (bounds.Height - this.Height) / 2.0;
        }

        // ── Window loaded — populate everything ───────────────────────────────
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Load session from Settings
            _session = SessionData.MigrateFromLegacy();

            // Each of these reads _session, so the order only matters in that they all follow the
            // assignment above.
            PopulateProfile();
            PopulateFlightTime();
            PopulateChecklists();
            PopulateCalibration();

            // Fade in
            var fadeIn = (Storyboard)FindResource("FadeInSlide");
            // FindResource throws if the named resource is missing; both storyboards are begun
            // with this window as the containing object.
            fadeIn.Begin(this);

            // Star pulse
            var pulse = (Storyboard)FindResource("StarPulse");
            pulse.Begin(this);
        }

        // ── Profile pill ──────────────────────────────────────────────────────
        private void PopulateProfile()
        {
            // A null, empty or whitespace-only profile hides the pill and blanks the hero name
            // instead of showing an empty pill.
            string name = _session.ActiveProfile;
            if (!string.IsNullOrWhiteSpace(name))
            {
                ProfilePillText.Text  = name;
                HeroProfileName.Text  = name;
                ProfilePill.Visibility = Visibility.Visible;
            }
            else
            {
                ProfilePill.Visibility = Visibility.Collapsed;
                HeroProfileName.Text   = "";
            }
        }

        // ── Flight time ───────────────────────────────────────────────────────
        private void PopulateFlightTime()
        {
            // The displayed time comes from the timer settings, not from the session object; the
            // export below uses SavedFlightTime instead.
            int h = Properties.Settings.Default.TimerHours;
            int m = Properties.Settings.Default.TimerMins;
            int s = Properties.Settings.Default.TimerSecs;
            // The "00" format pads to two digits: 1, 5, 9 gives "01:05:09"; values above 99 just
            // print with more digits.
            FlightTimeText.Text = $"{h:00}:{m:00}:{s:00}";

            // FlightEndedAt is parsed with the current culture; when it is blank or unparsable,
            // the label falls back to the current local time.
            if (!string.IsNullOrWhiteSpace(_session.FlightEndedAt) &&
                DateTime.TryParse(_session.FlightEndedAt, out DateTime dt))
                FlightEndedLabel.Text = $"Session ended  {dt:dd MMM yyyy  ·  HH:mm}";
            else
                FlightEndedLabel.Text = $"Session ended  {DateTime.Now:dd MMM yyyy  ·  HH:mm}";
        }

        // ── Checklist tiles ───────────────────────────────────────────────────
        private void PopulateChecklists()
        {
            // Clearing first lets this run again without duplicating tiles.
            ChecklistWrap.Children.Clear();

            for (int i = 0; i < ChecklistNames.Length; i++)
            {
                // Tiles are numbered from 1, and that number both labels the orb and picks the
                // colour below.
                var tile = BuildChecklistTile(ChecklistNames[i], i + 1);
                ChecklistWrap.Children.Add(tile);
            }
        }

        private UIElement BuildChecklistTile(string name, int number)
        {
            // Alternate blue / green / orange by position (cosmetic)
            int style = number % 3;
            // number % 3 picks the colours: remainder 1 is blue, 2 is green, 0 is orange, so tiles
            // 1 to 9 run blue, green, orange three times; orange's orb uses a darker inline
            // orange.
            Color bg     = style == 2 ? GreenBg    : style == 0 ? OrangeBg     : BlueBg;
            Color border = style == 2 ? GreenBorder : style == 0 ? OrangeBorder : BlueBorder;
            Color accent = style == 2 ? Green       : style == 0 ? Orange       : BlueLight;
            Color orb    = style == 2 ? GreenDeep   : style == 0 ? Color.FromRgb(0xe6, 0x51, 0x00) : Blue;
            Color tick   = style == 2 ? Green       : style == 0 ? Orange       : BlueLight;

            // Each tile has a fixed 208×56 size with a 3-unit margin, so long names wrap inside it
            // rather than widening it.
            var card = new Border
            {
                Width           = 208,
                Height          = 56,
                CornerRadius    = new CornerRadius(8),
                Background      = new SolidColorBrush(bg),
                BorderBrush     = new SolidColorBrush(border),
                BorderThickness = new Thickness(1),
                Margin          = new Thickness(3)
            };

            var grid = new Grid();
            // Three columns: a fixed 42 for the number orb, the rest for the name, and a fixed 28
            // for the tick.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(42) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(28) });

            // Number orb
            var orb2 = new Border
            {
                Width               = 24,
                Height              = 24,
                CornerRadius        = new CornerRadius(12),
                Background          = new LinearGradientBrush(accent, orb,
                    new System.Windows.Point(0, 0), new System.Windows.Point(0, 1)),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalAlignment   = System.Windows.VerticalAlignment.Center,
                Effect              = new DropShadowEffect
                {
                    Color = accent, BlurRadius = 6,
                    ShadowDepth = 0, Opacity = 0.4
                }
            };
            // The number sits inside the 24×24 round orb, whose vertical gradient runs from the
            // accent to the darker orb colour.
            var numTb = new TextBlock
            {
                Text                = number.ToString(),
                Foreground          = new SolidColorBrush(TextPrimary),
                FontFamily          = new FontFamily("Montserrat"),
                FontSize            = 9,
                FontWeight          = System.Windows.FontWeights.Black,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalAlignment   = System.Windows.VerticalAlignment.Center
            };
            orb2.Child = numTb;
            // Column placement comes from these SetColumn calls; the order of Children.Add further
            // down only affects drawing order.
            Grid.SetColumn(orb2, 0);

            // Name
            var nameTb = new TextBlock
            {
                Text                = name,
                Foreground          = new SolidColorBrush(TextPrimary),
                FontFamily          = new FontFamily("Montserrat"),
                FontSize            = 8.0,
                FontWeight          = System.Windows.FontWeights.Bold,
                TextWrapping        = TextWrapping.Wrap,
                LineHeight          = 13,
                VerticalAlignment   = VerticalAlignment.Center,
                Margin              = new Thickness(0, 0, 4, 0)
            };
            // The name wraps within the star column, with a right margin keeping it off the tick.
            Grid.SetColumn(nameTb, 1);

            // Tick
            var tickTb = new TextBlock
            {
                Text                = "✓",
                Foreground          = new SolidColorBrush(tick),
                FontFamily          = new FontFamily("Montserrat"),
                FontSize            = 15,
                FontWeight          = System.Windows.FontWeights.Black,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalAlignment   = System.Windows.VerticalAlignment.Center
            };
            Grid.SetColumn(tickTb, 2);

            // All three children share the single row of the grid and are separated only by their
            // column index.
            grid.Children.Add(orb2);
            grid.Children.Add(nameTb);
            grid.Children.Add(tickTb);
            // Every tile shows a tick whatever the session state; the checklist names alone decide
            // what is listed.
            card.Child = grid;

            return card;
        }

        // ── Calibration rows ──────────────────────────────────────────────────
        private void PopulateCalibration()
        {
            // Row definitions are cleared along with children so a repeated call starts from zero
            // rows instead of stacking new rows after old ones.
            CalibGrid.Children.Clear();
            CalibGrid.RowDefinitions.Clear();

            // The short alias keeps the group table below readable; every value in it is read from
            // the session loaded in Window_Loaded.
            var s = _session;

            // Build grouped definitions
            var groups = new[]
            {
                new { Title = "YOKE  ·  ROLL AXIS",    Style = 0,
                      Rows = new[] {
                          new { L = "Center",     V = s.CenterRoll,     Min = s.SmallestRoll, Max = s.LargestRoll, Center = true },
                          new { L = "Left Raw",   V = s.RollLeftRaw,    Min = s.SmallestRoll, Max = s.LargestRoll, Center = false },
                          new { L = "Right Raw",  V = s.RollRightRaw,   Min = s.SmallestRoll, Max = s.LargestRoll, Center = false },
                          new { L = "Min",        V = s.SmallestRoll,   Min = s.SmallestRoll, Max = s.LargestRoll, Center = false },
                          new { L = "Max",        V = s.LargestRoll,    Min = s.SmallestRoll, Max = s.LargestRoll, Center = false },
                      }},
                new { Title = "YOKE  ·  PITCH AXIS",   Style = 1,
                      Rows = new[] {
                          new { L = "Center",     V = s.CenterPitch,    Min = s.SmallestPitch, Max = s.LargestPitch, Center = true },
                          new { L = "Forward Raw",V = s.PitchForwardRaw,Min = s.SmallestPitch, Max = s.LargestPitch, Center = false },
                          new { L = "Back Raw",   V = s.PitchBackRaw,   Min = s.SmallestPitch, Max = s.LargestPitch, Center = false },
                          new { L = "Min",        V = s.SmallestPitch,  Min = s.SmallestPitch, Max = s.LargestPitch, Center = false },
                          new { L = "Max",        V = s.LargestPitch,   Min = s.SmallestPitch, Max = s.LargestPitch, Center = false },
                      }},
                new { Title = "RUDDER  ·  YAW AXIS",   Style = 0,
                      Rows = new[] {
                          new { L = "Center",     V = s.YawCenter,      Min = s.YawMin, Max = s.YawMax, Center = true },
                          new { L = "Left Raw",   V = s.YawLeftRaw,     Min = s.YawMin, Max = s.YawMax, Center = false },
                          new { L = "Right Raw",  V = s.YawRightRaw,    Min = s.YawMin, Max = s.YawMax, Center = false },
                          new { L = "Min",        V = s.YawMin,         Min = s.YawMin, Max = s.YawMax, Center = false },
                          new { L = "Max",        V = s.YawMax,         Min = s.YawMin, Max = s.YawMax, Center = false },
                      }},
                new { Title = "BRAKE  ·  LEFT TOE",   Style = 1,
                      Rows = new[] {
                          new { L = "Rest (Min)", V = s.LeftMin,  Min = s.LeftMin,  Max = s.LeftMax,  Center = false },
                          new { L = "Full (Max)", V = s.LeftMax,  Min = s.LeftMin,  Max = s.LeftMax,  Center = false },
                      }},
                new { Title = "BRAKE  ·  RIGHT TOE",  Style = 2,
                      Rows = new[] {
                          new { L = "Rest (Min)", V = s.RightMin, Min = s.RightMin, Max = s.RightMax, Center = false },
                          new { L = "Full (Max)", V = s.RightMax, Min = s.RightMin, Max = s.RightMax, Center = false },
                      }},
            };

            // Roll, pitch and yaw each have five rows whose bars share the axis Min/Max as their
            // range, with only the Center row marked; each brake has two rows. Style values 0, 1,
            // 0, 1, 2 give blue, green, blue, green, orange in BuildCalibGroup.
            int rowIndex = 0;
            foreach (var group in groups)
            {
                // Each group gets its own Auto-height row, so a card's height follows its own row
                // count.
                CalibGrid.RowDefinitions.Add(
                    new RowDefinition { Height = GridLength.Auto });

                // The anonymous-type row array is passed as dynamic[], so the L, V, Min, Max and
                // Center names are resolved only at run time; renaming one here fails when the
                // card is built, not when the code is compiled.
                var groupCard = BuildCalibGroup(group.Title, group.Style, group.Rows);
                Grid.SetRow(groupCard, rowIndex++);
                CalibGrid.Children.Add(groupCard);
            }
        }

        /// <summary>
        /// Style maps differently from the checklist tiles: 2 is orange, 1 is green, and any other
        /// value is blue.
        /// </summary>
        private UIElement BuildCalibGroup(string title, int style, dynamic[] rows)
        {
            // Accent and bar colours coincide for every style; the pill gradient runs from the
            // accent to a deeper shade.
            Color accent  = style == 2 ? Orange      : style == 1 ? Green       : BlueLight;
            Color pill    = style == 2 ? Color.FromRgb(0xe6, 0x51, 0x00) : style == 1 ? GreenDeep : Blue;
            Color border  = style == 2 ? OrangeBorder : style == 1 ? GreenBorder : BlueBorder;
            Color headerTx= style == 2 ? OrangeText  : style == 1 ? GreenText  : BlueText;
            Color barCol  = style == 2 ? Orange      : style == 1 ? Green       : BlueLight;

            // The bottom margin of 8 spaces the stacked group cards apart inside their grid rows.
            var outer = new Border
            {
                CornerRadius    = new CornerRadius(9),
                Background      = new SolidColorBrush(CardBg),
                BorderBrush     = new SolidColorBrush(border),
                BorderThickness = new Thickness(1),
                Margin          = new Thickness(0, 0, 0, 8),
                Padding         = new Thickness(12, 10, 12, 10)
            };

            var stack = new StackPanel();

            // Header
            var hdrPanel = new DockPanel { Margin = new Thickness(0, 0, 0, 7) };

            // A 3-wide vertical accent bar with a glow sits to the left of the group title.
            var pillBar = new Border
            {
                Width           = 3,
                CornerRadius    = new CornerRadius(2),
                Margin          = new Thickness(0, 0, 8, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Background      = new LinearGradientBrush(
                    accent, pill,
                    new System.Windows.Point(0, 0), new System.Windows.Point(0, 1)),
                Effect          = new DropShadowEffect
                {
                    Color = accent, BlurRadius = 5,
                    ShadowDepth = 0, Opacity = 0.4
                }
            };
            // Docked left; the title, added last, fills the remaining width because a DockPanel
            // stretches its last child by default.
            DockPanel.SetDock(pillBar, Dock.Left);

            var titleTb = new TextBlock
            {
                Text                = title,
                FontFamily          = new FontFamily("Montserrat"),
                FontSize            = 8.0,
                FontWeight          = System.Windows.FontWeights.Black,
                Foreground          = new SolidColorBrush(headerTx),
                VerticalAlignment   = VerticalAlignment.Center
            };

            hdrPanel.Children.Add(pillBar);
            hdrPanel.Children.Add(titleTb);
            stack.Children.Add(hdrPanel);

            // Divider
            var divider = new Border
            {
                Height          = 1,
                Background      = new SolidColorBrush(
                    Color.FromArgb(0x14, border.R, border.G, border.B)),
                Margin          = new Thickness(0, 0, 0, 6)
            };
            // The divider reuses the border colour's RGB at alpha 0x14 (about 8%), so it is
            // fainter than the card border; each dynamic row's call below is bound at run time, so
            // V, Min and Max must convert to int and Center to bool.
            stack.Children.Add(divider);

            // Rows
            foreach (var row in rows)
                stack.Children.Add(
                    BuildCalibRow(row.L, row.V, row.Min, row.Max, row.Center, barCol, accent));

            // The stack holds, in order, the header, the divider and one block per row.
            outer.Child = stack;
            return outer;
        }

        /// <summary>
        /// Builds one label-and-value line above a horizontal bar whose filled share shows where
        /// the value lies between barMin and barMax.
        /// </summary>
        private UIElement BuildCalibRow(
            string label, int value,
            int barMin, int barMax,
            bool showCenterMark,
            Color barFill, Color accentTop)
        {
            var container = new StackPanel { Margin = new Thickness(0, 3, 0, 5) };

            // Label + value
            var labelRow = new DockPanel { Margin = new Thickness(0, 0, 0, 3) };

            // The label is drawn in muted white at 8.5 and the value in full white at 9.5 with a
            // faint glow in the bar colour.
            var labelTb = new TextBlock
            {
                Text                = label,
                FontFamily          = new FontFamily("Montserrat"),
                FontSize            = 8.5,
                FontWeight          = System.Windows.FontWeights.Medium,
                Foreground          = new SolidColorBrush(TextMuted),
                VerticalAlignment   = VerticalAlignment.Center
            };

            var valTb = new TextBlock
            {
                Text                = value.ToString(),
                FontFamily          = new FontFamily("Montserrat"),
                FontSize            = 9.5,
                FontWeight          = System.Windows.FontWeights.Black,
                Foreground          = new SolidColorBrush(TextPrimary),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment   = VerticalAlignment.Center,
                Effect              = new DropShadowEffect
                {
                    Color = barFill, BlurRadius = 6,
                    ShadowDepth = 0, Opacity = 0.3
                }
            };

            // Label docks left and value right; the value is the last child, so it takes the
            // remaining space but stays right-aligned.
            DockPanel.SetDock(labelTb, Dock.Left);
            DockPanel.SetDock(valTb, Dock.Right);
            labelRow.Children.Add(labelTb);
            labelRow.Children.Add(valTb);
            container.Children.Add(labelRow);

            // Bar track
            double range  = barMax - barMin;
            // The int difference is divided by a double range, so there is no integer division:
            // min 100, max 900, value 500 gives 400/800 = 0.5. Values outside the range clamp to 0
            // or 1, and a zero or negative range gives an empty bar.
            double fillPct = range > 0
                ? Math.Max(0, Math.Min(1, (value - barMin) / range))
                : 0;

            // The track is a 5-high rounded strip in very faint white with a slightly stronger
            // edge, so the empty part stays visible.
            var trackBorder = new Border
            {
                Height          = 5,
                CornerRadius    = new CornerRadius(3),
                Background      = new SolidColorBrush(
                    Color.FromArgb(0x14, 0xff, 0xff, 0xff)),
                BorderBrush     = new SolidColorBrush(
                    Color.FromArgb(0x18, 0xff, 0xff, 0xff)),
                BorderThickness = new Thickness(1)
            };

            // Two star columns split the width as fillPct to 1 − fillPct; 0.5 gives equal halves,
            // and 0 gives the fill column no width.
            var fillInner = new Grid();
            fillInner.ColumnDefinitions.Add(
                new ColumnDefinition { Width = new GridLength(fillPct, GridUnitType.Star) });
            fillInner.ColumnDefinitions.Add(
                new ColumnDefinition { Width = new GridLength(1.0 - fillPct, GridUnitType.Star) });

            // The fill runs left to right from the accent to the bar colour at alpha 0xbb, with
            // only the left corners rounded so it meets the empty part squarely.
            var fillBorder0 = new Border
            {
                Background      = new LinearGradientBrush(
                    accentTop,
                    Color.FromArgb(0xbb, barFill.R, barFill.G, barFill.B),
                    new System.Windows.Point(0, 0), new System.Windows.Point(1, 0)),
                CornerRadius    = new CornerRadius(3, 0, 0, 3),
                Margin          = new Thickness(0),
                Effect          = new DropShadowEffect
                {
                    Color = barFill, BlurRadius = 6,
                    ShadowDepth = 0, Opacity = 0.5
                }
            };
            // Only the first column holds content; the second is left empty to make up the
            // unfilled share.
            Grid.SetColumn(fillBorder0, 0);
            fillInner.Children.Add(fillBorder0);

            // Center tick
            if (showCenterMark)
            {
                // The tick spans both columns and is centred, so it marks the middle of the track,
                // not the recorded Center value; the −1 top and bottom margins let it stand
                // slightly past the track.
                var tick = new Border
                {
                    Width               = 1.5,
                    Background          = new SolidColorBrush(
                        Color.FromArgb(0x88, 0xff, 0xff, 0xff)),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    VerticalAlignment   = VerticalAlignment.Stretch,
                    Margin              = new Thickness(0, -1, 0, -1)
                };
                Grid.SetColumnSpan(tick, 2);
                fillInner.Children.Add(tick);
            }

            // The fill grid lives inside the track border, so the fill is clipped to the track's
            // rounded shape only as far as the corner radii set above.
            trackBorder.Child = fillInner;

            // The track is wrapped in a Grid before being added to the row stack.
            var trackGrid = new Grid();
            trackGrid.Children.Add(trackBorder);

            container.Children.Add(trackGrid);
            return container;
        }

        // ── Save section handlers ─────────────────────────────────────────────
        private void SaveSessionButton_Click(object sender, RoutedEventArgs e)
        {
            // Ignores a second click while the panel is open, so the open animation is not
            // restarted.
            if (_savePanelOpen) return;
            _savePanelOpen = true;
            // Pre-fills the active profile and selects it so typing replaces it; any earlier save
            // status is hidden.
            SaveNameBox.Text = _session.ActiveProfile;
            SaveNameBox.SelectAll();
            SaveStatusLabel.Visibility = Visibility.Collapsed;
            var openSB = (Storyboard)FindResource("SavePanelOpen");
            openSB.Begin(this);
        }

        private void SaveCancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Only closes when open, mirroring the guard in SaveSessionButton_Click.
            if (!_savePanelOpen) return;
            _savePanelOpen = false;
            var closeSB = (Storyboard)FindResource("SavePanelClose");
            closeSB.Begin(this);
        }

        private void SaveConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A blank name falls back to the active profile, and to "Session" when that is
                // blank too.
                string saveName = SaveNameBox.Text.Trim();
                if (string.IsNullOrWhiteSpace(saveName))
                    saveName = string.IsNullOrWhiteSpace(_session.ActiveProfile)
                        ? "Session" : _session.ActiveProfile;

                // SavedAt is local time as text; Data is the session object loaded in
                // Window_Loaded.
                var record = new SavedSessionRecord
                {
                    SaveName = saveName,
                    SavedAt  = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                    Data     = _session
                };

                // CreateDirectory does nothing when the folder already exists, so it is run on
                // every save.
                Directory.CreateDirectory(SaveFolder);
                // Splitting on invalid file-name characters and concatenating the pieces drops
                // them: "A/B:C" becomes "ABC"; a name made only of such characters leaves safeName
                // empty and the file name starts with "_".
                string safeName  = string.Concat(
                    saveName.Split(Path.GetInvalidFileNameChars()));
                // The timestamp has one-second resolution, so two saves with the same name in the
                // same second target the same path, and WriteAllText overwrites it.
                string timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
                string filename  = $"{safeName}_{timestamp}.json";
                string fullPath  = Path.Combine(SaveFolder, filename);

                var options = new System.Text.Json.JsonSerializerOptions
                {
                    WriteIndented = true
                };
                // Indented output keeps the saved file readable by hand.
                string json = System.Text.Json.JsonSerializer.Serialize(record, options);
                File.WriteAllText(fullPath, json);

                // The panel closes only after the write succeeds; any earlier exception jumps to
                // the catch with the panel still open.
                _savePanelOpen = false;
                var closeSB = (Storyboard)FindResource("SavePanelClose");
                closeSB.Begin(this);

                SaveStatusLabel.Text       = $"Saved as \"{saveName}\"  ·  {filename}";
                SaveStatusLabel.Foreground = new SolidColorBrush(Green);
                SaveStatusLabel.Visibility = Visibility.Visible;

                // A one-shot four-second timer hides the success label; it stops itself in Tick so
                // it does not fire again.
                var dismissTimer = new DispatcherTimer
                    { Interval = TimeSpan.FromSeconds(4) };
                dismissTimer.Tick += (_, __) =>
                {
                    dismissTimer.Stop();
                    SaveStatusLabel.Visibility = Visibility.Collapsed;
                };
                dismissTimer.Start();
            }
            catch (Exception ex)
            {
                // Directory creation, serialization and writing all report here, shown in orange
                // and left visible until the next save attempt hides it.
                SaveStatusLabel.Text       = $"Save failed: {ex.Message}";
                SaveStatusLabel.Foreground = new SolidColorBrush(Orange);
                SaveStatusLabel.Visibility = Visibility.Visible;
            }
        }

        // ── Export ────────────────────────────────────────────────────────────
        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            // Builds the same figures as the calibration cards as fixed-layout text; FlightEndedAt
            // prints unparsed, so a blank value leaves an empty line under the title.
            var s  = _session;
            var sb = new StringBuilder();

            sb.AppendLine("=========================================");
            sb.AppendLine("   DALDATRO  -  SESSION SUMMARY");
            sb.AppendLine($"   {s.FlightEndedAt}");
            if (!string.IsNullOrWhiteSpace(s.ActiveProfile))
                sb.AppendLine($"   Profile: {s.ActiveProfile}");
            sb.AppendLine("=========================================");
            sb.AppendLine();
            sb.AppendLine($"  FLIGHT TIME  :  {s.SavedFlightTime}");
            sb.AppendLine();
            sb.AppendLine("-- CHECKLISTS COMPLETED ------------------");
            // Every checklist name is listed as completed, as on the tiles.
            foreach (var cl in ChecklistNames)
                sb.AppendLine($"  [v]  {cl}");
            sb.AppendLine();
            sb.AppendLine("-- CALIBRATION VALUES --------------------");
            sb.AppendLine($"  ROLL   Center={s.CenterRoll}  L={s.RollLeftRaw}  R={s.RollRightRaw}  Min={s.SmallestRoll}  Max={s.LargestRoll}");
            sb.AppendLine($"  PITCH  Center={s.CenterPitch}  Fwd={s.PitchForwardRaw}  Back={s.PitchBackRaw}  Min={s.SmallestPitch}  Max={s.LargestPitch}");
            sb.AppendLine($"  YAW    Center={s.YawCenter}  L={s.YawLeftRaw}  R={s.YawRightRaw}  Min={s.YawMin}  Max={s.YawMax}");
            sb.AppendLine($"  BRAKE-L  Rest={s.LeftMin}  Full={s.LeftMax}");
            sb.AppendLine($"  BRAKE-R  Rest={s.RightMin}  Full={s.RightMax}");
            sb.AppendLine();
            sb.AppendLine("=========================================");

            // The whole summary replaces the clipboard contents; the button then shows "Copied!"
            // in green.
            Clipboard.SetText(sb.ToString());
            ExportBtn.Content    = "Copied!";
            ExportBtn.Foreground = new SolidColorBrush(Green);

            // A one-shot two-second timer restores the button's caption and blue text colour.
            var revertTimer = new DispatcherTimer
                { Interval = TimeSpan.FromSeconds(2) };
            revertTimer.Tick += (_, __) =>
            {
                revertTimer.Stop();
                ExportBtn.Content    = "Copy Summary";
                ExportBtn.Foreground = new SolidColorBrush(BlueText);
            };
            revertTimer.Start();
        }

        // ── Titlebar drag ─────────────────────────────────────────────────────
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
            => DragMove();

        /// <summary>
        /// Closes at once, without the fade-out that Done plays.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
            => Close();

        /// <summary>
        /// Sends the command first, so it goes out on every Done click regardless of the settings
        /// branch below.
        /// </summary>
        private void DoneButton_Click(object sender, RoutedEventArgs e)
        {
            CommandBridge.FactoryCalibrationUnlockedSend("Factory", 1f);
            // When Checklist is 1 it is reset to 0 and saved before Close; Close does not return
            // from this method, so the fade-out and the settings write below still run.
            if (Properties.Settings.Default.Checklist == 1)
            {
                Properties.Settings.Default.Checklist = 0;
                Properties.Settings.Default.Save();
                this.Close();
            }

            // A 280 ms opacity animation from 1 to 0 closes the window when it completes.
            var fadeOut = new Storyboard();
            var anim = new DoubleAnimation(
                1, 0, TimeSpan.FromMilliseconds(280));
            Storyboard.SetTarget(anim, this);
            Storyboard.SetTargetProperty(anim,
                new PropertyPath(OpacityProperty));
            fadeOut.Children.Add(anim);
            fadeOut.Completed += (_, __) => Close();
            fadeOut.Begin();

            // Written and saved right away, before the fade-out finishes.
            Properties.Settings.Default.inflightCalibrationFinished = 1;
            Properties.Settings.Default.Save();
        }
    }
}
