/*
 * Lets the user tune how two yoke axes, roll and pitch, map input to output. Each axis has a
 * curvature, a center deadzone and an edge deadzone, loaded from application settings into
 * per-axis arrays and drawn as a response curve on its own canvas. Clicking a graph selects that
 * axis, and three shared sliders then edit that axis's slots and trigger a redraw; the
 * _suppressSliderEvents flag keeps code-driven slider changes from writing back. The climb, DLT,
 * descend and center-trim sliders write straight to settings, and some also write to the shared
 * device-data instance, as they move. ApplyCurve and ApplyCurveToRaw are public static, and the
 * raw variant applies the same shaping the graph draws to signed values scaled by 16383.
 */
using System;
using System.ComponentModel;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Interop;
using System.Windows.Threading;
using Newtonsoft.Json;

namespace RenneRia.ClassSettings
{
    public partial class YokeFlightCalibrationOverlay : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Axis constants double as indexes into _curvature, _deadzone, _edge, AxisColour and
        /// AxisNames; AXIS_NONE means no selection or no hidden axis.
        /// </summary>
        private const int AXIS_ROLL = 0;
        private const int AXIS_PITCH = 1;
        private const int AXIS_NONE = -1;

        /// <summary>
        /// Indexed by axis constant and used for the selected border, the header dot and the curve
        /// stroke.
        /// </summary>
        private static readonly Color[] AxisColour =
        {
            Color.FromRgb(206, 147, 216), // roll — purple
            Color.FromRgb(128, 203, 196)  // pitch — teal
        };
        private static readonly string[] AxisNames = { "ROLL", "PITCH" };

        /// <summary>
        /// Targets used by ResetButton_Click; DEFAULT_CLIMB is also the value the descend slider is
        /// reset to.
        /// </summary>
        private const double DEFAULT_CURVATURE = 0;
        private const double DEFAULT_DEADZONE = 0;
        private const double DEFAULT_EDGE = 0;
        private const double DEFAULT_CLIMB = 100;
        private const double DEFAULT_DLT = 100;
        private const double DEFAULT_PITCH_CENTER = 0;

        /// <summary>
        /// Working per-axis values in slider percent units (DrawGraph and ApplyCurveToRaw divide by
        /// 100), index 0 roll and 1 pitch. They reach settings only through SaveButton_Click.
        /// </summary>
        private readonly double[] _curvature = new double[2];
        private readonly double[] _deadzone = new double[2];
        private readonly double[] _edge = new double[2];

        /// <summary>
        /// The axis the shared curve sliders currently edit, toggled by clicking a graph.
        /// </summary>
        private int _selectedAxis = AXIS_NONE;
        /// <summary>
        /// Axis whose graph Window_Loaded collapses; SelectAxis refuses it and UpdateGraphBorders
        /// leaves its border alone.
        /// </summary>
        private int _hiddenAxis = AXIS_NONE;
        /// <summary>
        /// Raised around code-driven slider writes so the curve handlers ignore them rather than
        /// storing values into the selected axis.
        /// </summary>
        private bool _suppressSliderEvents = false;

        /// <summary>
        /// Height the curve section animates to when an axis is selected; it animates to 0 when
        /// closed.
        /// </summary>
        private const double EXPAND_HEIGHT = 148;

        /// <summary>
        /// Layout mode read in Window_Loaded: 2 hides roll, 3 hides pitch, anything else shows
        /// both.
        /// </summary>
        private readonly int _sequence;
        private readonly C172NormalTakeoffOverlay? _callerTakeoff;

        /// <summary>
        /// Slider values assigned in LoadSettings raise ValueChanged, so any handlers attached to
        /// those sliders run during construction and can write settings.
        /// </summary>
        public YokeFlightCalibrationOverlay()
        {
            InitializeComponent();
            _sequence = 0;
            _callerTakeoff = null;
            PositionOverlay();
            LoadSettings();
            SetNextEnabled(enabled: true);
        }

        private System.Windows.Forms.Screen? _targetScreen;

