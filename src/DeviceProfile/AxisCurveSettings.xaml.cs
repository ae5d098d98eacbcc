/*
 * Edits and previews the response curves for the roll and pitch axes. Three sliders per axis
 * (center deadzone, edge deadzone, curvature) load from and save to application settings, and each
 * slider change or canvas resize redraws that axis's graph. RedrawGraph rebuilds a canvas from
 * scratch: it plots ApplyCurve over input −1..1 with deadzone bands, a dashed linear reference and
 * an optional live-input marker. ApplyCurve and ApplyCurveToRaw are static, so the same mapping
 * can be applied to raw axis values without an open window. Other code pushes live positions
 * through UpdateLiveRollInput and UpdateLivePitchInput, which redraw only after a canvas has first
 * been laid out.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using RenneRia.Properties;

namespace RenneRia.DeviceProfile
{
    public partial class AxisCurveSettings : Window
    {
        /// <summary>
        /// Brushes are static and shared by every window instance; the roll and pitch curves differ
        /// only by color.
        /// </summary>
        private static readonly Brush RollCurveColor = new SolidColorBrush(Color.FromRgb(0x4F, 0xC3, 0xF7));
        private static readonly Brush PitchCurveColor = new SolidColorBrush(Color.FromRgb(0xFF, 0x8A, 0x65));
        private static readonly Brush GridColor = new SolidColorBrush(Color.FromArgb(0x44, 0x3A, 0x3A, 0x6A));
        private static readonly Brush DeadzoneColor = new SolidColorBrush(Color.FromArgb(0x33, 0xFF, 0xCC, 0x00));
        private static readonly Brush SaturationColor = new SolidColorBrush(Color.FromArgb(0x33, 0xFF, 0x44, 0x44));

        /// <summary>
        /// Last normalized live positions (−1..1) pushed in from outside; they are kept so that
        /// slider-driven redraws still show the marker.
        /// </summary>
        private double _rollLiveInput = 0;
        private double _pitchLiveInput = 0;

        /// <summary>
        /// Set on the first canvas size change of at least 10×10; until then, live updates only
        /// store the value.
        /// </summary>
        private bool _graphsReady = false;

        public AxisCurveSettings()
        {
            InitializeComponent();
            // Loading after InitializeComponent sets slider values, which fires the ValueChanged
            // handlers; their redraws do nothing until the canvases have a real size.
            LoadSettings();
        }

        private void LoadSettings()
        {
            var s = Settings.Default;
            RollCenterDZSlider.Value = s.RollCenterDeadzone;
            RollEdgeDZSlider.Value = s.RollEdgeDeadzone;
            RollCurvatureSlider.Value = s.RollCurvature;
            PitchCenterDZSlider.Value = s.PitchCenterDeadzone;
            PitchEdgeDZSlider.Value = s.PitchEdgeDeadzone;
            PitchCurvatureSlider.Value = s.PitchCurvature;
            UpdateLabels();
        }

        /// <summary>
        /// Copies slider values into the settings and saves them; moving a slider alone changes
        /// only what the window shows.
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            var s = Settings.Default;
            s.RollCenterDeadzone = RollCenterDZSlider.Value;
            s.RollEdgeDeadzone = RollEdgeDZSlider.Value;
            s.RollCurvature = RollCurvatureSlider.Value;
            s.PitchCenterDeadzone = PitchCenterDZSlider.Value;
            s.PitchEdgeDeadzone = PitchEdgeDZSlider.Value;
            s.PitchCurvature = PitchCurvatureSlider.Value;
            s.Save();
            MessageBox.Show("Axis curve settings saved successfully!", "Saved", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Setting each slider to 0 triggers its ValueChanged redraw; the zeros are then written
        /// and saved at once, without the Save button.
        /// </summary>
        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            RollCenterDZSlider.Value = 0;
            RollEdgeDZSlider.Value = 0;
            RollCurvatureSlider.Value = 0;
            PitchCenterDZSlider.Value = 0;
            PitchEdgeDZSlider.Value = 0;
            PitchCurvatureSlider.Value = 0;
            var s = Settings.Default;
            s.RollCenterDeadzone = 0;
            s.RollEdgeDeadzone = 0;
            s.RollCurvature = 0;
            s.PitchCenterDeadzone = 0;
            s.PitchEdgeDeadzone = 0;
            s.PitchCurvature = 0;
            s.Save();
        }

        private void RollSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateLabels();
            RedrawGraph(RollGraphCanvas, RollCurveColor,
                RollCenterDZSlider.Value, RollEdgeDZSlider.Value, RollCurvatureSlider.Value,
                _rollLiveInput);
        }

        private void PitchSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateLabels();
            RedrawGraph(PitchGraphCanvas, PitchCurveColor,
                PitchCenterDZSlider.Value, PitchEdgeDZSlider.Value, PitchCurvatureSlider.Value,
                _pitchLiveInput);
        }

        /// <summary>
        /// Center and edge deadzones show one decimal with a percent sign, and curvature shows as a
        /// whole number. The null checks let this run while label fields are still unassigned, as
        /// when a slider fires ValueChanged during InitializeComponent.
        /// </summary>
        private void UpdateLabels()
        {
            if (RollCenterDZLabel != null) RollCenterDZLabel.Text = $"{RollCenterDZSlider.Value:F1}%";
            if (RollEdgeDZLabel != null) RollEdgeDZLabel.Text = $"{RollEdgeDZSlider.Value:F1}%";
            if (RollCurvatureLabel != null) RollCurvatureLabel.Text = $"{RollCurvatureSlider.Value:F0}";
            if (PitchCenterDZLabel != null) PitchCenterDZLabel.Text = $"{PitchCenterDZSlider.Value:F1}%";
            if (PitchEdgeDZLabel != null) PitchEdgeDZLabel.Text = $"{PitchEdgeDZSlider.Value:F1}%";
            if (PitchCurvatureLabel != null) PitchCurvatureLabel.Text = $"{PitchCurvatureSlider.Value:F0}";
        }

        private void GraphCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var canvas = sender as Canvas;
            if (canvas == null) return;

            // Guard: wait until canvas has a real size before drawing
            if (canvas.ActualWidth < 10 || canvas.ActualHeight < 10) return;

            // Either canvas reaching a usable size enables live redraws for both; RedrawGraph's
            // own size check still skips the other canvas until it is laid out.
            _graphsReady = true;

            // Any canvas other than the roll one is treated as the pitch canvas.
            if (canvas == RollGraphCanvas)
                RedrawGraph(RollGraphCanvas, RollCurveColor, RollCenterDZSlider.Value, RollEdgeDZSlider.Value, RollCurvatureSlider.Value, _rollLiveInput);
            else
                RedrawGraph(PitchGraphCanvas, PitchCurveColor, PitchCenterDZSlider.Value, PitchEdgeDZSlider.Value, PitchCurvatureSlider.Value, _pitchLiveInput);
        }

        /// <summary>
        /// Slider values are percentages, so a center deadzone of 25 becomes 0.25 and a curvature
        /// of 50 becomes 0.5 before ApplyCurve sees them. Elements are added back to front: grid,
        /// bands, curve, reference line, marker, labels.
        /// </summary>
        private void RedrawGraph(Canvas canvas, Brush curveColor, double centerDZPct, double edgeDZPct, double curvatureRaw, double liveInput)
        {
            if (canvas == null) return;
            if (canvas.ActualWidth < 10 || canvas.ActualHeight < 10) return;

            // Each redraw replaces all children rather than updating them.
            canvas.Children.Clear();

            double W = canvas.ActualWidth;
            double H = canvas.ActualHeight;
            double pad = 10;
            double plotW = W - pad * 2;
            double plotH = H - pad * 2;

            // Maps normalized −1..1 into the padded plot. With W = 220 and pad 10, plotW is 200,
            // so −1 → 10, 0 → 110 and 1 → 210. toY is inverted so that +1 lands at the top.
            Func<double, double> toX = n => pad + (n + 1) / 2.0 * plotW;
            Func<double, double> toY = n => pad + (1 - (n + 1) / 2.0) * plotH;

            double curvature = curvatureRaw / 100.0;
            double cDZ = centerDZPct / 100.0;
            double eDZ = edgeDZPct / 100.0;

            // Grid
            DrawGrid(canvas, toX, toY, pad, W, H);

            // Deadzone highlight
            if (cDZ > 0)
            {
                // The band spans input −cDZ..+cDZ, where ApplyCurve returns 0.
                double x1 = toX(-cDZ);
                double x2 = toX(cDZ);
                var rect = new Rectangle { Width = x2 - x1, Height = plotH, Fill = DeadzoneColor };
                Canvas.SetLeft(rect, x1);
                Canvas.SetTop(rect, pad);
                canvas.Children.Add(rect);
            }

            // Edge deadzone highlight
            if (eDZ > 0)
            {
                // Draws one band at each end, each eDZ wide in input, where the output is already
                // saturated at ±1.
                double x1 = toX(-1.0);
                double x2 = toX(-1.0 + eDZ);
                double x3 = toX(1.0 - eDZ);
                double x4 = toX(1.0);
                var r1 = new Rectangle { Width = x2 - x1, Height = plotH, Fill = SaturationColor };
                Canvas.SetLeft(r1, x1);
                Canvas.SetTop(r1, pad);
                canvas.Children.Add(r1);
                var r2 = new Rectangle { Width = x4 - x3, Height = plotH, Fill = SaturationColor };
                Canvas.SetLeft(r2, x3);
                Canvas.SetTop(r2, pad);
                canvas.Children.Add(r2);
            }

            // Curve
            var polyline = new Polyline
            {
                Stroke = curveColor,
                StrokeThickness = 2,
                StrokeLineJoin = PenLineJoin.Round
            };
            // Takes 201 samples from −1 to +1 in steps of 0.01; for example, i = 150 gives input
            // 0.5.
            int steps = 200;
            for (int i = 0; i <= steps; i++)
            {
                double inNorm = -1.0 + 2.0 * i / steps;
                double outNorm = ApplyCurve(inNorm, cDZ, eDZ, curvature);
                double x = toX(inNorm);
                double y = toY(outNorm);
                polyline.Points.Add(new Point(x, y));
            }
            canvas.Children.Add(polyline);

            // Diagonal (linear reference)
            var diagLine = new Line
            {
                X1 = toX(-1),
                Y1 = toY(-1),
                X2 = toX(1),
                Y2 = toY(1),
                Stroke = new SolidColorBrush(Color.FromArgb(0x33, 0xAA, 0xAA, 0xFF)),
                StrokeThickness = 1,
                StrokeDashArray = new DoubleCollection { 4, 4 }
            };
            canvas.Children.Add(diagLine);

            // Live input dot
            if (Math.Abs(liveInput) > 0.001)
            {
                // The marker is skipped when |liveInput| ≤ 0.001, so a centered axis shows none.
                // The dot sits on the curve at the output for that input.
                double dotX = toX(liveInput);
                double dotY = toY(ApplyCurve(liveInput, cDZ, eDZ, curvature));
                // vertical bar
                var vertLine = new Line
                {
                    X1 = dotX, Y1 = pad,
                    X2 = dotX, Y2 = pad + plotH,
                    Stroke = new SolidColorBrush(Color.FromArgb(0xAA, 0xFF, 0xFF, 0xFF)),
                    StrokeThickness = 1,
                    StrokeDashArray = new DoubleCollection { 2, 3 }
                };
                canvas.Children.Add(vertLine);
                // dot
                var dot = new Ellipse { Width = 8, Height = 8, Fill = curveColor };
                // Offsets the ellipse by half its 8-pixel size so it is centered on the point.
                Canvas.SetLeft(dot, dotX - 4);
                Canvas.SetTop(dot, dotY - 4);
                canvas.Children.Add(dot);
            }

            // Axis labels
            DrawLabel(canvas, "−100%", toX(-1) + 2, pad + plotH - 14, 10);
            DrawLabel(canvas, "+100%", toX(1) - 30, pad + plotH - 14, 10);
            DrawLabel(canvas, "OUT", pad + 2, pad + 2, 9);
            DrawLabel(canvas, "IN", pad + plotW - 14, pad + plotH - 14, 9);
        }

        /// <summary>
        /// Draws vertical and horizontal lines at −1, −0.5, 0, 0.5 and 1 through the same mapping,
        /// thicker at 0, then draws a border around the padded plot. plotW and plotH are recomputed
        /// from W, H and pad exactly as RedrawGraph does.
        /// </summary>
        private void DrawGrid(Canvas canvas, Func<double, double> toX, Func<double, double> toY,
            double pad, double W, double H)
        {
            double plotW = W - pad * 2;
            double plotH = H - pad * 2;

            double[] steps = { -1, -0.5, 0, 0.5, 1 };
            foreach (double v in steps)
            {
                double x = toX(v);
                double y = toY(v);
                var vLine = new Line
                {
                    X1 = x, Y1 = pad, X2 = x, Y2 = pad + plotH,
                    Stroke = GridColor, StrokeThickness = v == 0 ? 1.2 : 0.6
                };
                canvas.Children.Add(vLine);
                var hLine = new Line
                {
                    X1 = pad, Y1 = y, X2 = pad + plotW, Y2 = y,
                    Stroke = GridColor, StrokeThickness = v == 0 ? 1.2 : 0.6
                };
                canvas.Children.Add(hLine);
            }

            // Border
            var border = new Rectangle
            {
                Width = plotW, Height = plotH,
                Stroke = new SolidColorBrush(Color.FromArgb(0x55, 0x3A, 0x3A, 0x6A)),
                StrokeThickness = 1,
                Fill = Brushes.Transparent
            };
            Canvas.SetLeft(border, pad);
            Canvas.SetTop(border, pad);
            canvas.Children.Add(border);
        }

        /// <summary>
        /// Places a small semi-transparent text block with its top-left corner at (x, y).
        /// </summary>
        private void DrawLabel(Canvas canvas, string text, double x, double y, double fontSize)
        {
            var tb = new TextBlock
            {
                Text = text,
                Foreground = new SolidColorBrush(Color.FromArgb(0x77, 0xAA, 0xAA, 0xCC)),
                FontSize = fontSize,
                FontFamily = new FontFamily("Segoe UI")
            };
            Canvas.SetLeft(tb, x);
            Canvas.SetTop(tb, y);
            canvas.Children.Add(tb);
        }

        /// <summary>
        /// Maps a normalized input in −1..1 to an output in −1..1, symmetric in sign. Inputs within
        /// centerDZ give 0. The remaining span, 1 − centerDZ − edgeDZ, is rescaled to t in 0..1,
        /// and anything past it clamps to 1. Positive curvature blends t toward t³, which is softer
        /// near center; negative curvature blends toward 1 − (1 − t)³, which is steeper. Example
        /// with centerDZ 0.1, edgeDZ 0.1 and input 0.5: t = 0.4/0.8 = 0.5, so curvature 0.5 gives
        /// 0.25 + 0.0625 = 0.3125 and curvature −0.5 gives 0.6875.
        /// </summary>
        public static double ApplyCurve(double inputN, double centerDZ, double edgeDZ, double curvature)
        {
            double sign = inputN >= 0 ? 1.0 : -1.0;
            double abs = Math.Abs(inputN);
            if (abs <= centerDZ) return 0.0;

            double live = 1.0 - centerDZ - edgeDZ;
            // When the deadzones cover the whole range, any input outside the center deadzone
            // jumps straight to full output.
            if (live <= 0) return sign;

            double t = (abs - centerDZ) / live;
            // Inputs in the edge deadzone give t above 1, and clamping makes them full output; for
            // example, input 0.95 with both deadzones at 0.1 gives t = 1.0625 → 1.
            t = Math.Min(t, 1.0);

            double lerped = (1 - Math.Abs(curvature)) * t + Math.Abs(curvature) * t * t * t;
            if (curvature < 0)
                lerped = 1.0 - (1.0 - Math.Abs(curvature)) * (1.0 - t) - Math.Abs(curvature) * Math.Pow(1.0 - t, 3);

            // Clamping keeps the result within ±1 even when |curvature| exceeds 1 and the blend
            // leaves 0..1.
            return sign * Math.Max(0.0, Math.Min(1.0, lerped));
        }

        // Apply curve to a raw axis value (-16383..16383)
        public static int ApplyCurveToRaw(int rawValue, double centerDZPct, double edgeDZPct, double curvatureRaw)
        {
            // Values beyond ±16383 are clamped to ±1 first. With all settings at zero the curve is
            // the identity, so 8192 comes back as 8192 after rounding.
            double normalized = Math.Max(-1.0, Math.Min(1.0, rawValue / 16383.0));
            double cDZ = centerDZPct / 100.0;
            double eDZ = edgeDZPct / 100.0;
            double curv = curvatureRaw / 100.0;
            double result = ApplyCurve(normalized, cDZ, eDZ, curv);
            return (int)Math.Round(result * 16383.0);
        }

        /// <summary>
        /// Takes a normalized −1..1 position; the redraw reads the current slider values so the
        /// marker matches the curve on screen.
        /// </summary>
        public void UpdateLiveRollInput(double normalizedInput)
        {
            _rollLiveInput = normalizedInput;
            if (_graphsReady)
                RedrawGraph(RollGraphCanvas, RollCurveColor,
                    RollCenterDZSlider.Value, RollEdgeDZSlider.Value, RollCurvatureSlider.Value,
                    _rollLiveInput);
        }

        /// <summary>
        /// Works the same way as the roll version, but for the pitch canvas.
        /// </summary>
        public void UpdateLivePitchInput(double normalizedInput)
        {
            _pitchLiveInput = normalizedInput;
            if (_graphsReady)
                RedrawGraph(PitchGraphCanvas, PitchCurveColor,
                    PitchCenterDZSlider.Value, PitchEdgeDZSlider.Value, PitchCurvatureSlider.Value,
                    _pitchLiveInput);
        }

        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double-click returns without starting a drag.
            if (e.ClickCount == 2) return;
            this.DragMove();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The open animation is optional; without the resource, the window simply appears.
            if (this.Resources.Contains("OpenAnimation"))
            {
                var anim = (System.Windows.Media.Animation.Storyboard)this.Resources["OpenAnimation"];
                anim.Begin(this);
            }
        }
    }
}
