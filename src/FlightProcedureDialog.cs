/*
 * Builds and shows a borderless, rounded modal card that walks the user through three steps and
 * offers a "don't show again" toggle. Show always displays the dialog: it reloads the settings,
 * seeds the toggle from ShowFlightSimProcedure, and writes the inverted toggle back only when OK
 * is clicked. The helpers MakeStep, MakeRestartButtonIcon and MakeCheckbox each return a
 * self-contained element, which Show places into stacked panels and grids. Once the native window
 * exists, two Win32 helpers add acrylic blur behind it and turn off system corner rounding; each
 * swallows any failure, so the dialog still appears without them.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Shell;
using RenneRia.Properties;
using LinearGradientBrush = System.Windows.Media.LinearGradientBrush;
using MediaBrush = System.Windows.Media.Brush;
using MediaBrushes = System.Windows.Media.Brushes;
using MediaColor = System.Windows.Media.Color;
using MediaColorConverter = System.Windows.Media.ColorConverter;
using MediaEffect = System.Windows.Media.Effects.Effect;
using MediaGeometry = System.Windows.Media.Geometry;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;
using WpfBorder = System.Windows.Controls.Border;
using WpfButton = System.Windows.Controls.Button;
using WpfColor = System.Windows.Media.Color;
using WpfDataObject = System.Windows.DataObject;
using WpfDragDropEffects = System.Windows.DragDropEffects;
using WpfOrientation = System.Windows.Controls.Orientation;
using WpfPanel = System.Windows.Controls.Panel;
using WpfStackPanel = System.Windows.Controls.StackPanel;
using WpfTextBox = System.Windows.Controls.TextBox;
using WpfTextBlock = System.Windows.Controls.TextBlock;

namespace RenneRia
{
    public static class FlightProcedureDialog
    {
        #region Win32 / Windows 11 imports

        /// <summary>
        /// Sets composition attributes on a window handle; here it is used only to apply the
        /// AccentPolicy built in TryEnableAcrylicBlur.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int SetWindowCompositionAttribute(
            IntPtr hwnd,
            ref WindowCompositionAttributeData data);

        /// <summary>
        /// Sets one DWM attribute from an int passed by reference; valueSize is that int's size in
        /// bytes.
        /// </summary>
        [DllImport("dwmapi.dll", PreserveSig = true)]
        private static extern int DwmSetWindowAttribute(
            IntPtr hwnd,
            int attribute,
            ref int value,
            int valueSize);

        #region Structures

        /// <summary>
        /// A C# struct defaults to sequential layout, so this is four consecutive ints, and
        /// Marshal.SizeOf and StructureToPtr copy it in that order; unset fields stay zero.
        /// </summary>
        private struct AccentPolicy
        {
            public int AccentState;
            public int AccentFlags;
            public int GradientColor;
            public int AnimationId;
        }

        /// <summary>
        /// Data points at unmanaged memory holding the AccentPolicy, and SizeOfData gives that
        /// block's byte count.
        /// </summary>
        private struct WindowCompositionAttributeData
        {
            public int Attribute;
            public IntPtr Data;
            public int SizeOfData;
        }
        #endregion

        // Win32 constants
        private const int ACCENT_ENABLE_ACRYLICBLURBEHIND = 4;
        private const int WCA_ACCENT_POLICY = 19;
        private const int DWMWA_WINDOW_CORNER_PREFERENCE = 33;
        private const int DWMWCP_DONOTROUND = 1;
        #endregion

        #region Dialog colours

        /// <summary>
        /// The colours are parsed once, when the class is first used, and are shared by every
        /// dialog shown afterwards.
        /// </summary>
        private static readonly MediaColor GlassBgTop = (MediaColor)MediaColorConverter.ConvertFromString("#CC1A2440");
        private static readonly MediaColor GlassBg = (MediaColor)MediaColorConverter.ConvertFromString("#E612121E");
        private static readonly MediaColor GlassEdge = (MediaColor)MediaColorConverter.ConvertFromString("#33FFFFFF");
        private static readonly MediaColor Accent = (MediaColor)MediaColorConverter.ConvertFromString("#E8650A");
        /// <summary>
        /// Keeps the Accent hue at alpha 40 of 255, used as a faint fill behind accent-coloured
        /// outlines.
        /// </summary>
        private static readonly MediaColor AccentDim = MediaColor.FromArgb(40, Accent.R, Accent.G, Accent.B);
        private static readonly MediaColor TextPri = (MediaColor)MediaColorConverter.ConvertFromString("#E8E8F0");
        private static readonly MediaColor TextMuted = (MediaColor)MediaColorConverter.ConvertFromString("#9090B0");
        private static readonly MediaColor CardBorder = (MediaColor)MediaColorConverter.ConvertFromString("#2E2E48");
        #endregion

        /// <summary>Shows the dialog. Pass the MainWindow as owner to auto-center it.</summary>
        public static void Show(Window owner = null)
        {
            // Reload rereads the stored settings, so the toggle reflects the persisted value
            // rather than a stale in-memory copy.
            Settings.Default.Reload();
            // The checkbox shows the inverse of the stored flag, and the OK handler inverts it
            // back before saving.
            var dontShowAgain = !Settings.Default.ShowFlightSimProcedure;

            // ── Build dialog window ───────────────────────────────────────────
            var dialog = new Window
            {
                Width = 420,
                SizeToContent = SizeToContent.Height,
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                Background = MediaBrushes.Transparent,
                WindowStartupLocation = owner != null
                    ? WindowStartupLocation.CenterOwner
                    : WindowStartupLocation.CenterScreen,
                Owner = owner,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
            };

            // ── Remove Windows 11 native DWM corner rounding ─────────────────
            // The WPF Border radius handles the rounded corners.
            WindowChrome.SetWindowChrome(dialog, new WindowChrome
            {
                CaptionHeight = 0,
                ResizeBorderThickness = new Thickness(0),
                GlassFrameThickness = new Thickness(0),
                CornerRadius = new CornerRadius(0),
                UseAeroCaptionButtons = false
            });

            // drag anywhere on the dialog
            dialog.MouseLeftButtonDown += (_, _) => dialog.DragMove(); 
            // SourceInitialized fires once the native handle exists, which both helpers need.
            // Because WindowStyle is None and the chrome has no caption or resize border, the
            // window has no native frame, so moving it relies on the DragMove handler above.
            dialog.SourceInitialized += (_, _) => {
                TryEnableAcrylicBlur(dialog);
                TryDisableNativeCornerRounding(dialog);
            };

            // ── Root card ─────────────────────────────────────────────────────
            var card = new WpfBorder
            {
                CornerRadius = new CornerRadius(18),
                Background = new LinearGradientBrush(
                                          GlassBgTop,   // darker navy at top
                                          GlassBg,      // near-black at bottom
                                          new System.Windows.Point(0, 0),
                                          new System.Windows.Point(0, 1)),
                BorderBrush = new SolidColorBrush(GlassEdge),
                BorderThickness = new Thickness(1.2),
                Effect = new DropShadowEffect
                {
                    Color = WpfColor.FromRgb(0, 0, 0),
                    BlurRadius = 28,
                    ShadowDepth = 6,
                    Opacity = 0.45,
                }
            };

            // Header, steps, hint, divider and footer are stacked vertically in the order they are
            // added below, and the window's height follows this stack through SizeToContent.
            var outerStack = new WpfStackPanel();

            // ── Brand header ──────────────────────────────────────────────────
            var headerPanel = new WpfStackPanel { Margin = new Thickness(24, 22, 24, 4) };

            // A 36-unit square with corner radius 18 renders as a circle around the glyph.
            var iconWrap = new WpfBorder
            {
                Width = 36,
                Height = 36,
                CornerRadius = new CornerRadius(18),
                Background = new SolidColorBrush(AccentDim),
                BorderBrush = new SolidColorBrush(Accent),
                BorderThickness = new Thickness(1.4),
                Margin = new Thickness(0, 0, 0, 10),
                Child = new WpfTextBlock
                {
                    Text = "✈",
                    FontSize = 16,
                    Foreground = new SolidColorBrush(Accent),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center
                }
            };
            headerPanel.Children.Add(iconWrap);

            headerPanel.Children.Add(new WpfTextBlock
            {
                Text = "FLIGHT SIMULATION PROCEDURE",
                Foreground = new SolidColorBrush(Accent),
                FontSize = 13,
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(0, 0, 0, 2)
            });

            headerPanel.Children.Add(new WpfTextBlock
            {
                Text = "Follow these steps before reconnecting DaldaTro.",
                Foreground = new SolidColorBrush(TextMuted),
                FontSize = 12,
                TextWrapping = TextWrapping.Wrap
            });
            outerStack.Children.Add(headerPanel);

            // ── Steps ─────────────────────────────────────────────────────────
            var stepsPanel = new WpfStackPanel { Margin = new Thickness(24, 10, 24, 8) };
            // Step numbers are passed as text, so each badge shows exactly the string given here.
            stepsPanel.Children.Add(MakeStep("1", "Open X-Plane 12."));
            stepsPanel.Children.Add(MakeStep("2", "Create a Flight."));
            stepsPanel.Children.Add(MakeStep("3", "Once the cockpit appears, click OK below, then click the Restart button."));

            
            outerStack.Children.Add(stepsPanel);


            // ── Restart button hint ───────────────────────────────────────
            var hintRow = new WpfBorder
            {
                Background = new SolidColorBrush(MediaColor.FromArgb(18, 255, 255, 255)),
                BorderBrush = new SolidColorBrush(GlassEdge),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(10),
                Margin = new Thickness(24, 0, 24, 14),
                Padding = new Thickness(10, 8, 12, 8),
            };

            // The Auto column sizes to the 30-unit icon, and the star column takes the remaining
            // width so the hint text wraps beside it.
            var hintGrid = new Grid();
            hintGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            hintGrid.ColumnDefinitions.Add(new ColumnDefinition());

            var restartBtnVisual = MakeRestartButtonIcon();
            // This margin puts a 10-unit gap between the icon and the hint text.
            restartBtnVisual.Margin = new Thickness(0, 0, 10, 0);
            Grid.SetColumn(restartBtnVisual, 0);

            var hintText = new WpfTextBlock
            {
                Text = "This is the Restart button located at the top right part of the MainWindow — click it after closing this prompt.",
                Foreground = new SolidColorBrush(TextMuted),
                FontSize = 11.5,
                TextWrapping = TextWrapping.Wrap,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(hintText, 1);

            hintGrid.Children.Add(restartBtnVisual);
            hintGrid.Children.Add(hintText);
            hintRow.Child = hintGrid;
            outerStack.Children.Add(hintRow);

            // ── Divider ───────────────────────────────────────────────────────
            outerStack.Children.Add(new WpfBorder
            {
                Height = 1,
                Background = new SolidColorBrush(CardBorder),
                Margin = new Thickness(24, 6, 24, 14)
            });
            // ── Footer: checkbox + button ─────────────────────────────────────
            var footerGrid = new Grid { Margin = new Thickness(24, 0, 24, 20) };
            // The star column gives the checkbox the free width, which pushes the Auto-sized OK
            // button to the right edge.
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition());
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // The callback writes into the captured dontShowAgain local, which the OK handler
            // reads later.
            UIElement cb = MakeCheckbox("Don't show this message again", dontShowAgain,
                isChecked => dontShowAgain = isChecked);
            Grid.SetColumn(cb, 0);

            // A Border with a text child serves as the OK button; it responds only to the
            // left-button handler attached below.
            var bbm = new WpfBorder
            {
                Background = new SolidColorBrush(Accent),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(22, 8, 22, 8),
                Cursor = System.Windows.Input.Cursors.Hand,
                Child = new WpfTextBlock
                {
                    Text = "OK",
                    Foreground = MediaBrushes.White,
                    FontSize = 13,
                    FontWeight = FontWeights.SemiBold
                }
            };
            bbm.MouseLeftButtonDown += (_, e) =>
            {
                // Marking the event handled stops it reaching the window-level handler, so
                // clicking OK does not start DragMove before Close.
                e.Handled = true;
                try
                {
                    // The flag is written only here, so closing the dialog by any other route
                    // leaves the stored value as it was.
                    Settings.Default.ShowFlightSimProcedure = !dontShowAgain;
                    Settings.Default.Save();
                }
                catch { }
                // Close runs even if saving throws, because the empty catch above swallows the
                // failure.
                dialog.Close();
            };
            Grid.SetColumn(bbm, 1);

            footerGrid.Children.Add(cb);
            footerGrid.Children.Add(bbm);
            outerStack.Children.Add(footerGrid);


            

            card.Child = outerStack;
            dialog.Content = card;
            // ShowDialog blocks until the dialog closes, so Show returns only after the window is
            // gone.
            dialog.ShowDialog();
        }

        #region Visual helpers

        /// <summary>
        /// Draws the picture of the Restart button shown in the hint row: a white disc with a dark
        /// glyph over it.
        /// </summary>
        private static Grid MakeRestartButtonIcon()
        {
            var amperWrap = new Grid { Width = 30, Height = 30 };

            // Direction 270 with depth 1 casts a faint shadow straight down beneath the disc.
            var ampBg = new Ellipse
            {
                Width = 30,
                Height = 30,
                Fill = System.Windows.Media.Brushes.White,
                Stroke = new SolidColorBrush((MediaColor)MediaColorConverter.ConvertFromString("#DDDDDD")),
                StrokeThickness = 1,
                Effect = new DropShadowEffect
                {
                    Color = System.Windows.Media.Colors.Black,
                    Direction = 270,
                    ShadowDepth = 1,
                    BlurRadius = 3,
                    Opacity = 0.2
                }
            };

            // Stretch.Fill scales the geometry into the space left inside the 7-unit margin, about
            // 16 by 16, so the path's raw coordinates set only its shape, not its size.
            var amperIcon = new System.Windows.Shapes.Path
            {
                Data = MediaGeometry.Parse("M 23.5 21 C 23.5 15.2 18.8 10.5 13 10.5 C 10.5 10.5 8.3 11.5 6.7 13.1 L 9 15.5 L 2.5 15.5 L 2.5 9 L 5.1 11.6 C 7.2 9.5 10 8.2 13 8.2 C 20 8.2 25.7 13.9 25.7 21 Z M 2.5 21 C 2.5 26.8 7.2 31.5 13 31.5 C 15.5 31.5 17.7 30.5 19.3 28.9 L 17 26.5 L 23.5 26.5 L 23.5 33 L 20.9 30.4 C 18.8 32.5 16 33.8 13 33.8 C 6 33.8 0.3 28.1 0.3 21 Z"),
                Fill = new SolidColorBrush((MediaColor)MediaColorConverter.ConvertFromString("#444444")),
                Stretch = System.Windows.Media.Stretch.Fill,
                Margin = new Thickness(7)
            };

            // Children added later draw on top, so the glyph sits over the disc.
            amperWrap.Children.Add(ampBg);
            amperWrap.Children.Add(amperIcon);
            return amperWrap;
        }

        /// <summary>
        /// Each step is a grid with a fixed circular badge in an Auto column and wrapping text in a
        /// star column, and 12 units below it separate consecutive steps.
        /// </summary>
        private static UIElement MakeStep(string number, string text)
        {
            var row = new Grid { Margin = new Thickness(0, 0, 0, 12) };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            row.ColumnDefinitions.Add(new ColumnDefinition());

            // Width 24 with corner radius 12 makes the badge a circle.
            var badge = new WpfBorder
            {
                Width = 24,
                Height = 24,
                CornerRadius = new CornerRadius(12),
                Background = new SolidColorBrush(AccentDim),
                BorderBrush = new SolidColorBrush(Accent),
                BorderThickness = new Thickness(1),
                Margin = new Thickness(0, 0, 12, 0),
                Child = new WpfTextBlock
                {
                    Text = number,
                    FontSize = 11,
                    FontWeight = FontWeights.Bold,
                    Foreground = new SolidColorBrush(Accent),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center
                }
            };
            Grid.SetColumn(badge, 0);

            var label = new WpfTextBlock
            {
                Text = text,
                Foreground = new SolidColorBrush(TextPri),
                FontSize = 13,
                TextWrapping = TextWrapping.Wrap,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(label, 1);

            row.Children.Add(badge);
            row.Children.Add(label);
            return row;
        }

        /// <summary>
        /// The check state lives in the captured isChecked local rather than in a control property;
        /// each click flips it, refreshes the visuals and reports the new value through onChanged.
        /// </summary>
        private static UIElement MakeCheckbox(string label, bool initialState, Action<bool> onChanged)
        {
            bool isChecked = initialState;
            // A fully transparent brush still takes hit tests, unlike a null background, so clicks
            // inside the empty box register.
            var transparent = new SolidColorBrush(MediaColor.FromArgb(0, 0, 0, 0));

            // Hidden rather than Collapsed keeps the tick's space, so toggling never changes the
            // box's layout.
            var tick = new WpfTextBlock
            {
                Text = "✓",
                FontSize = 10,
                FontWeight = FontWeights.Bold,
                Foreground = MediaBrushes.White,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                Visibility = isChecked ? Visibility.Visible : Visibility.Hidden
            };

            var box = new WpfBorder
            {
                Width = 16,
                Height = 16,
                CornerRadius = new CornerRadius(4),
                Background = isChecked ? new SolidColorBrush(Accent) : transparent,
                BorderBrush = isChecked ? new SolidColorBrush(Accent) : new SolidColorBrush(TextMuted),
                BorderThickness = new Thickness(1.3),
                Margin = new Thickness(0, 0, 8, 0),
                Child = tick
            };

            var lbl = new WpfTextBlock
            {
                Text = label,
                FontSize = 12,
                Foreground = new SolidColorBrush(TextMuted),
                VerticalAlignment = VerticalAlignment.Center
            };

            var dockPanel = new WpfStackPanel
            {
                Orientation = WpfOrientation.Horizontal,
                Cursor = System.Windows.Input.Cursors.Hand
            };
            dockPanel.Children.Add(box);
            dockPanel.Children.Add(lbl);

            // The starting state is reported once at creation, so the caller's variable matches
            // the box before any click.
            onChanged(isChecked);

            dockPanel.MouseLeftButtonDown += (_, e) =>
            {
                // Handled keeps this click from reaching the window's DragMove handler.
                e.Handled = true;
                isChecked = !isChecked;
                tick.Visibility = isChecked ? Visibility.Visible : Visibility.Hidden;
                // The checked state gets new accent brushes on each toggle, while the unchecked
                // state reuses the single transparent brush.
                box.Background = isChecked ? new SolidColorBrush(Accent) : transparent;
                box.BorderBrush = isChecked ? new SolidColorBrush(Accent) : new SolidColorBrush(TextMuted);
                onChanged(isChecked);
            };

            return dockPanel;
        }

        #endregion

        #region Windows 11 DWM acrylic helper

        /// <summary>
        /// Enables the DWM acrylic/blur behind the window (Windows 10 + 11).
        /// AllowsTransparency + transparent background stay on the Window so our own CornerRadius shows through cleanly.
        /// </summary>
        private static void TryEnableAcrylicBlur(Window window)
        {
            try
            {
                // The handle is valid here because this runs from SourceInitialized.
                var hwnd = new System.Windows.Interop.WindowInteropHelper(window).Handle;

                // gradientColor is AABBGGRR; AA controls blur tint opacity (180/255 ≈ 71%)
                int gradientColor = (180 << 24)
                                    | (GlassBg.B << 16)
                                    | (GlassBg.G << 8)
                                    |  GlassBg.R;

                // AccentFlags and AnimationId are left at zero.
                var accent = new AccentPolicy
                {
                    AccentState   = ACCENT_ENABLE_ACRYLICBLURBEHIND,
                    GradientColor = gradientColor
                };

                // AllocHGlobal provides unmanaged memory that the native call can read, and
                // StructureToPtr copies the struct into it; the false argument is used because the
                // block is new and holds nothing to release.
                int    accentSize = Marshal.SizeOf(accent);
                IntPtr accentPtr  = Marshal.AllocHGlobal(accentSize);
                Marshal.StructureToPtr(accent, accentPtr, false);

                var data = new WindowCompositionAttributeData
                {
                    Attribute  = WCA_ACCENT_POLICY,
                    SizeOfData = accentSize,
                    Data       = accentPtr
                };

                SetWindowCompositionAttribute(hwnd, ref data);
                // The block is freed as soon as the call returns.
                Marshal.FreeHGlobal(accentPtr);
            }
            catch { /* graceful fallback on Windows 10 or headless */ }
        }

        /// <summary>
        /// Win11-only: Disables the native DWM rounded corners so the OS does not
        /// composite a visible corner artifact around the WindowChrome rect edge.
        /// </summary>
        private static void TryDisableNativeCornerRounding(Window window)
        {
            try
            {
                var hwnd = new System.Windows.Interop.WindowInteropHelper(window).Handle;
                // The value 1 equals DWMWCP_DONOTROUND, and the 4 passed below is the byte size of
                // this int.
                int doNotRound = 1;
                // The returned code is not checked, and the empty catch covers systems where the
                // call cannot be made; in either case the window keeps its default corners.
                DwmSetWindowAttribute(hwnd, DWMWA_WINDOW_CORNER_PREFERENCE, ref doNotRound, 4);
            }
            catch { }
        }
        #endregion
    }
}
