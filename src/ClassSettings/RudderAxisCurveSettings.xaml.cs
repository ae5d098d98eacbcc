/*
 * A WPF window that edits, previews and saves deadzone and curvature settings for three rudder
 * axes: a bipolar yaw axis and unipolar left and right axes. The constructor copies the stored
 * values from Settings.Default into the sliders and fills the labels. The graphs are drawn only
 * after the window has loaded and its canvases have a size. After that, each slider change
 * relabels and redraws its own axis. Nothing is persisted until Save is pressed. ApplyCurveToRaw
 * is public and is the same function the yaw graph evaluates, so the preview follows the response
 * math.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System;
using RenneRia.Properties;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace RenneRia.ClassSettings
{
    public partial class RudderAxisCurveSettings : Window
    {
        /// <summary>
        /// Each axis colour is used for both its curve and its translucent deadzone shading,
        /// keeping each graph visually tied to its axis.
        /// </summary>
        private static readonly System.Windows.Media.Color YawColor = System.Windows.Media.Color.FromRgb(0x4F, 0xC3, 0xF7);
        private static readonly System.Windows.Media.Color LeftColor = System.Windows.Media.Color.FromRgb(0xFF, 0x8A, 0x65);
        private static readonly System.Windows.Media.Color RightColor = System.Windows.Media.Color.FromRgb(0x69, 0xF0, 0xAE);

        // Identifies which axis labels to update.
        private const string AxisYaw   = "yaw";
        /// <summary>
        /// The switch in UpdateLabels matches on these strings; any other value updates nothing.
        /// </summary>
        private const string AxisLeft  = "left";
        private const string AxisRight = "right";

        public RudderAxisCurveSettings()
        {
            InitializeComponent();
            // The slider value-changed handlers return early until IsLoaded, so they do nothing
            // during construction; LoadSavedSettings therefore refreshes the labels itself.
            LoadSavedSettings();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var openAnim = (Storyboard)Resources["OpenAnimation"];
            openAnim.Begin(this);

            // Queued at Loaded priority so it runs after pending layout, once the canvases report
            // a real ActualWidth and ActualHeight; drawn earlier, DrawGraph would see sizes under
            // 4 and draw nothing.
            Dispatcher.InvokeAsync(RedrawAllGraphs, System.Windows.Threading.DispatcherPriority.Loaded);
        }

        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) => DragMove();
        private void CloseButton_Click(object sender, RoutedEventArgs e) => Close();

        private void LoadSavedSettings()
        {
            var s = Settings.Default;
            YawCenterDZSlider.Value  = s.RudYawCenterDeadzone;
            YawEdgeDZSlider.Value    = s.RudYawEdgeDeadzone;
            YawCurvatureSlider.Value = s.RudYawCurvature;

            LeftCenterDZSlider.Value  = s.RudLeftCenterDeadzone;
            LeftEdgeDZSlider.Value    = s.RudLeftEdgeDeadzone;
            LeftCurvatureSlider.Value = s.RudLeftCurvature;

            RightCenterDZSlider.Value  = s.RudRightCenterDeadzone;
            RightEdgeDZSlider.Value    = s.RudRightEdgeDeadzone;
            RightCurvatureSlider.Value = s.RudRightCurvature;

            RefreshAllLabels();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            var s = Settings.Default;
            s.RudYawCenterDeadzone  = YawCenterDZSlider.Value;
            s.RudYawEdgeDeadzone    = YawEdgeDZSlider.Value;
            s.RudYawCurvature       = YawCurvatureSlider.Value;

            s.RudLeftCenterDeadzone  = LeftCenterDZSlider.Value;
            s.RudLeftEdgeDeadzone    = LeftEdgeDZSlider.Value;
            s.RudLeftCurvature       = LeftCurvatureSlider.Value;

            s.RudRightCenterDeadzone  = RightCenterDZSlider.Value;
            s.RudRightEdgeDeadzone    = RightEdgeDZSlider.Value;
            s.RudRightCurvature       = RightCurvatureSlider.Value;

            // Only Save writes to the settings store; Reset and slider edits change the window
            // alone until this runs.
            s.Save();
            MessageBox.Show("Rudder axis curve settings saved.", "Saved", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Zeroing every slider turns off all deadzones and curvature, which makes ApplyCurveToRaw
        /// return its input unchanged. The values stay unsaved, and labels and graphs update only
        /// through the value-changed handlers.
        /// </summary>
        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            YawCenterDZSlider.Value  = 0;
            YawEdgeDZSlider.Value    = 0;
            YawCurvatureSlider.Value = 0;

            LeftCenterDZSlider.Value  = 0;
            LeftEdgeDZSlider.Value    = 0;
            LeftCurvatureSlider.Value = 0;

            RightCenterDZSlider.Value  = 0;
            RightEdgeDZSlider.Value    = 0;
            RightCurvatureSlider.Value = 0;
        }

        // ---- Slider handlers ----
        private void YawSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Guards against events raised while sliders are initialised or loaded from settings,
            // before the window and its canvases are ready.
            if (!IsLoaded) return;
            UpdateLabels(AxisYaw);
            DrawGraph(YawGraphCanvas, YawCenterDZSlider.Value, YawEdgeDZSlider.Value, YawCurvatureSlider.Value, YawColor, bipolar: true);
        }

        private void LeftSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!IsLoaded) return;
            UpdateLabels(AxisLeft);
            // Left and right are drawn unipolar (input 0..1), unlike yaw, which spans -1..+1.
            DrawGraph(LeftGraphCanvas, LeftCenterDZSlider.Value, LeftEdgeDZSlider.Value, LeftCurvatureSlider.Value, LeftColor, bipolar: false);
        }

        private void RightSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!IsLoaded) return;
            UpdateLabels(AxisRight);
            DrawGraph(RightGraphCanvas, RightCenterDZSlider.Value, RightEdgeDZSlider.Value, RightCurvatureSlider.Value, RightColor, bipolar: false);
        }

        /// <summary>
        /// Canvas sizes feed every coordinate, so any resize rebuilds all three plots rather than
        /// scaling the old shapes.
        /// </summary>
        private void GraphCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!IsLoaded) return;
            RedrawAllGraphs();
        }

        // ---- Label + graph helpers ----
        private void RefreshAllLabels()
        {
            UpdateLabels(AxisYaw);
            UpdateLabels(AxisLeft);
            UpdateLabels(AxisRight);
        }

        private void UpdateLabels(string axis)
        {
            switch (axis)
            {
                case AxisYaw:
                    // Deadzones are shown with one decimal as percentages; curvature is shown as a
                    // whole number because it is a blend or exponent strength, not a span of
                    // travel.
                    YawCenterDZLabel.Text  = $"{YawCenterDZSlider.Value:F1}%";
                    YawEdgeDZLabel.Text    = $"{YawEdgeDZSlider.Value:F1}%";
                    YawCurvatureLabel.Text = $"{YawCurvatureSlider.Value:F0}";
                    break;
                case AxisLeft:
                    LeftCenterDZLabel.Text  = $"{LeftCenterDZSlider.Value:F1}%";
                    LeftEdgeDZLabel.Text    = $"{LeftEdgeDZSlider.Value:F1}%";
                    LeftCurvatureLabel.Text = $"{LeftCurvatureSlider.Value:F0}";
                    break;
                case AxisRight:
                    RightCenterDZLabel.Text  = $"{RightCenterDZSlider.Value:F1}%";
                    RightEdgeDZLabel.Text    = $"{RightEdgeDZSlider.Value:F1}%";
                    RightCurvatureLabel.Text = $"{RightCurvatureSlider.Value:F0}";
                    break;
            }
        }

        private void RedrawAllGraphs()
        {
            DrawGraph(YawGraphCanvas, YawCenterDZSlider.Value, YawEdgeDZSlider.Value, YawCurvatureSlider.Value, YawColor, bipolar: true);
            DrawGraph(LeftGraphCanvas, LeftCenterDZSlider.Value, LeftEdgeDZSlider.Value, LeftCurvatureSlider.Value, LeftColor, bipolar: false);
            DrawGraph(RightGraphCanvas, RightCenterDZSlider.Value, RightEdgeDZSlider.Value, RightCurvatureSlider.Value, RightColor, bipolar: false);
        }

        // ---- Graph drawing ----
        private static void DrawGraph(Canvas canvas, double centerDZ, double edgeDZ, double curvature, System.Windows.Media.Color axisColor, bool bipolar)
        {
            // Clearing first stops repeated redraws from stacking shapes. The add order below
            // layers grid, shading, reference diagonal and then the curve on top.
            canvas.Children.Clear();

            double width = canvas.ActualWidth;
            double height = canvas.ActualHeight;
            if (width < 4 || height < 4) return;

            DrawGridLines(canvas, width, height, bipolar);
            DrawDeadzoneShading(canvas, width, height, centerDZ, edgeDZ, axisColor, bipolar);
            DrawReferenceLine(canvas, width, height);

            var curve = new Polyline { Stroke = new SolidColorBrush(axisColor), StrokeThickness = 2, StrokeLineJoin = PenLineJoin.Round };
            // 200 segments give 201 sample points, including both end points.
            const int steps = 200;

            for (int i = 0; i <= steps; i++)
            {
                double x;
                double y;
                if (bipolar)
                {
                    // Evaluate the actual raw (-16383..16383) pipeline so the plot matches runtime behavior exactly.
                    double normIn = -1.0 + 2.0 * i / steps; // -1..+1
                    // The int cast truncates toward zero, and the result is divided back to
                    // -1..+1. For example, i=0 gives normIn -1 and raw -16383, which with no
                    // deadzone maps to -1.
                    double raw = ApplyCurveToRaw((int)(normIn * 16383.0), centerDZ, edgeDZ, curvature) / 16383.0;
                    x = (normIn + 1.0) / 2.0 * width;
                    // Canvas y grows downward, so the output is flipped. An output of +1 lands at
                    // y=0 and -1 at y=height.
                    y = (1.0 - (raw + 1.0) / 2.0) * height;
                }
                else
                {
                    double normIn = (double)i / steps; // 0..1
                    // Calls the unipolar helper directly instead of going through ApplyCurveToRaw,
                    // so no integer rounding is applied. With all settings zero the exponent is 1
                    // and the output equals the input, matching the raw shortcut.
                    double normOut = ApplyCurveUnipolar(normIn, centerDZ, edgeDZ, curvature);
                    x = normIn * width;
                    y = (1.0 - normOut) * height;
                }
                curve.Points.Add(new Point(x, y));
            }

            canvas.Children.Add(curve);
        }

        private static void DrawGridLines(Canvas canvas, double w, double h, bool bipolar)
        {
            var brush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(40, 255, 255, 255));

            // Draws three interior lines per direction at quarter intervals; the canvas border
            // stands in for the outer ones.
            for (int i = 1; i < 4; i++)
            {
                double x = w * i / 4.0;
                canvas.Children.Add(new Line { X1 = x, Y1 = 0, X2 = x, Y2 = h, Stroke = brush, StrokeThickness = 0.5 });
            }

            for (int i = 1; i < 4; i++)
            {
                double y = h * i / 4.0;
                canvas.Children.Add(new Line { X1 = 0, Y1 = y, X2 = w, Y2 = y, Stroke = brush, StrokeThickness = 0.5 });
            }

            // For yaw, brighter lines mark zero input and zero output at the canvas centre.
            if (bipolar)
            {
                var zeroBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(80, 255, 255, 255));
                canvas.Children.Add(new Line { X1 = w / 2, Y1 = 0, X2 = w / 2, Y2 = h, Stroke = zeroBrush, StrokeThickness = 1 });
                canvas.Children.Add(new Line { X1 = 0, Y1 = h / 2, X2 = w, Y2 = h / 2, Stroke = zeroBrush, StrokeThickness = 1 });
            }
        }

        private static void DrawReferenceLine(Canvas canvas, double w, double h)
        {
            var refBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(50, 255, 255, 255));
            // The dashed diagonal from bottom-left to top-right is the identity response in both
            // modes, because each maps its input range onto the full width and height.
            canvas.Children.Add(new Line
            {
                X1 = 0, Y1 = h, X2 = w, Y2 = 0,
                Stroke = refBrush, StrokeThickness = 1,
                StrokeDashArray = new DoubleCollection { 4, 4 }
            });
        }

        private static void DrawDeadzoneShading(Canvas canvas, double w, double h, double centerDZ, double edgeDZ, System.Windows.Media.Color axisColor, bool bipolar)
        {
            // Alpha 25 keeps the shading faint so the grid and curve stay visible through it.
            var shadeBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(25, axisColor.R, axisColor.G, axisColor.B));
            double centerNorm = centerDZ / 100.0;
            double edgeNorm = edgeDZ / 100.0;

            if (bipolar)
            {
                // Center deadzone: a filled band around the center line (x == 0).
                if (centerNorm > 0)
                {
                    // dzW is the half-width, because the -1..+1 axis spans the whole canvas. With
                    // 10% on a 200-pixel canvas, dzW is 10 and the band covers 90..110.
                    double dzW = centerNorm * w / 2;
                    var centerDz = new Rectangle { Width = dzW * 2, Height = h, Fill = shadeBrush };
                    canvas.Children.Add(centerDz);
                    Canvas.SetLeft(centerDz, w / 2 - dzW);
                }

                // Edge deadzones: bands at the left (x == -1) and right (x == +1) edges.
                if (edgeNorm > 0)
                {
                    // Each edge band is edgeNorm of the half-span, matching how ApplyCurveToRaw
                    // measures the edge deadzone in absolute value toward ±1.
                    double edgeW = edgeNorm * w / 2;
                    var leftEdge = new Rectangle { Width = edgeW, Height = h, Fill = shadeBrush };
                    canvas.Children.Add(leftEdge);
                    Canvas.SetLeft(leftEdge, 0);

                    var rightEdge = new Rectangle { Width = edgeW, Height = h, Fill = shadeBrush };
                    canvas.Children.Add(rightEdge);
                    Canvas.SetLeft(rightEdge, w - edgeW);
                }
            }
            else
            {
                // Unipolar: a lower deadzone at the left (small signal region up to centerNorm),
                // plus an upper deadzone at the right (near-full pull region of width edgeNorm).
                if (centerNorm > 0)
                {
                    // On the unipolar 0..1 axis, percent maps straight to canvas width. With 15%
                    // on 200 pixels, this is a 30-pixel band from the left edge.
                    var lowerRect = new Rectangle { Width = centerNorm * w, Height = h, Fill = shadeBrush };
                    canvas.Children.Add(lowerRect);
                    Canvas.SetLeft(lowerRect, 0);
                }
                if (edgeNorm > 0)
                {
                    double upperW = edgeNorm * w;
                    var upperRect = new Rectangle { Width = upperW, Height = h, Fill = shadeBrush };
                    canvas.Children.Add(upperRect);
                    Canvas.SetLeft(upperRect, w - upperW);
                }
            }
        }

        // ---- Curve math ----

        // Applies deadzones and curvature to a raw axis value (-16383..16383, or 0..16383 when unipolar).
        // centerDZ and edgeDZ are in percent, curvature in percent of blend strength.
        public static int ApplyCurveToRaw(int rawValue, double centerDZ, double edgeDZ, double curvature, bool unipolar = false)
        {
            // With every setting zero, the value is passed through untouched, skipping the float
            // round trip.
            if (centerDZ == 0 && edgeDZ == 0 && curvature == 0) return rawValue;

            if (unipolar)
            {
                double normIn = (double)rawValue / 16383.0;
                double normOut = ApplyCurveUnipolar(normIn, centerDZ, edgeDZ, curvature);
                return (int)Math.Round(normOut * 16383.0);
            }

            double norm = (double)rawValue / 16383.0;
            // Deadzones and curvature work on the magnitude, and the sign is restored at the end,
            // so the response is symmetric about zero.
            double sign = norm >= 0 ? 1.0 : -1.0;
            double absNorm = Math.Abs(norm);

            double centerNorm = centerDZ / 100.0;
            double edgeNorm = edgeDZ / 100.0;

            // A zero input always returns 0 here, because 0 <= centerNorm for any non-negative
            // center deadzone.
            if (absNorm <= centerNorm) return 0;

            // usable is the input span between the two deadzones. If the deadzones together cover
            // the whole travel, any input past the center deadzone jumps to full output.
            double usable = 1.0 - centerNorm - edgeNorm;
            double t;
            if (usable <= 0) t = 1.0;
            else
            {
                t = (absNorm - centerNorm) / usable;
                // Inputs in the edge deadzone, or beyond ±16383, saturate at t=1.
                if (t > 1.0) t = 1.0;
            }

            // Curvature blends the linear response toward a cubic one; the result is clamped to [0,1].
            double strength = curvature / 100.0;
            // Strength 1 gives t³ and strength -1 gives 2t - t³. Example: center 10%, edge 10%,
            // curvature 50 and raw 8192 give t ≈ 0.5, so out ≈ 0.5 + 0.5·(0.125 - 0.5) = 0.3125,
            // or about 5120.
            double outVal = t + strength * (t * t * t - t);
            // The clamp matters once |strength| exceeds 1. With strength 2 at t=0.5 the formula
            // gives -0.25, which is clamped to 0.
            outVal = Math.Max(0.0, Math.Min(1.0, outVal));

            return (int)Math.Round(sign * outVal * 16383.0);
        }

        private static double ApplyCurveUnipolar(double normIn, double centerDZ, double edgeDZ, double curvature)
        {
            double centerNorm = centerDZ / 100.0;
            double edgeNorm = edgeDZ / 100.0;

            // Covers the lower deadzone and any negative input, both of which give 0.
            if (normIn <= centerNorm) return 0.0;

            double usable = 1.0 - centerNorm - edgeNorm;
            double t;
            if (usable <= 0) t = 1.0;
            else
            {
                t = (normIn - centerNorm) / usable;
                if (t > 1.0) t = 1.0;
            }

            double exponent;
            // Positive curvature raises the exponent above 1, flattening the start of the curve;
            // negative curvature uses the reciprocal, making it steeper. Curvature 50 gives
            // exponent 2, so t=0.5 maps to 0.25, while -50 gives exponent 0.5 and about 0.707.
            // Zero curvature gives exponent 1, a straight line.
            if (curvature >= 0)
                exponent = 1.0 + (curvature / 100.0) * 2.0;
            else
                exponent = 1.0 / (1.0 + (-curvature / 100.0) * 2.0);

            double outVal = Math.Pow(t, exponent);
            // Math.Pow keeps a t in 0..1 inside 0..1, so this clamp changes nothing for those
            // values.
            outVal = Math.Max(0.0, Math.Min(1.0, outVal));
            return outVal;
        }
    }
}