        /// <summary>
        /// Places the window in the top-right corner of the target screen's working area, 14 DIPs
        /// in from both edges. The screen is looked up once and cached; Window_Loaded looks it up
        /// again but does not reposition.
        /// </summary>
        private void PositionOverlay()
        {
            if (_targetScreen == null)
                _targetScreen = System.Windows.Forms.Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(this).Handle);

            var workArea = OverlayManager.WorkingAreaInDips(this, _targetScreen);
            const double margin = 14;
            // Example: a working-area right edge of 1920 and a window width of 360 give Left =
            // 1920 - 360 - 14 = 1546.
            double x = workArea.Right - Width - margin;
            double y = workArea.Top + margin;

            Left = x;
            Top = y;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _targetScreen = System.Windows.Forms.Screen.FromHandle(
                new System.Windows.Interop.WindowInteropHelper(this).Handle);
            switch (_sequence)
            {
                case 2: // Hide roll graph
                    _hiddenAxis = 0;
                    RollGraphBorder.Visibility = Visibility.Collapsed;
                    PitchGraphBorder.Visibility = Visibility.Visible;
                    // Moving pitch into column 0 with a span of 2 lets it fill the space of the
                    // collapsed roll graph, and clearing the margin lets it reach both edges.
                    Grid.SetColumn(PitchGraphBorder, 0);
                    Grid.SetColumnSpan(PitchGraphBorder, 2);
                    PitchGraphBorder.Margin = new Thickness(0);
                    break;

                case 3: // Hide pitch graph
                    _hiddenAxis = 1;
                    PitchGraphBorder.Visibility = Visibility.Collapsed;
                    RollGraphBorder.Visibility = Visibility.Visible;
                    // Only the span changes here; roll keeps its column.
                    Grid.SetColumnSpan(RollGraphBorder, 2);
                    RollGraphBorder.Margin = new Thickness(0);
                    break;

                default: // Standalone — show both
                    _hiddenAxis = AXIS_NONE;
                    RollGraphBorder.Visibility = Visibility.Visible;
                    PitchGraphBorder.Visibility = Visibility.Visible;
                    break;
            }
            // The FadeIn storyboard comes from the window's resources and is started with the
            // window as its target.
            var fade = (Storyboard)Resources["FadeIn"];
            fade.Begin(this);
        }

        /// <summary>
        /// Curve values load into the arrays as stored, zero included. The climb, DLT and descend
        /// sliders are assigned only when the stored value is non-zero, so a stored 0 leaves the
        /// slider's markup default in place. No graph is drawn here; the canvas SizeChanged
        /// handlers draw once layout sizes them.
        /// </summary>
        private void LoadSettings()
        {
            var s = Properties.Settings.Default;
            _curvature[AXIS_ROLL] = s.RollCurvature;
            _deadzone[AXIS_ROLL] = s.RollCenterDeadzone;
            _edge[AXIS_ROLL] = s.RollEdgeDeadzone;
            _curvature[AXIS_PITCH] = s.PitchCurvature;
            _deadzone[AXIS_PITCH] = s.PitchCenterDeadzone;
            _edge[AXIS_PITCH] = s.PitchEdgeDeadzone;

            if (s.ClimbValue != 0) ClimbSlider.Value = s.ClimbValue;
            if (s.DLTValue != 0) DLTSlider.Value = s.DLTValue;
            if (Properties.Settings.Default.PitchMin != 0) DescendSlider.Value = Properties.Settings.Default.PitchMin;

            PitchCenterSlider.Value = s.PitchCenterTrim;
            // Set here as well because the pitch-center handler runs only when the value actually
            // changes.
            PitchCenterValueLabel.Text = FormatTrim(s.PitchCenterTrim);
        }

        /// <summary>
        /// Copies the working arrays and slider values into settings and saves them. Climb and DLT
        /// are truncated to int, and pitch trim is rounded to one decimal. The descend value is
        /// written by its own handler.
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            var s = Properties.Settings.Default;
            s.RollCurvature = _curvature[AXIS_ROLL];
            s.RollCenterDeadzone = _deadzone[AXIS_ROLL];
            s.RollEdgeDeadzone = _edge[AXIS_ROLL];
            s.PitchCurvature = _curvature[AXIS_PITCH];
            s.PitchCenterDeadzone = _deadzone[AXIS_PITCH];
            s.PitchEdgeDeadzone = _edge[AXIS_PITCH];
            s.ClimbValue = (int)ClimbSlider.Value;
            s.DLTValue = (int)DLTSlider.Value;
            s.PitchCenterTrim = Math.Round(PitchCenterSlider.Value, 1);

            Properties.Settings.Default.RollCurvature = _curvature[AXIS_ROLL];
            Properties.Settings.Default.RollCenterDeadzone = _deadzone[AXIS_ROLL];
            Properties.Settings.Default.RollEdgeDeadzone = _edge[AXIS_ROLL];
            Properties.Settings.Default.PitchCurvature = _curvature[AXIS_PITCH];
            Properties.Settings.Default.PitchCenterDeadzone = _deadzone[AXIS_PITCH];
            Properties.Settings.Default.PitchEdgeDeadzone = _edge[AXIS_PITCH];
            Properties.Settings.Default.ClimbValue = (int)ClimbSlider.Value;
            Properties.Settings.Default.DLTValue = (int)DLTSlider.Value;
            Properties.Settings.Default.PitchCenterTrim = Math.Round(PitchCenterSlider.Value, 1);
            Properties.Settings.Default.Save();

            // Opacity dips to 0.45 and returns over about 240 ms in total, as feedback that the
            // save ran.
            var pulse = new DoubleAnimation(1, .45, new Duration(TimeSpan.FromMilliseconds(120))) { AutoReverse = true };
            SaveBtn.BeginAnimation(OpacityProperty, pulse);
        }

        /// <summary>
        /// Brushes are assigned directly: a blue gradient with white text when enabled, and faint
        /// translucent white fill, border and text when disabled.
        /// </summary>
        private void SetNextEnabled(bool enabled)
        {
            NextBtn.IsEnabled = enabled;
            if (enabled)
            {
                NextBtn.Background = new System.Windows.Media.LinearGradientBrush(
                    System.Windows.Media.Color.FromRgb(0x15, 0x65, 0xC0),
                    System.Windows.Media.Color.FromRgb(0x0D, 0x47, 0xA1), 0);
                NextBtn.BorderBrush = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromArgb(38, 255, 255, 255));
                NextBtn.Foreground = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromRgb(255, 255, 255));
            }
            else
            {
                NextBtn.Background = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromArgb(20, 255, 255, 255));
                NextBtn.BorderBrush = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromArgb(26, 255, 255, 255));
                NextBtn.Foreground = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromArgb(64, 255, 255, 255));
            }
        }

        /// <summary>
        /// Every curve value for both axes goes to zero, climb, DLT and descend to 100, and both
        /// center trims to 0. The climb, DLT, descend and center handlers do not check the suppress
        /// flag, so they still run here and write their own settings. Curve values reach settings
        /// only on Save.
        /// </summary>
        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            // Suppress slider events during reset to prevent snapping back
            _suppressSliderEvents = true;

            for (int axis = 0; axis < 2; axis++)
            {
                _curvature[axis] = DEFAULT_CURVATURE;
                _deadzone[axis] = DEFAULT_DEADZONE;
                _edge[axis] = DEFAULT_EDGE;
            }

            // The shared curve sliders mirror an axis only while one is selected.
            if (_selectedAxis != AXIS_NONE)
            {
                CurvatureSlider.Value = DEFAULT_CURVATURE;
                DeadzoneSlider.Value = DEFAULT_DEADZONE;
                EdgeSlider.Value = DEFAULT_EDGE;
            }

            ClimbSlider.Value = DEFAULT_CLIMB;
            DLTSlider.Value = DEFAULT_DLT;
            DescendSlider.Value = DEFAULT_CLIMB;
            PitchCenterSlider.Value = DEFAULT_PITCH_CENTER;
            RollCenterSlider.Value = 0;

            _suppressSliderEvents = false;

            // The label is set explicitly because the pitch-center handler runs only on a changed
            // value.
            PitchCenterValueLabel.Text = FormatTrim(DEFAULT_PITCH_CENTER);

            // Both graphs are redrawn here because the suppressed curve handlers skipped their
            // redraws.
            RedrawAxis(AXIS_ROLL);
            RedrawAxis(AXIS_PITCH);

            var pulse = new DoubleAnimation(1, .4, new Duration(TimeSpan.FromMilliseconds(120))) { AutoReverse = true };
            ResetBtn.BeginAnimation(OpacityProperty, pulse);
        }

        private void RollGraph_Click(object sender, MouseButtonEventArgs e) => SelectAxis(AXIS_ROLL);
        private void PitchGraph_Click(object sender, MouseButtonEventArgs e) => SelectAxis(AXIS_PITCH);

        /// <summary>
        /// Clicking the selected graph again deselects it and closes the section, while clicking
        /// the other graph switches to it directly. For example, with roll selected, clicking pitch
        /// sets _selectedAxis to 1 and reloads the sliders from pitch's slots. The hidden axis is
        /// ignored.
        /// </summary>
        private void SelectAxis(int axis)
        {
            if (axis == _hiddenAxis) return;

            bool wasSelected = _selectedAxis == axis;
            _selectedAxis = wasSelected ? AXIS_NONE : axis;

            UpdateGraphBorders();

            if (_selectedAxis == AXIS_NONE)
            {
                AnimateExpandSection(open: false);
                return;
            }

            // Without suppression, each slider assignment would call its handler, which would
            // write the value back into the array and redraw once per slider.
            _suppressSliderEvents = true;
            CurvatureSlider.Value = _curvature[axis];
            DeadzoneSlider.Value = _deadzone[axis];
            EdgeSlider.Value = _edge[axis];
            _suppressSliderEvents = false;

            SelectedAxisTitle.Text = $"{AxisNames[axis]} — CURVE SETTINGS";
            SelectedAxisDot.Fill = new SolidColorBrush(AxisColour[axis]);
            // The curvature slider takes the axis colour at alpha 0xCC.
            CurvatureSlider.Foreground = new SolidColorBrush(
                Color.FromArgb(0xCC, AxisColour[axis].R, AxisColour[axis].G, AxisColour[axis].B));

            AnimateExpandSection(open: true);
        }

        /// <summary>
        /// Only visible graphs are restyled; the selected one gets its axis colour and the other
        /// goes neutral.
        /// </summary>
        private void UpdateGraphBorders()
        {
            if (_hiddenAxis != 0)
                SetGraphBorderState(RollGraphBorder, _selectedAxis == AXIS_ROLL, AxisColour[0]);

            if (_hiddenAxis != 1)
                SetGraphBorderState(PitchGraphBorder, _selectedAxis == AXIS_PITCH, AxisColour[1]);
        }

        /// <summary>
        /// A selected graph gets a solid border in the axis colour and a fill at alpha 34; an
        /// unselected one gets a faint white border and background.
        /// </summary>
        private static void SetGraphBorderState(Border border, bool selected, Color colour)
        {
            if (selected)
            {
                border.BorderBrush = new SolidColorBrush(colour);
                border.Background = new SolidColorBrush(Color.FromArgb(34, colour.R, colour.G, colour.B));
            }
            else
            {
                border.BorderBrush = new SolidColorBrush(Color.FromArgb(0x22, 255, 255, 255));
                border.Background = new SolidColorBrush(Color.FromArgb(0x12, 255, 255, 255));
            }
        }

        /// <summary>
        /// Height animates to 148 or 0 over 220 ms, easing out when opening and in when closing,
        /// while the hint fades the other way. Only end values are given, so each animation starts
        /// from the current animated value and a quick re-toggle reverses smoothly.
        /// </summary>
        private void AnimateExpandSection(bool open)
        {
            var heightAnim = new DoubleAnimation(
                open ? EXPAND_HEIGHT : 0,
                new Duration(TimeSpan.FromMilliseconds(220)))
            {
                EasingFunction = new CubicEase { EasingMode = open ? EasingMode.EaseOut : EasingMode.EaseIn }
            };
            CurveExpandSection.BeginAnimation(HeightProperty, heightAnim);

            var hintFade = new DoubleAnimation(
                open ? 0 : 1,
                new Duration(TimeSpan.FromMilliseconds(180)));
            GraphHint.BeginAnimation(OpacityProperty, hintFade);
        }

        /// <summary>
        /// Stores into the selected axis's slot and redraws it; ignored while suppressed or with no
        /// selection.
        /// </summary>
        private void CurvatureSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_suppressSliderEvents || _selectedAxis == AXIS_NONE) return;
            _curvature[_selectedAxis] = e.NewValue;
            RedrawAxis(_selectedAxis);
        }

        /// <summary>
        /// Same pattern as the curvature handler, for the center deadzone.
        /// </summary>
        private void DeadzoneSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_suppressSliderEvents || _selectedAxis == AXIS_NONE) return;
            _deadzone[_selectedAxis] = e.NewValue;
            RedrawAxis(_selectedAxis);
        }

        /// <summary>
        /// Same pattern, for the edge deadzone.
        /// </summary>
        private void EdgeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_suppressSliderEvents || _selectedAxis == AXIS_NONE) return;
            _edge[_selectedAxis] = e.NewValue;
            RedrawAxis(_selectedAxis);
        }

        /// <summary>
        /// Writes the truncated value to PitchMax and to the device data's TakeOffSlider, then
        /// saves at once without waiting for the Save button.
        /// </summary>
        private void ClimbSlider_ValueChanged(object s, RoutedPropertyChangedEventArgs<double> e)
        {
            Properties.Settings.Default.PitchMax = (int)ClimbSlider.Value;
            DeviceSettings.DeviceData.Instance.TakeOffSlider = (int)ClimbSlider.Value;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// The same truncated value goes to both RollMax and RollMin and to the device data's
        /// DoLevelTurnSlider.
        /// </summary>
        private void DLTSlider_ValueChanged(object s, RoutedPropertyChangedEventArgs<double> e)
        {
            Properties.Settings.Default.RollMax = (int)DLTSlider.Value;
            Properties.Settings.Default.RollMin = (int)DLTSlider.Value;
            DeviceSettings.DeviceData.Instance.DoLevelTurnSlider = (int)DLTSlider.Value;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// The value is rounded to one decimal and shown, then the label text is parsed back and
        /// remapped from -2..2 to 0..100. For example, slider 0.96 rounds to 1.0, the label reads
        /// "+1.0", and Remap gives 0 + (1 + 2) * 100 / 4 = 75.
        /// </summary>
        private void PitchCenterSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            double rounded = Math.Round(e.NewValue, 1);
            if (PitchCenterValueLabel != null)
            {
                PitchCenterValueLabel.Text = FormatTrim(rounded);
            }

            Properties.Settings.Default.PitchCenter = Remap(float.Parse(PitchCenterValueLabel.Text), -2 , 2, 0, 100);
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Linear map of v from [i0, i1] to [o0, o1] with no clamping, so inputs outside the range
        /// extrapolate; -2 maps to 0 and 2 to 100.
        /// </summary>
        static float Remap(float v, float i0, float i1, float o0, float o1)
            => o0 + (v - i0) * (o1 - o0) / (i1 - i0);

        /// <summary>
        /// Non-negative values get a leading "+", for example 1.5 becomes "+1.5". Zero is replaced
        /// with 0.0 so that a negative zero, which passes the &gt;= 0 test, prints as "+0.0".
        /// </summary>
        private static string FormatTrim(double v) =>
            (v >= 0 ? "+" : "") + (v == 0 ? 0.0 : v).ToString("F1");

        /// <summary>
        /// DrawGraph sizes from ActualWidth and ActualHeight, so each canvas is redrawn whenever
        /// layout resizes it.
        /// </summary>
        private void RollCanvas_SizeChanged(object s, SizeChangedEventArgs e) => RedrawAxis(AXIS_ROLL);
        private void PitchCanvas_SizeChanged(object s, SizeChangedEventArgs e) => RedrawAxis(AXIS_PITCH);

        /// <summary>
        /// Any index other than roll or pitch, AXIS_NONE included, draws nothing.
        /// </summary>
        private void RedrawAxis(int axis)
        {
            Canvas? canvas = axis switch { AXIS_ROLL => RollCanvas, AXIS_PITCH => PitchCanvas, _ => null };
            if (canvas == null) return;
            DrawGraph(canvas, _curvature[axis], _deadzone[axis], _edge[axis], AxisColour[axis]);
        }

        /// <summary>
        /// Clears the canvas and rebuilds it on every call, in this order: grid, zero axes, shaded
        /// deadzones, dashed linear reference, then the curve. Later shapes paint over earlier
        /// ones.
        /// </summary>
        private static void DrawGraph(
            Canvas canvas, double curvature, double deadzone, double edge, Color curveColor)
        {
            canvas.Children.Clear();

            double w = canvas.ActualWidth;
            double h = canvas.ActualHeight;
            // A canvas under 8 px in either direction is left empty, since it was already cleared.
            if (w < 8 || h < 8) return;

            // A 3.5 px inset on each side leaves a plot area of gw by gh.
            double gw = w - 7;
            double gh = h - 7;

            // Maps -1..1 across the plot, with Y flipped so +1 is at the top. With w = 107, gw =
            // 100 and input 0 lands at x = 3.5 + 50 = 53.5.
            double ToCanvasX(double inputN) => 3.5 + (inputN + 1.0) / 2.0 * gw;
            double ToCanvasY(double outputN) => 3.5 + (1.0 - (outputN + 1.0) / 2.0) * gh;

            double dz = deadzone / 100.0;
            double ez = edge / 100.0;
            double curv = curvature / 100.0;

            var gridMinor = new SolidColorBrush(Color.FromArgb(20, 255, 255, 255));
            var gridMajor = new SolidColorBrush(Color.FromArgb(40, 255, 255, 255));

            // Grid lines sit at -1, -0.5, 0, 0.5 and 1 in both directions; the zero lines are
            // brighter and thicker.
            foreach (double gridVal in new[] { -1, -0.5, 0.0, 0.5, 1.0 })
            {
                bool major = gridVal == 0.0;
                var gb = major ? gridMajor : gridMinor;
                double thick = major ? 0.8 : 0.5;

                canvas.Children.Add(new Line
                {
                    X1 = ToCanvasX(gridVal),
                    Y1 = 3.5,
                    X2 = ToCanvasX(gridVal),
                    Y2 = 3.5 + gh,
                    Stroke = gb,
                    StrokeThickness = thick
                });
                canvas.Children.Add(new Line
                {
                    X1 = 3.5,
                    Y1 = ToCanvasY(gridVal),
                    X2 = 3.5 + gw,
                    Y2 = ToCanvasY(gridVal),
                    Stroke = gb,
                    StrokeThickness = thick
                });
            }

            // The zero axes are drawn again in a brighter brush on top of the grid.
            var zeroBrush =
                new SolidColorBrush(Color.FromArgb(68, 255, 255, 255));
            canvas.Children.Add(new Line
            {
                X1 = 3.5,
                Y1 = ToCanvasY(0),
                X2 = 3.5 + gw,
                Y2 = ToCanvasY(0),
                Stroke = zeroBrush,
                StrokeThickness = 0.8
            });
            canvas.Children.Add(new Line
            {
                X1 = ToCanvasX(0),
                Y1 = 3.5,
                X2 = ToCanvasX(0),
                Y2 = 3.5 + gh,
                Stroke = zeroBrush,
                StrokeThickness = 0.8
            });

            // The red band spans inputs -dz..+dz across the full height; values at or below 0.2%
            // are skipped. A deadzone of 10 gives dz = 0.1, so the band is 10% of gw wide.
            if (dz > 0.002)
            {
                double dzL = ToCanvasX(-dz), dzR = ToCanvasX(dz);
                var dzRect = new Rectangle
                {
                    Width = Math.Max(0, dzR - dzL),
                    Height = gh,
                    Fill = new SolidColorBrush(Color.FromArgb(34, 255, 85, 85))
                };
                Canvas.SetLeft(dzRect, dzL);
                Canvas.SetTop(dzRect, 3.5);
                canvas.Children.Add(dzRect);
            }

            // The orange bands are ez wide at each end, where ApplyCurve has already reached full
            // output.
            if (ez > 0.002)
            {
                foreach (double barSide in new[] { -1.0, 1.0 })
                {
                    double barL = barSide < 0 ? ToCanvasX(-1.0) : ToCanvasX(1.0 - ez);
                    double barR = barSide < 0 ? ToCanvasX(-1.0 + ez) : ToCanvasX(1.0);
                    var eRect = new Rectangle
                    {
                        Width = Math.Abs(barR - barL),
                        Height = gh,
                        Fill = new SolidColorBrush(Color.FromArgb(32, 255, 170, 0))
                    };
                    Canvas.SetLeft(eRect, Math.Min(barL, barR));
                    Canvas.SetTop(eRect, 3.5);
                    canvas.Children.Add(eRect);
                }
            }

            // Reference linear
            canvas.Children.Add(new Line
            {
                X1 = ToCanvasX(-1),
                Y1 = ToCanvasY(-1),
                X2 = ToCanvasX(1),
                Y2 = ToCanvasY(1),
                Stroke = new SolidColorBrush(Color.FromArgb(51, 170, 170, 255)),
                StrokeThickness = 1.0,
                StrokeDashArray = new DoubleCollection { 4, 4 }
            });

            var curvePath = new Polyline
            {
                Stroke = new SolidColorBrush(curveColor),
                StrokeThickness = 1.6,
                StrokeLineJoin = PenLineJoin.Round
            };
            // 80 steps give 81 points spaced 0.025 apart in input, from -1 to 1 inclusive.
            const int steps = 80;
            var pts = new PointCollection(steps + 1);
            for (int i = 0; i <= steps; i++)
            {
                double inputN = -1.0 + 2.0 * i / steps;
                double outputN = ApplyCurve(inputN, dz, ez, curv);
                pts.Add(new System.Windows.Point(ToCanvasX(inputN), ToCanvasY(outputN)));
            }
            curvePath.Points = pts;
            canvas.Children.Add(curvePath);
        }

        /// <summary>
        /// Works on the magnitude and restores the sign, so the curve is symmetric. Input inside
        /// centerDZ gives 0. The rest is rescaled to t in 0..1, which reaches 1 at 1 - edgeDZ.
        /// Positive curvature blends in a cubic that flattens the center, and negative curvature
        /// mirrors it to steepen the center. If the two deadzones sum to 1 or more, any input
        /// outside the center gives full ±1.
        /// </summary>
        public static double ApplyCurve(
            double inputN, double centerDZ, double edgeDZ, double curvature)
        {
            double sign = inputN >= 0 ? 1.0 : -1.0;
            double absIn = Math.Abs(inputN);

            if (absIn <= centerDZ) return 0.0;

            double usableSpan = 1.0 - centerDZ - edgeDZ;
            if (usableSpan <= 0) return sign;

            // Example: input 0.5 with both deadzones 0.1 gives a span of 0.8 and t = 0.4 / 0.8 =
            // 0.5. Curvature 0.5 yields 0.25 + 0.0625 = 0.3125, and curvature -0.5 yields 1 - 0.25
            // - 0.0625 = 0.6875.
            double t = Math.Min((absIn - centerDZ) / usableSpan, 1.0);
            double absOut;

            if (curvature >= 0)
                absOut = (1.0 - curvature) * t + curvature * t * t * t;
            else
            {
                double a = Math.Abs(curvature);
                absOut = 1.0 - (1.0 - a) * (1.0 - t) - a * Math.Pow(1.0 - t, 3);
            }

            // The clamp keeps the magnitude in 0..1 even for curvature outside -1..1; for example,
            // curvature 2 at t = 0.5 gives -0.25, which clamps to 0.
            return sign * Math.Max(0.0, Math.Min(1.0, absOut));
        }

        /// <summary>
        /// Raw values are divided by 16383 and clamped to -1..1, and the percent arguments are
        /// divided by 100. With no deadzone and zero curvature, 8192 returns 8192, and any raw
        /// beyond ±16383 returns ±16383.
        /// </summary>
        public static int ApplyCurveToRaw(int rawValue, double centerDZPct, double edgeDZPct, double curvatureRaw)
        {
            double inputN = Math.Max(-1.0, Math.Min(1.0, rawValue / 16383.0));
            double outputN = ApplyCurve(inputN, centerDZPct / 100.0, edgeDZPct / 100.0, curvatureRaw / 100.0);
            return (int)Math.Round(outputN * 16383.0);
        }

        /// <summary>
        /// Enter moves focus forward. Escape replaces the text with the rounded value of the first
        /// Slider among the box's Grid siblings, then moves focus. Other keys pass through. Escape
        /// is marked handled even when no slider is found.
        /// </summary>
        private void ValueBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (sender is not TextBox tb) return;
            if (e.Key == Key.Enter)
            {
                // Move focus forward
                tb.MoveFocus(new System.Windows.Input.TraversalRequest(
                    System.Windows.Input.FocusNavigationDirection.Next));
                e.Handled = true;
                return;
            }
            if (e.Key != Key.Escape)
                return;

            if (tb.Parent is Grid row)
            {
                foreach (var child in row.Children)
                {
                    if (child is not Slider slider) 
                        continue;
                    tb.Text = ((int)Math.Round(slider.Value)).ToString();
                    tb.MoveFocus(new System.Windows.Input.TraversalRequest(
                        System.Windows.Input.FocusNavigationDirection.Next));
                    break;
                }
            }
            e.Handled = true;
        }

        private void ValueBox_NumericOnly(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Composed text must be all digits, so minus signs and decimal points are rejected as
            // they are typed.
            e.Handled = !System.Text.RegularExpressions.Regex.IsMatch(e.Text, @"^\d+$");
        }

        /// <summary>
        /// With the checklist flag at 1 the window just closes; otherwise a new
        /// C172NormalTakeoffOverlay is shown before this one closes.
        /// </summary>
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            if (Properties.Settings.Default.FlightChecklistIsOpen == 1)
            {
                Close();
                return;
            }
            new C172NormalTakeoffOverlay().Show();
            Close();
        }

        /// <summary>
        /// With the checklist flag at 1 the user confirms closing, and Cancel keeps the panel open;
        /// otherwise it moves on to a new C172NormalTakeoffOverlay, as Back does.
        /// </summary>
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            if (Properties.Settings.Default.FlightChecklistIsOpen == 1)
            {
                var done = MessageBox.Show(
                   "Checklist is complete. Close this panel?",
                   "Checklist Finished",
                   MessageBoxButton.OKCancel,
                   MessageBoxImage.Information);

                if (done == MessageBoxResult.OK)
                    Close();
                return;
            }

            var next = new C172NormalTakeoffOverlay();
            next.Show();
            Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the window be dragged by any left press that a child control does not handle.
            DragMove();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// The property name defaults to the calling member's name.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string? n = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));

        /// <summary>
        /// Mirrors the pitch-center handler, remapping -2..2 to 0..100 into RollCenter. It does not
        /// call Save, so the value persists at the next Save made by another handler or the Save
        /// button.
        /// </summary>
        private void RollCenterSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            double rounded = Math.Round(e.NewValue, 1);
            if (RollCenterValueLabel != null)
            {
                RollCenterValueLabel.Text = FormatTrim(rounded);
            }

            Properties.Settings.Default.RollCenter = Remap(float.Parse(RollCenterValueLabel.Text), -2, 2, 0, 100);
        }

        /// <summary>
        /// Writes the truncated value to PitchMin and the device data's DescendSlider, then saves;
        /// LoadSettings reads PitchMin back into this slider.
        /// </summary>
        private void Descend_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Properties.Settings.Default.PitchMin = (int)DescendSlider.Value;
            DeviceSettings.DeviceData.Instance.DescendSlider = (int)DescendSlider.Value;
            Properties.Settings.Default.Save();
        }
    }
}
