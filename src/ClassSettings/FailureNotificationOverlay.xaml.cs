/*
 * Turns switch-state bit strings from breaker events into short-lived toast rows in a stacked
 * overlay window. Each event is moved onto the UI thread and sent by channel to a 31-bit or 9-bit
 * parser. The parser compares each character with the string it stored last time and pushes one
 * toast per changed position, labelled from a lookup table. Toasts are capped at five, fade in,
 * and fade out and leave after four seconds. The event is subscribed when the window loads and
 * unsubscribed when it closes.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Forms;

namespace RenneRia.ClassSettings;

public partial class FailureNotificationOverlay : Window
{
    /// <summary>
    /// Last IGP bit string, compared position by position on the next update; it starts as all
    /// zeros, so the first update toasts every position that arrives as '1'.
    /// </summary>
    private string _previousIGPBinary = new string('0', 31);
    /// <summary>
    /// Last BRK bit string, padded to 31 characters; all zeros at start, so the first update raises
    /// a toast for every breaker already set.
    /// </summary>
    private string _previousBinary = new string('0', 31);
    /// <summary>
    /// Seconds a toast stays fully visible before its fade-out starts.
    /// </summary>
    private const double ToastLifetimeSec = 4;
    /// <summary>
    /// When the stack already holds this many rows, the oldest rows are dropped before a new one is
    /// added, so at most this many are shown.
    /// </summary>
    private const int MaxToasts = 5;

    /// <summary>
    /// The window is positioned in the constructor so it appears in place and does not jump after
    /// it is shown.
    /// </summary>
    public FailureNotificationOverlay()
    {
        InitializeComponent();
        PositionOverlay();
    }

    /// <summary>
    /// Uses the first non-primary screen if there is one, otherwise the primary, and pins the
    /// window 14 units in from that screen's top-right corner; for example, a working area with
    /// Right 1920, Top 0 and Width 300 gives Left 1606 and Top 14.
    /// </summary>
    private void PositionOverlay()
    {
        
        var screen = System.Windows.Forms.Screen.PrimaryScreen;
        foreach (var s in Screen.AllScreens)
            if (!s.Primary) { screen = s; break; }
        
        var wa = OverlayManager.WorkingAreaInDips(this, screen);

        // Reads Width, so the window's width must already be set when this runs.
        Left = wa.Right - Width - 14;
        Top = wa.Top + 14;;
    }

    /// <summary>
    /// Parses a BRK update, finds which of the 31 positions changed since the last update, and
    /// raises one toast per change.
    /// </summary>
    private void ProcessBinaryUpdate(string jsonBinary)
    {
        // jsonBinary is a JSON string of '0'/'1' characters, leftmost bit first.
        string bits;
        // A malformed payload is dropped without a toast, and the stored previous state is left
        // unchanged.
        try
        {
            bits = JsonConvert.DeserializeObject<string>(jsonBinary);
        }
        catch
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(bits))
            return;

        // Left-padding keeps short strings aligned to SW1 at the right end; "101" becomes 28 zeros
        // followed by "101", so index 28 is SW3 and index 30 is SW1.
        bits = bits.PadLeft(31, '0');

        for (int i = 0; i < bits.Length; i++)
        {
            // Only flipped positions produce toasts, so a repeated identical payload shows
            // nothing.
            if (_previousBinary[i] == bits[i])
                continue;

            // Leftmost bit is SW31, rightmost is SW1
            int switchNumber = 31 - i;
            string switchId = $"SW{switchNumber}";
            bool isOn = bits[i] == '1';

            PushToast(switchId, isOn);
        }

        // Stored only after every position is checked, so the next call compares against this
        // whole update.
        _previousBinary = bits;
    }

        /// <summary>
        /// Same diff as the BRK path over nine positions, but the label is looked up here and
        /// passed to PushToastIGP.
        /// </summary>
        private void ProcessIGPBinaryUpdate(string jsonBinary)
    {
        // jsonBinary is a JSON string of '0'/'1' characters, leftmost bit first.
        string bits;
        try
        {
            bits = JsonConvert.DeserializeObject<string>(jsonBinary);
        }
        catch
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(bits))
            return;

        // For example, "1" pads to "000000001"; index 8 maps to 9 - 8 = SW1.
        bits = bits.PadLeft(9, '0');

        for (int i = 0; i < bits.Length; i++)
        {
            if (_previousIGPBinary[i] == bits[i])
                continue;

            // Leftmost bit is SW9, rightmost is SW1
            int switchNumber = 9 - i;
            string switchId = $"SW{switchNumber}";
            bool isOn = bits[i] == '1';

            // An id with no table entry is shown as its raw "SWn" text.
            string friendlyLabel = IGPLabels.TryGetValue(switchId, out var lbl) ? lbl : switchId;
            PushToastIGP(switchId, isOn, friendlyLabel);
        }

        _previousIGPBinary = bits;
    }

    // ── Lifecycle ──────────────────────────────────
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        // Subscribing on load and unsubscribing in OnClosed ties event delivery to the visible
        // window's lifetime, and a closed window stops receiving toasts.
        CommandBridge.BreakerToggled += OnBreakerToggled;
        ((Storyboard)FindResource("SlideIn")).Begin(this);
    }

    /// <summary>
    /// Unhooks the handler before the base close logic, so no later event reaches a closed window.
    /// </summary>
    protected override void OnClosed(EventArgs e)
    {
        CommandBridge.BreakerToggled -= OnBreakerToggled;
        base.OnClosed(e);
    }

    /// <summary>
    /// Lets the user drag the overlay by pressing the left mouse button anywhere on it.
    /// </summary>
    private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) => DragMove();
    private void CloseButton_Click(object sender, RoutedEventArgs e) => Close();

    /// <summary>
    /// Dispatcher.Invoke blocks the raising thread until the update has been applied on the UI
    /// thread, so updates are processed in the order they are raised.
    /// </summary>
    private void OnBreakerToggled(string channel, string jsonBinary)
    {
        // May be raised off the UI thread; hop back to UI.
        Dispatcher.Invoke(() =>
        {
            // Only the exact channel "BRK" uses the 31-bit table; any other channel value goes to
            // the 9-bit IGP parser.
            if (channel == "BRK")
                ProcessBinaryUpdate(jsonBinary);
            else
                ProcessIGPBinaryUpdate(jsonBinary);
        });
    }

    // ── Toast management ──
    private void PushToast(string switchId, bool isOn)
    {
        // Remove oldest if over max
        while (ToastStack.Children.Count >= MaxToasts)
            ToastStack.Children.RemoveAt(0);


        // Falls back to the raw switch id when BreakerLabels has no entry.
        string friendly = BreakerLabels.TryGetValue(switchId, out var lbl) ? lbl : switchId;
        // A set bit is drawn in red and labelled TRIPPED; a cleared bit is green and labelled
        // RESET.
        var stateColor = isOn
            ? System.Windows.Media.Color.FromRgb(0xEF, 0x53, 0x50)   // #EF5350
            : System.Windows.Media.Color.FromRgb(0x4C, 0xAF, 0x50);
        string word    = isOn ? "TRIPPED" : "RESET";
        string icon    = isOn ? "⚡" : "✔";

        // Build the toast row
        var rowBorder = new Border
        {
            CornerRadius = new CornerRadius(6),
            BorderThickness = new Thickness(1),
            BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(51, stateColor.R, stateColor.G, stateColor.B)),
            Background  = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(24, stateColor.R, stateColor.G, stateColor.B)),
            Margin = new Thickness(0, 0, 0, 3),
            Padding = new Thickness(7, 4, 7, 4),
            Opacity = 0,
        };

        // Three columns: an 18-unit icon column, a star column for the label that takes the
        // leftover width, and an auto-sized column for the state badge.
        var grid = new System.Windows.Controls.Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(18) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var icon1 = new TextBlock
        {
            Text = icon,
            FontSize = 10,
            Foreground = new System.Windows.Media.SolidColorBrush(stateColor),
            VerticalAlignment = VerticalAlignment.Center,
        };
        System.Windows.Controls.Grid.SetColumn(icon1, 0);

        var label = new TextBlock
        {
            Text = friendly,
            FontFamily = new System.Windows.Media.FontFamily("Montserrat"),
            FontWeight = System.Windows.FontWeights.Bold,
            FontSize = 9,
            Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(221, 255, 255, 255)),
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(label, 1);

        var stateBorder = new Border
        {
            CornerRadius = new CornerRadius(4),
            Background = new System.Windows.Media.SolidColorBrush(
                                         System.Windows.Media.Color.FromArgb(40, stateColor.R, stateColor.G, stateColor.B)),
            Padding = new Thickness(5, 1, 5, 1),
            Child = new TextBlock
            {
                Text = word,
                FontFamily = new System.Windows.Media.FontFamily("Montserrat"),
                FontWeight = System.Windows.FontWeights.Bold,
                FontSize = 7.5,
                Foreground = new System.Windows.Media.SolidColorBrush(stateColor),
            },
        };
        System.Windows.Controls.Grid.SetColumn(stateBorder, 2);

        grid.Children.Add(icon1);
        grid.Children.Add(label);
        grid.Children.Add(stateBorder);
        rowBorder.Child = grid;

        // New rows go to the end of the stack, so index 0 is always the oldest row and is the one
        // the cap removes.
        ToastStack.Children.Add(rowBorder);

        // Fade-in
        var fadeIn = new DoubleAnimation(0, 1, TimeSpan.FromSeconds(0.18));
        // The row starts at Opacity 0 and fades to 1 over 0.18 seconds.
        rowBorder.BeginAnimation(UIElement.OpacityProperty, fadeIn);

        // Auto-remove after lifetime
        var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(ToastLifetimeSec) };
        // Each toast has its own timer; stopping it in the handler makes it fire only once, and
        // the lambda captures this row so the correct element is faded out.
        timer.Tick += (_, _) => { timer.Stop(); RemoveToast(rowBorder); };
        timer.Start();
    }

        /// <summary>
        /// Builds the same row layout as PushToast, but takes the display label from the caller
        /// instead of looking it up in BreakerLabels.
        /// </summary>
        private void PushToastIGP(string switchId, bool isOn, string friendlyLabel)
    {
        // Remove oldest if over max
        while (ToastStack.Children.Count >= MaxToasts)
            ToastStack.Children.RemoveAt(0);

        var stateColor = isOn
            ? System.Windows.Media.Color.FromRgb(0xEF, 0x53, 0x50)   // #EF5350
            : System.Windows.Media.Color.FromRgb(0x4C, 0xAF, 0x50);
        string word    = isOn ? "TRIPPED" : "RESET";
        string icon    = isOn ? "✔" : "⚡";
        // Build the toast row
        var rowBorder = new Border
        {
            CornerRadius = new CornerRadius(6),
            BorderThickness = new Thickness(1),
            BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(51, stateColor.R, stateColor.G, stateColor.B)),
            Background  = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(24, stateColor.R, stateColor.G, stateColor.B)),
            Margin = new Thickness(0, 0, 0, 3),
            Padding = new Thickness(7, 4, 7, 4),
            Opacity = 0,
        };

        var grid = new System.Windows.Controls.Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(18) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var icon1 = new TextBlock
        {
            Text = icon,
            FontSize = 10,
            Foreground = new System.Windows.Media.SolidColorBrush(stateColor),
            VerticalAlignment = VerticalAlignment.Center,
        };
        System.Windows.Controls.Grid.SetColumn(icon1, 0);

        var label = new TextBlock
        {
            Text = friendlyLabel,
            FontFamily = new System.Windows.Media.FontFamily("Montserrat"),
            FontWeight = System.Windows.FontWeights.Bold,
            FontSize = 9,
            Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(221, 255, 255, 255)),
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(label, 1);

        var stateBorder = new Border
        {
            CornerRadius = new CornerRadius(4),
            Background = new System.Windows.Media.SolidColorBrush(
                                         System.Windows.Media.Color.FromArgb(40, stateColor.R, stateColor.G, stateColor.B)),
            Padding = new Thickness(5, 1, 5, 1),
            Child = new TextBlock
            {
                Text = word,
                FontFamily = new System.Windows.Media.FontFamily("Montserrat"),
                FontWeight = System.Windows.FontWeights.Bold,
                FontSize = 7.5,
                Foreground = new System.Windows.Media.SolidColorBrush(stateColor),
            },
        };
        System.Windows.Controls.Grid.SetColumn(stateBorder, 2);

        grid.Children.Add(icon1);
        grid.Children.Add(label);
        grid.Children.Add(stateBorder);
        rowBorder.Child = grid;

        ToastStack.Children.Add(rowBorder);

        // Fade-in
        var fadeIn = new DoubleAnimation(0, 1, TimeSpan.FromSeconds(0.18));
        rowBorder.BeginAnimation(UIElement.OpacityProperty, fadeIn);

        // Auto-remove after lifetime
        var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(ToastLifetimeSec) };
        timer.Tick += (_, _) => { timer.Stop(); RemoveToast(rowBorder); };
        timer.Start();
    }

    /// <summary>
    /// The row stays in the stack while its opacity animates from 1 to 0 over 0.35 seconds; it is
    /// detached only in Completed, so the rows below slide up after it is invisible.
    /// </summary>
    private void RemoveToast(Border rowBorder)
    {
        var fadeOut = new DoubleAnimation(1, 0, TimeSpan.FromSeconds(0.35));
        fadeOut.Completed += (_, _) => ToastStack.Children.Remove(rowBorder);
        rowBorder.BeginAnimation(UIElement.OpacityProperty, fadeOut);
    }

    private void FadeOut_Completed(object sender, EventArgs e) { /* Storyboard completed — nothing else needed */ }

    /// <summary>
    /// Display names for the 31 BRK positions, keyed by the "SWn" id built in ProcessBinaryUpdate.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<string, string> BreakerLabels = new()
    {
        { "SW1",  "WARN"        },
        { "SW2",  "FUEL PUMP"   },
        { "SW3",  "ALT FIELD"   },
        { "SW4",  "BEACON LT"   },
        { "SW5",  "LAND LT"     },
        { "SW6",  "CABIN LTS"   },
        { "SW7",  "FLAPS"       },
        { "SW8",  "AVN 1"       },
        { "SW9",  "PITOT HEAT"  },
        { "SW10", "NAV LTS"     },
        { "SW11", "TAXI LTS"    },
        { "SW12", "STROBE LTS"  },
        { "SW13", "PANEL LTS"   },
        { "SW14", "AVN 2"       },
        { "SW15", "PFD (ESS)"    },
        { "SW16", "ADC (ESS)"    },
        { "SW17", "NAV1 ENG1"      },
        { "SW18", "COMM 1"      },
        { "SW19", "STBY IND LTS"},
        { "SW20", "STBY BATT"   },
        { "SW21", "PFD (AVN1)"   },
        { "SW22", "ADC (AVN1)"   },
        { "SW23", "NAV1 ENG2"      },
        { "SW24", "FIS"         },
        { "SW25", "ADF"         },
        { "SW26", "MFD"         },
        { "SW27", "XPNDR"       },
        { "SW28", "NAV 2"       },
        { "SW29", "COMM 2"      },
        { "SW30", "AUDIO"       },
        { "SW31", "AUTOPILOT"   },
    };

        /// <summary>
        /// Display names for the nine IGP positions, keyed by the "SWn" id built in
        /// ProcessIGPBinaryUpdate.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, string> IGPLabels = new()
    {
        { "SW1",  "CABIN LTS/PWR"        },
        { "SW2",  "FLAP"   },
        { "SW3",  "INST"   },
        { "SW4",  "AVN BUS 1"   },
        { "SW5",  "AVN BUS 2"     },
        { "SW6",  "TURN COORD"     },
        { "SW7",  "INST LTS"   },
        { "SW8",  "WARN"       },
        { "SW9",  "ALT FLD"       }
    };
}
