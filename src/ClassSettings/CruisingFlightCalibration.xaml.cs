/*
 * Shows a calibration window where the user tunes a roll response curve (center deadzone, edge
 * deadzone, curvature) and an airborne multiplier, previews the curve live on a canvas, and saves
 * the values to application settings. On construction, settings are read into three fields and the
 * sliders. The slider handlers update the fields and redraw, and Save writes the values back. The
 * static ApplyCurve maps a normalised stick value through the deadzones and a cubic or
 * inverse-cubic blend; ApplyCurveToRaw wraps it for integer stick values scaled by 16383, and
 * DrawGraph samples it for the preview. Skip and Back commands arriving through CommandBridge are
 * routed to the Next and Back buttons, and Next opens C172BeforeLandingOverlay before closing this
 * window.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace RenneRia.ClassSettings
{
    public partial class CruisingFlightCalibrationOverlay : Window, System.ComponentModel.INotifyPropertyChanged
    {
        // ── Constants ─────────────────────────────────────────────────────────
        private const double DEFAULT_CURVATURE = 0.0;
        private const double DEFAULT_DEADZONE  = 0.0;
        private const double DEFAULT_EDGE      = 0.0;
        private const double DEFAULT_AIRBORNE_MULT = 0.0;

        // ── State ─────────────────────────────────────────────────────────────
        private double _curvature, _deadzone, _edge;

        /// <summary>
        /// Set while code pushes values into the roll sliders, so their ValueChanged handlers skip
        /// updating the fields and redrawing; the airborne multiplier handler does not consult it.
        /// </summary>
        private bool _suppressSliderEvents = false;

        private readonly int _sequence;

        // ── INotifyPropertyChanged ────────────────────────────────────────────
        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// When no name is passed, the caller's member name is used as the changed property name.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string? n = null) =>
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(n));

        // ── Constructor ───────────────────────────────────────────────────────
        public CruisingFlightCalibrationOverlay(int sequence = 0)
        {
            // InitializeComponent must run first: PositionOverlay reads Width and Height, and
            // LoadSettings writes to the named sliders it creates.
            InitializeComponent();
            DataContext = this;
            _sequence = sequence;

            PositionOverlay();
            LoadSettings();
            SetNextEnabled(true);

            // Command bridge (skip + back)
            CommandBridge.SkipPanelCheckBox += SkipPanelBox;
            // Both bridge handlers are removed again in OnClosed, so a closed window no longer
            // reacts to Skip or Back.
            CommandBridge.BackPanelCheckBox += BackPanelBox;
        }

        private void SkipPanelBox(string command)
        {
            // Dispatcher.Invoke runs the click handler on this window's UI thread, since the
            // bridge event may be raised from another thread; the handler ignores its null sender
            // and arguments.
            if (command == "Skip")
                Dispatcher.Invoke(() => NextButton_Click(null!, null!));
        }

        private void BackPanelBox(string command)
        {
            if (command == "Back")
                Dispatcher.Invoke(() => BackButton_Click(null!, null!));
        }

        // ── Window layout ─────────────────────────────────────────────────────
        private void PositionOverlay()
        {
            // 1. Try to find the first non-primary screen
            var screen = System.Windows.Forms.Screen.PrimaryScreen; // fallback to primary
            // Takes the first screen in AllScreens order that is not primary; with a single
            // monitor the primary screen stays selected.
            foreach (var s in System.Windows.Forms.Screen.AllScreens)
            {
                if (!s.Primary)
                {
                    screen = s;
                    break; // found a secondary screen, use it
                }
            }

            // 2. Get the working area of the chosen screen
            var area = OverlayManager.WorkingAreaInDips(this, screen!);

            // 3. Position at bottom-right with margin
            Left = area.Right - Width - 20;
            // Example: a working area ending at Right 1920 and Bottom 1040 with a 400 by 300
            // window gives Left 1500 and Top 720.
            Top = area.Bottom - Height - 20;
        }

        protected override void OnClosed(EventArgs e)
        {
            CommandBridge.SkipPanelCheckBox -= SkipPanelBox;
            CommandBridge.BackPanelCheckBox -= BackPanelBox;
            base.OnClosed(e);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Kick off a subtle fade-in / slide-up
            ((Storyboard)Resources["FadeIn"]).Begin(this);
        }

        /// <summary>Ensures the border always has a square ratio (height == width).</summary>
        private void RollGraphBorder_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // RollGraphBorder.ActualWidth is already correct — we just match height to width.
            // The 120px max cap keeps it from growing too large when the panel is wide.
            double size = Math.Min(RollGraphBorder.ActualWidth, 120);
            // The half-pixel tolerance stops repeated writes, since each change to Height raises
            // SizeChanged again and a near-match ends that loop.
            if (Math.Abs(RollGraphBorder.Height - size) > 0.5)
                RollGraphBorder.Height = size;
        }

        // ── Load / Save ───────────────────────────────────────────────────────
        private void LoadSettings()
        {
            var s = Properties.Settings.Default;
            _curvature        = s.RollCurvature;
            _deadzone         = s.RollCenterDeadzone;
            _edge             = s.RollEdgeDeadzone;

            // Suppress ValueChanged while we push initial values into sliders
            _suppressSliderEvents = true;
            // Pushing values under suppression keeps the handlers from redrawing once per slider;
            // a single RedrawRoll follows below.
            CurvatureSlider.Value = _curvature;
            DeadzoneSlider.Value = _deadzone;
            EdgeSlider.Value = _edge;
            _suppressSliderEvents = false;

            // Airborne Multiplier
            double amult = s.AirborneMultiplier;
            // Stored multipliers outside -2.0 to 2.0 fall back to the default instead of being
            // passed to the slider.
            AirborneMultiplierSlider.Value = (amult >= -2.0 && amult <= 2.0) ? amult : DEFAULT_AIRBORNE_MULT;
            // The label is written explicitly because ValueChanged does not fire when the stored
            // value equals the slider's current value.
            AirborneMultiplierValueLabel.Text = FormatMultiplier(AirborneMultiplierSlider.Value);

            RedrawRoll();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            var s = Properties.Settings.Default;
            s.RollCurvature        = _curvature;
            s.RollCenterDeadzone   = _deadzone;
            s.RollEdgeDeadzone     = _edge;
            // Only the multiplier is rounded to one decimal, e.g. 1.26 is stored as 1.3; the roll
            // values are saved exactly as the sliders left them.
            s.AirborneMultiplier   = Math.Round(AirborneMultiplierSlider.Value, 1);
            s.Save();

            // Button pulse
            var anim = new DoubleAnimation(1, 0.45, new Duration(TimeSpan.FromMilliseconds(120)))
                { AutoReverse = true };
            // Opacity dips to 0.45 over 120 ms and then reverses, giving a brief pulse as save
            // feedback.
            SaveBtn.BeginAnimation(OpacityProperty, anim);
        }

        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            // Fields and sliders are reset together under suppression, so they agree without
            // relying on the handlers. The multiplier label is written directly because its slider
            // may already hold the default and raise no event.
            _suppressSliderEvents = true;
            _curvature = DEFAULT_CURVATURE;
            _deadzone  = DEFAULT_DEADZONE;
            _edge      = DEFAULT_EDGE;
            CurvatureSlider.Value = DEFAULT_CURVATURE;
            DeadzoneSlider.Value  = DEFAULT_DEADZONE;
            EdgeSlider.Value      = DEFAULT_EDGE;
            AirborneMultiplierSlider.Value = DEFAULT_AIRBORNE_MULT;
            _suppressSliderEvents = false;
            AirborneMultiplierValueLabel.Text = FormatMultiplier(DEFAULT_AIRBORNE_MULT);
            RedrawRoll();

            var anim = new DoubleAnimation(1, 0.4, new Duration(TimeSpan.FromMilliseconds(120)))
                { AutoReverse = true };
            ResetBtn.BeginAnimation(OpacityProperty, anim);
        }

        /// <summary>
        /// Enabling applies the blue gradient look; disabling swaps in faint translucent white
        /// brushes so the button reads as inactive. The constructor calls this with true.
        /// </summary>
        private void SetNextEnabled(bool enabled)
        {
            NextBtn.IsEnabled = enabled;
            if (enabled)
            {
                NextBtn.Background = new LinearGradientBrush(
                    Color.FromRgb(0x15, 0x65, 0xC0), Color.FromRgb(0x0D, 0x47, 0xA1), 0);
                NextBtn.BorderBrush = new SolidColorBrush(Color.FromArgb(38, 255, 255, 255));
                NextBtn.Foreground  = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            }
            else
            {
                NextBtn.Background = new SolidColorBrush(Color.FromArgb(20, 255, 255, 255));
                NextBtn.BorderBrush= new SolidColorBrush(Color.FromArgb(26, 255, 255, 255));
                NextBtn.Foreground = new SolidColorBrush(Color.FromArgb(64, 255, 255, 255));
            }
        }

        // ── Slider event handlers ─────────────────────────────────────────────
        private void CurvatureSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Each roll handler copies the new slider value into its field, which RedrawRoll
            // reads, so the preview follows the drag.
            if (_suppressSliderEvents) return;
            _curvature = e.NewValue;
            RedrawRoll();
        }
        private void DeadzoneSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_suppressSliderEvents) return;
            _deadzone = e.NewValue;
            RedrawRoll();
        }
        private void EdgeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_suppressSliderEvents) return;
            _edge = e.NewValue;
            RedrawRoll();
        }

        private void AirborneMultiplierSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Only the label is updated here; Save reads the multiplier from the slider itself.
            double rounded = Math.Round(e.NewValue, 1);
            // The null check covers the handler running before the label field is assigned, as may
            // happen when XAML sets the slider's initial value during InitializeComponent.
            if (AirborneMultiplierValueLabel != null)
                AirborneMultiplierValueLabel.Text = FormatMultiplier(rounded);
        }

        /// <summary>
        /// Only values above 0.0001 get a plus sign: 0.5 gives "+0.5×", 0 gives "0.0×" and -1.2
        /// gives "-1.2×".
        /// </summary>
        private static string FormatMultiplier(double v) =>
            (v > 0.0001 ? "+" : "") + v.ToString("F1") + "×";

        // ── Graph redraw ──────────────────────────────────────────────────────
        private void RollCanvas_SizeChanged(object s, SizeChangedEventArgs e) => RedrawRoll();

        private static readonly Color RollColour  = (Color)ColorConverter.ConvertFromString("#CE93D8");

        private void RedrawRoll()
        {
            // The slider percentages are passed on unchanged; DrawGraph divides them by 100.
            DrawGraph(RollCanvas, _curvature, _deadzone, _edge, RollColour);
        }

        /// <summary>
        /// Draws a square response-curve graph.
        /// X-axis = raw stick input (-100 to +100).
        /// Y-axis = processed joystick output (-100 to +100).
        /// The linear diagonal (y = x) is shown as a grey dashed reference.
        /// </summary>
        private static void DrawGraph(Canvas canvas,
            double curvature, double deadzone, double edge, Color curveColor)
        {
            // Every redraw rebuilds the canvas from scratch, so old shapes are removed before any
            // new ones are added.
            canvas.Children.Clear();

            double w = canvas.ActualWidth;
            double h = canvas.ActualHeight;
            // Below 8 pixels nothing is drawn, which keeps the padded plot size side - 7 positive.
            if (w < 8 || h < 8) return;

            // ── Square drawing area with a small margin for strokes ──────────
            double side   = Math.Min(w, h);
            // The plot is centred as a square. Example: a 120 by 100 canvas gives side 100,
            // offsetX 10, offsetY 0 and gw 93, so input 0 maps to X 60 and output +1 maps to Y
            // 3.5.
            double offsetX = (w - side) / 2.0;
            double offsetY = (h - side) / 2.0;
            double gw = side - 7.0;  // -3.5px padding each side
            double gh = side - 7.0;

            // Maps input [-1,+1] → canvas X
            double ToCanvasX(double ip) => offsetX + 3.5 + ((ip + 1.0) / 2.0) * gw;
            // Maps output [-1,+1] → canvas Y  (top = +1, bottom = -1)
            double ToCanvasY(double @is) => offsetY + 3.5 + (1.0 - ((@is + 1.0) / 2.0)) * gh;

            // Slider percentages become fractions, e.g. a deadzone of 10 becomes 0.1, matching the
            // range ApplyCurve expects.
            double ce = deadzone   / 100.0;
            double ed = edge       / 100.0;
            double cu = curvature  / 100.0;

            // ── Grid Lines (Every 50%) ─────────────────────────────────────────
            var gridBrush      = new SolidColorBrush(Color.FromArgb(20, 255, 255, 255));
            var gridBrushMajor = new SolidColorBrush(Color.FromArgb(40, 255, 255, 255));

            foreach (double pct in new[] { -1.0, -0.5, 0.0, 0.50, 1.0 })
            {
                // Only the centre line at 0 uses the brighter, thicker brush; the axes drawn
                // afterwards overlay it again.
                bool isMajor = (pct == 0.0);
                var gb       = isMajor ? gridBrushMajor : gridBrush;
                double thick = isMajor ? 0.8 : 0.5;

                // Vertical Grid Line
                canvas.Children.Add(new Line
                {
                    X1 = ToCanvasX(pct), Y1 = offsetY + 3.5,
                    X2 = ToCanvasX(pct), Y2 = offsetY + 3.5 + gh,
                    Stroke = gb, StrokeThickness = thick
                });

                // Horizontal Grid Line
                canvas.Children.Add(new Line
                {
                    X1 = offsetX + 3.5, Y1 = ToCanvasY(pct),
                    X2 = offsetX + 3.5 + gw, Y2 = ToCanvasY(pct),
                    Stroke = gb, StrokeThickness = thick
                });
            }

            var axisBrush = new SolidColorBrush(Color.FromArgb(68, 255, 255, 255));

            // X-axis (output = 0 baseline)
            canvas.Children.Add(new Line
            {
                X1 = offsetX + 3.5,       Y1 = ToCanvasY(0),
                X2 = offsetX + 3.5 + gw,  Y2 = ToCanvasY(0),
                Stroke = axisBrush, StrokeThickness = 0.8
            });
            // Y-axis (input = 0 baseline)
            canvas.Children.Add(new Line
            {
                X1 = ToCanvasX(0), Y1 = offsetY + 3.5,
                X2 = ToCanvasX(0), Y2 = offsetY + 3.5 + gh,
                Stroke = axisBrush, StrokeThickness = 0.8
            });

            // ── Dead-zone indicators ──────────────────────────────────────────
            if (ce > 0.002)
            {
                // The red band spans input -ce to +ce, the range that ApplyCurve flattens to zero.
                double l = ToCanvasX(-ce), r = ToCanvasX(ce);
                var bar = new Rectangle
                {
                    Width  = r - l,
                    Height = gh,
                    Fill   = new SolidColorBrush(Color.FromArgb(34, 255, 85, 85)),
                };
                Canvas.SetLeft(bar, l); Canvas.SetTop(bar, offsetY + 3.5);
                canvas.Children.Add(bar);
            }
            // Fractions at or below 0.002, i.e. a slider setting of 0.2 or less, draw no band,
            // both here and for the centre deadzone above.
            if (ed > 0.002)
            {
                foreach (double ep in new[] { -1.0, 1.0 })
                {
                    // The left band covers -1 to -1+ed and the right band covers 1-ed to 1, where
                    // ApplyCurve's output is already saturated at ±1. Math.Abs and Math.Min keep
                    // the width and left edge valid on both sides.
                    double ex1 = ep < 0 ? ToCanvasX(-1.0)       : ToCanvasX( 1.0 - ed);
                    double ex2 = ep < 0 ? ToCanvasX(-1.0 + ed)  : ToCanvasX( 1.0);
                    var bar = new Rectangle
                    {
                        Width  = Math.Abs(ex2 - ex1),
                        Height = gh,
                        Fill   = new SolidColorBrush(Color.FromArgb(32, 255, 170, 0)),
                    };
                    Canvas.SetLeft(bar, Math.Min(ex1, ex2)); Canvas.SetTop(bar, offsetY + 3.5);
                    canvas.Children.Add(bar);
                }
            }

            // ── y = x linear reference (dashed grey diagonal) ────────────────
            canvas.Children.Add(new Line
            {
                X1 = ToCanvasX(-1), Y1 = ToCanvasY(-1),
                X2 = ToCanvasX( 1), Y2 = ToCanvasY( 1),
                Stroke = new SolidColorBrush(Color.FromArgb(51, 170, 170, 255)),
                StrokeThickness = 1,
                StrokeDashArray = new DoubleCollection { 4.0, 4.0 },
            });

            // ── Response curve polyline ───────────────────────────────────────
            var pl = new Polyline
            {
                Stroke          = new SolidColorBrush(curveColor),
                StrokeThickness = 1.6,
                StrokeLineJoin  = PenLineJoin.Round,
            };

            // 80 samples give 81 points spaced 0.025 apart in input, including both ends, -1 and
            // +1.
            const int SAMPLES = 80;
            var pts = new PointCollection(SAMPLES + 1);
            for (int i = 0; i <= SAMPLES; i++)
            {
                double inp = -1.0 + 2.0 * i / SAMPLES;
                double outp = ApplyCurve(inp, ce, ed, cu);
                pts.Add(new System.Windows.Point(ToCanvasX(inp), ToCanvasY(outp)));
            }
            pl.Points = pts;
            canvas.Children.Add(pl);
        }

        /// <summary>
        /// Response curve used for the UI graph preview.
        /// Input: raw stick position x (-1 to +1), with +1 = physical right/up.
        /// </summary>
        public static double ApplyCurve(double inputN, double centerDZ, double edgeDZ, double curvature)
        {
            double sign = inputN >= 0.0 ? 1.0 : -1.0;
            double absX = Math.Abs(inputN);

            // Inputs inside the centre deadzone give 0, e.g. -0.05 with centerDZ 0.1.
            if (absX <= centerDZ) return 0.0;

            double scale = 1.0 - centerDZ - edgeDZ;
            // If the two deadzones together leave no range, any input outside the centre deadzone
            // jumps straight to full deflection in its direction.
            if (scale <= 0.0) return sign;

            // The remaining range is stretched to 0..1 and capped, so inputs inside the edge
            // deadzone give 1. With both deadzones at 0.1, input 0.5 gives 0.4 / 0.8 = 0.5, and
            // input 0.95 gives 1.
            double linear = Math.Min((absX - centerDZ) / scale, 1.0);

            double processed;
            // With linear 0.5, curvature 0.5 gives 0.5*0.5 + 0.5*0.125 = 0.3125, softer than
            // linear, while curvature -0.5 gives 1 - 0.25 - 0.0625 = 0.6875, stronger. Both
            // branches map 0 to 0 and 1 to 1.
            if (curvature >= 0.0)
            {
                // Cubic bias: lighter at centre, ramps in toward edges.
                processed = (1.0 - curvature) * linear + curvature * Math.Pow(linear, 3.0);
            }
            else
            {
                // Log bias: hard initial response, settles to linear at edges.
                double c = Math.Abs(curvature);
                processed = 1.0 - (1.0 - c) * (1.0 - linear) - c * Math.Pow(1.0 - linear, 3.0);
            }
            // The clamp matters for curvature magnitudes above 1: curvature 2 at linear 0.5 gives
            // -0.25, which becomes 0 before the sign is restored.
            return sign * Math.Clamp(processed, 0.0, 1.0);
        }

        /// <summary>
        /// Apply the curve to a single raw joystick value (-16383 to +16383).
        /// +16383 = physical right/up (positive = RIGHT/UP).
        /// </summary>
        public static int ApplyCurveToRaw(int rawValue, double centerDZPct, double edgeDZPct, double curvatureRaw)
        {
            // Raw values beyond ±16383 are clamped to ±1 and percentages are turned into
            // fractions. With zero deadzones and curvature, 8192 comes back as 8192 and 20000 as
            // 16383.
            double clampedValue = Math.Max(-1.0, Math.Min(1.0, rawValue / 16383.0));
            double result = ApplyCurve(clampedValue, centerDZPct / 100.0, edgeDZPct / 100.0, curvatureRaw / 100.0);
            return (int)Math.Round(result * 16383);
        }

        // ── Value box helpers ─────────────────────────────────────────────────
        private void ValueBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (sender is not TextBox tb) return;
            if (e.Key == Key.Enter)
            {
                // Enter commits nothing itself; it only moves focus on to the next element and
                // consumes the key.
                tb.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                // Find slider in same grid and revert to its value
                if (tb.Parent is Grid g)
                    foreach (var ch in g.Children)
                        if (ch is Slider sl)
                        {
                            // Round to whole numbers
                            tb.Text = ((int)Math.Round(sl.Value)).ToString();
                            // Escape takes the first Slider among the box's siblings in its parent
                            // Grid and shows its value rounded, e.g. 12.6 as 13. A box not
                            // directly inside a Grid keeps its text, but the key is still
                            // consumed.
                            tb.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                            break;
                        }
                e.Handled = true;
            }
        }

        /// <summary>Only allow digits and a leading minus sign.</summary>
        private void ValueBox_NumericOnly(object sender, TextCompositionEventArgs e)
        {
            if (sender is not TextBox tb) return;

            // Allow '-' only if it's at the beginning and text doesn't already have one
            bool isMinus = e.Text == "-" && tb.CaretIndex == 0 && !tb.Text.Contains("-");

            // Allow only digits
            bool isDigit = System.Text.RegularExpressions.Regex.IsMatch(e.Text, @"^\d+$");

            // Marking the input handled rejects it. A minus is accepted only at caret position 0
            // when the text has none yet, so "-12" can be typed but "1-2" cannot.
            e.Handled = !(isDigit || isMinus);
        }

        // ── Nav ───────────────────────────────────────────────────────────────
        private void BackButton_Click(object sender, RoutedEventArgs e) => Close();


        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // The next overlay is shown before this one closes, and the bridged Skip command takes
            // this same path.
            new C172BeforeLandingOverlay().Show();
            Close();
        }

        /// <summary>
        /// DragMove lets the window be moved by dragging it with the left mouse button held down.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) => DragMove();

        /// <summary>
        /// Close and Back both just close the window; OnClosed then detaches the bridge handlers.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e) => Close();
    }
}
