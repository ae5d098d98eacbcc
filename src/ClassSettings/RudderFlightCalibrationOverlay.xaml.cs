/*
 * Runs a draggable overlay window for tuning rudder response curves. Three clickable graphs (yaw,
 * left and right) each plot a curve built from that axis's curvature, centre deadzone and edge
 * deadzone, which are held in parallel per-axis arrays indexed by the AXIS_ constants. Clicking a
 * graph selects it and loads its values into one shared set of sliders; their change handlers
 * write back into the arrays for the selected axis and redraw that graph. Values load from
 * Settings.Default in the constructor and are written back by the Save button, except the yaw
 * trim, which is saved as soon as it changes. The navigation buttons and CommandBridge commands
 * either close the panel or open another checklist overlay first.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using RenneRia.Properties;
using RenneRia.DeviceSettings;
using System.Runtime.InteropServices;

namespace RenneRia.ClassSettings
{
    public partial class RudderFlightCalibrationOverlay : Window, INotifyPropertyChanged
    {

        // Per-axis colours - blue / green / amber
        private static readonly Color[] AxisColour = {
            Color.FromRgb(0x64, 0xB5, 0xF6),   // Yaw   - blue
            Color.FromRgb(0x81, 0xC7, 0x84),   // Left  - green
            Color.FromRgb(0xFF, 0xB7, 0x4D),   // Right - amber
        };

        /// <summary>
        /// Indices into the per-axis arrays and into AxisColour and AxisNames. AXIS_NONE means no
        /// graph is selected, and each handler that indexes with _selectedAxis checks for it first.
        /// </summary>
        private const int AXIS_YAW = 0;
        private const int AXIS_LEFT = 1;
        private const int AXIS_RIGHT = 2;
        private const int AXIS_NONE = -1;

        // Per-axis curve values
        private readonly double[] _curvature = new double[3];
        /// <summary>
        /// DrawGraph reads deadzone and edge as percentages, dividing each by 100.
        /// </summary>
        private readonly double[] _deadzone = new double[3];
        private readonly double[] _edge = new double[3];
        /// <summary>
        /// Selecting the axis that is already selected sets this back to AXIS_NONE.
        /// </summary>
        private int _selectedAxis = AXIS_NONE;
        /// <summary>
        /// Set while code assigns curve-slider values, so the curve handlers don't copy those
        /// values back into the arrays of the selected axis.
        /// </summary>
        private bool _suppressSliderEvents = false;
        /// <summary>
        /// Lets StopHintBlink act only once; later graph clicks return early.
        /// </summary>
        private bool _hintBlinkStopped = false;
        /// <summary>
        /// Height of the curve-settings section when expanded; the collapsed height is 0.
        /// </summary>
        private const double EXPAND_HEIGHT = 148;

        // Per-axis display names
        private static readonly string[] AxisNames = { "YAW", "LEFT", "RIGHT" };

        // Defaults
        private const double DEFAULT_CURVATURE = 0;
        /// <summary>
        /// ResetButton_Click applies these three defaults to every axis.
        /// </summary>
        private const double DEFAULT_DEADZONE = 0;
        private const double DEFAULT_EDGE = 0;


        // Axis limits × 100
        private const double DEFAULT_GL_MAX_LEFT = 100;     // 1.00 × 100
        private const double DEFAULT_GL_MAX_RIGHT = 100;     // 1.00 × 100
        private const double DEFAULT_OGE_MULTIPLIER = 100;     // 1.0  × 100
        private const double DEFAULT_AIRBORNE_MULTIPLIER = 100;     // 1.0  × 100
        /// <summary>
        /// Written to YawCenterSlider on reset; FormatTrim shows it as "+0.0".
        /// </summary>
        private const double DEFAULT_YAW_CENTER = 0;       // 0.0 trim offset

        // Bottom bar display
        private double _maxLeft = DEFAULT_GL_MAX_LEFT;
        private double _maxRight = DEFAULT_GL_MAX_RIGHT;
        private double _ogeMultiplier = DEFAULT_OGE_MULTIPLIER;
        private double _airborneMultiplier = DEFAULT_AIRBORNE_MULTIPLIER;

        /// <summary>
        /// Becomes true on the first Save click and stays true, so the Next button is restyled only
        /// once per window.
        /// </summary>
        private bool _isSaved;
        /// <summary>
        /// Each setter raises PropertyChanged with its own name through CallerMemberName, so bound
        /// bottom-bar text refreshes. The setters don't write to Settings.
        /// </summary>
        public double MaxLeftDisplayValue
        {
            get => _maxLeft;
            set { _maxLeft = value; OnPropertyChanged(); }
        }
        public double MaxRightDisplayValue
        {
            get => _maxRight;
            set { _maxRight = value; OnPropertyChanged(); }
        }
        public double OGEMultiplierValue
        {
            get => _ogeMultiplier;
            set { _ogeMultiplier = value; OnPropertyChanged(); }
        }
        public double AirborneMultiplierValue
        {
            get => _airborneMultiplier;
            set { _airborneMultiplier = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Screen the overlay positions itself on. PositionOverlay fills it only if it is empty,
        /// and Window_Loaded sets it again once the window has a handle.
        /// </summary>
        private System.Windows.Forms.Screen? _targetScreen;



        /// <summary>
        /// Order matters: InitializeComponent creates the named controls that LoadSettings writes
        /// to, and DataContext is set so bindings to the display properties resolve.
        /// </summary>
        public RudderFlightCalibrationOverlay()
        {
            InitializeComponent();
            DataContext = this;
            PositionOverlay();
            LoadSettings();

            // subscribe to panel navigation commands
            CommandBridge.SkipPanelCheckBox += SkipPanelBox;
            // OnClosed removes both handlers again; without that they would keep reaching this
            // window after it closes.
            CommandBridge.BackPanelCheckBox += BackPanelBox;
        }

        /// <summary>
        /// Pins the window to the top-right corner of the working area with a margin of 14. For
        /// example, with a working-area right edge of 1920 and Width 400, Left = 1920 − 400 − 14 =
        /// 1506.
        /// </summary>
        private void PositionOverlay()
        {
            if (_targetScreen == null)
                _targetScreen = System.Windows.Forms.Screen.FromHandle(
                    new System.Windows.Interop.WindowInteropHelper(this).Handle);

            var wa = OverlayManager.WorkingAreaInDips(this, _targetScreen);
            const double margin = 14;
            Left = wa.Right - Width - margin;
            Top = wa.Top + margin;
        }


        // ==== LOAD / RESET ====

        private void LoadSettings()
        {
            // Curve values load unconditionally, so stored zeros stay zero. The limit and
            // multiplier values are applied only when they are non-zero; otherwise the slider
            // keeps its current value.
            var s = Settings.Default;

            _curvature[AXIS_YAW] = s.RudYawCurvature;
            _deadzone[AXIS_YAW] = s.RudYawCenterDeadzone;
            _edge[AXIS_YAW] = s.RudYawEdgeDeadzone;

            _curvature[AXIS_LEFT] = s.RudLeftCurvature;
            _deadzone[AXIS_LEFT] = s.RudLeftCenterDeadzone;
            _edge[AXIS_LEFT] = s.RudLeftEdgeDeadzone;

            _curvature[AXIS_RIGHT] = s.RudRightCurvature;
            _deadzone[AXIS_RIGHT] = s.RudRightCenterDeadzone;
            _edge[AXIS_RIGHT] = s.RudRightEdgeDeadzone;

            if (s.GLMaxLeftRudder != 0) GLMaxleft.Value = s.GLMaxLeftRudder;
            if (s.GLMaxRightRudder != 0) GLMaxright.Value = s.GLMaxRightRudder;
            if (s.AirborneRudderMultiplier != 0) AirborneMultiplierSlider.Value = s.AirborneRudderMultiplier;

            // The display properties are read back from the sliders, so they show the slider's
            // value even when the stored setting was zero and was skipped.
            MaxLeftDisplayValue = GLMaxleft.Value;
            MaxRightDisplayValue = GLMaxright.Value;
            AirborneMultiplierValue = AirborneMultiplierSlider.Value;
            // OGE gets no slider assignment here. Only its display property is set, and only for a
            // non-zero stored value.
            if (s.OGERudderMultiplier != 0) OGEMultiplierValue = s.OGERudderMultiplier;
            // The label is also set directly, so it shows the stored trim in its formatted form,
            // for example 0.5 → "+0.5".
            YawCenterSlider.Value = s.YawCenterTrim;
            YawCenterValueLabel.Text = FormatTrim(s.YawCenterTrim);
        }



        /// <summary>
        /// Curve values are reset only in the arrays and sliders, not in Settings; they reach
        /// Settings only through SaveButton_Click.
        /// </summary>
        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the three curve-slider handlers honour this flag. The limit, multiplier and
            // trim handlers still run for the assignments below.
            _suppressSliderEvents = true;

            for (int i = 0; i < 3; i++)
            {
                _curvature[i] = DEFAULT_CURVATURE;
                _deadzone[i] = DEFAULT_DEADZONE;
                _edge[i] = DEFAULT_EDGE;
            }

            // The shared curve sliders show only the selected axis, so they are updated only when
            // an axis is selected.
            if (_selectedAxis != AXIS_NONE)
            {
                CurvatureSlider.Value = DEFAULT_CURVATURE;
                DeadzoneSlider.Value = DEFAULT_DEADZONE;
                EdgeSlider.Value = DEFAULT_EDGE;
            }

            GLMaxleft.Value = DEFAULT_GL_MAX_LEFT;
            GLMaxright.Value = DEFAULT_GL_MAX_RIGHT;
            AirborneMultiplierSlider.Value = DEFAULT_AIRBORNE_MULTIPLIER;
            YawCenterSlider.Value = DEFAULT_YAW_CENTER;

            _suppressSliderEvents = false;

            // The display properties are set explicitly as well, so OGE, which gets no slider
            // write here, also returns to its default.
            MaxLeftDisplayValue = DEFAULT_GL_MAX_LEFT;
            MaxRightDisplayValue = DEFAULT_GL_MAX_RIGHT;
            OGEMultiplierValue = DEFAULT_OGE_MULTIPLIER;
            AirborneMultiplierValue = DEFAULT_AIRBORNE_MULTIPLIER;
            YawCenterValueLabel.Text = FormatTrim(DEFAULT_YAW_CENTER);

            // All three graphs are redrawn because every axis's arrays changed, not just the
            // selected one.
            RedrawAxis(AXIS_YAW);
            RedrawAxis(AXIS_LEFT);
            RedrawAxis(AXIS_RIGHT);

            // Gives click feedback with a brief opacity dip from 1.0 to 0.4 and back, taking 120
            // ms each way.
            var flash = new DoubleAnimation(1.0, 0.4, new System.Windows.Duration(TimeSpan.FromMilliseconds(120)))
            { AutoReverse = true };
            ResetBtn.BeginAnimation(OpacityProperty, flash);
        }
        # region COmmandbridge
        /// <summary>
        /// Reacts to a CommandBridge message and ignores any command other than the expected
        /// string. Dispatcher.Invoke runs the click handler on this window's UI thread. Passing
        /// null for sender and args is harmless here, because neither click handler reads them.
        /// </summary>
        private void SkipPanelBox(string command)
        {
            if (command != "Skip") return;
            Dispatcher.Invoke(() => { NextButton_Click(null!, null!); });
        }
        private void BackPanelBox(string command)
        {
            if (command != "Back") return;
            Dispatcher.Invoke(() => { BackButton_Click(null!, null!); });
        }
        # endregion
        /// <summary>
        /// Unsubscribes from CommandBridge, then saves Settings. Curve edits that were never
        /// written by Save exist only in the arrays and are dropped.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            CommandBridge.SkipPanelCheckBox -= SkipPanelBox;
            CommandBridge.BackPanelCheckBox -= BackPanelBox;
            Settings.Default.Save();
            base.OnClosed(e);
        }


        // ==== SAVE ====

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Copies all three axes' arrays and the bottom-bar values into Settings, then saves.
            var s = Settings.Default;

            s.RudYawCurvature = _curvature[AXIS_YAW];
            s.RudYawCenterDeadzone = _deadzone[AXIS_YAW];
            s.RudYawEdgeDeadzone = _edge[AXIS_YAW];

            s.RudLeftCurvature = _curvature[AXIS_LEFT];
            s.RudLeftCenterDeadzone = _deadzone[AXIS_LEFT];
            s.RudLeftEdgeDeadzone = _edge[AXIS_LEFT];

            s.RudRightCurvature = _curvature[AXIS_RIGHT];
            s.RudRightCenterDeadzone = _deadzone[AXIS_RIGHT];
            s.RudRightEdgeDeadzone = _edge[AXIS_RIGHT];

            // The max limits are truncated to int, for example 87.9 → 87.
            s.GLMaxLeftRudder = (int)MaxLeftDisplayValue;
            s.GLMaxRightRudder = (int)MaxRightDisplayValue;
            s.OGERudderMultiplier = OGEMultiplierValue;
            s.AirborneRudderMultiplier = AirborneMultiplierValue;
            // The trim is stored rounded to one decimal, for example 0.46 → 0.5.
            s.YawCenterTrim = Math.Round(YawCenterSlider.Value, 1);

            // The yaw range settings are derived from the values just stored. YawMin and YawMax
            // take the left and right limits, and YawMin2 and YawMax2 both take the airborne
            // multiplier as a float.
            Settings.Default.YawMin = s.GLMaxLeftRudder;
            Settings.Default.YawMax = s.GLMaxRightRudder;
            Settings.Default.YawMin2 = (float)s.AirborneRudderMultiplier * 1;
            Settings.Default.YawMax2 = (float)s.AirborneRudderMultiplier * 1;
            Settings.Default.Save();

            var flash = new DoubleAnimation(1.0, 0.45, new System.Windows.Duration(TimeSpan.FromMilliseconds(120)))
            { AutoReverse = true };
            SaveBtn.BeginAnimation(OpacityProperty, flash);
            // Turns the Next button green on the first save only.
            if (!_isSaved)
            {
                _isSaved = true;
                SetNextSaved(true);
            }
        }

        /// <summary>
        /// Records the screen once a real handle exists. The blink storyboard is started as
        /// controllable so that StopHintBlink can stop it.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _targetScreen = System.Windows.Forms.Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(this).Handle);
            ((Storyboard)Resources["FadeIn"]).Begin(this);
            ((Storyboard)Resources["BlinkHint"]).Begin(this, isControllable: true);
        }

        // ==== GRAPH SELECT ====

        private void StopHintBlink()
        {
            // Stopping the storyboard alone can leave a local opacity animation on GraphHint. That
            // animation is cleared with a null animation, and the opacity is forced to fully
            // visible.
            if (_hintBlinkStopped) return;
            _hintBlinkStopped = true;
            ((Storyboard)Resources["BlinkHint"]).Stop(this);
            GraphHint.BeginAnimation(OpacityProperty, null);
            GraphHint.Opacity = 1.0;
        }

        /// <summary>
        /// Each graph click stops the hint first, then toggles that axis's selection.
        /// </summary>
        private void YawGraph_Click(object sender, MouseButtonEventArgs e)
        { StopHintBlink(); SelectAxis(AXIS_YAW); }
        private void LeftGraph_Click(object sender, MouseButtonEventArgs e)
        { StopHintBlink(); SelectAxis(AXIS_LEFT); }
        private void RightGraph_Click(object sender, MouseButtonEventArgs e)
        { StopHintBlink(); SelectAxis(AXIS_RIGHT); }

        /// <summary>
        /// Clicking the selected graph deselects it and collapses the section. Clicking another
        /// graph selects it, loads its three values into the shared sliders and recolours the
        /// title, the dot and the curvature slider.
        /// </summary>
        private void SelectAxis(int axis)
        {
            bool sameAxis = _selectedAxis == axis;
            _selectedAxis = sameAxis ? AXIS_NONE : axis;

            UpdateGraphBorders();

            if (_selectedAxis == AXIS_NONE)
            {
                AnimateExpandSection(expand: false);
                return;
            }

            // Suppression stops these loads from echoing back through the curve handlers as array
            // writes and redraws.
            _suppressSliderEvents = true;
            CurvatureSlider.Value = _curvature[axis];
            DeadzoneSlider.Value = _deadzone[axis];
            EdgeSlider.Value = _edge[axis];
            _suppressSliderEvents = false;

            SelectedAxisTitle.Text = AxisNames[axis] + " — CURVE SETTINGS";
            SelectedAxisDot.Fill = new SolidColorBrush(AxisColour[axis]);
            // Alpha 204 of 255 gives the slider roughly 80% of the axis colour's opacity.
            CurvatureSlider.Foreground = new SolidColorBrush(Color.FromArgb(204, AxisColour[axis].R, AxisColour[axis].G, AxisColour[axis].B));

            AnimateExpandSection(expand: true);
        }

        private void UpdateGraphBorders()
        {
            SetGraphBorderState(YawGraphBorder, _selectedAxis == AXIS_YAW, AxisColour[AXIS_YAW]);
            SetGraphBorderState(LeftGraphBorder, _selectedAxis == AXIS_LEFT, AxisColour[AXIS_LEFT]);
            SetGraphBorderState(RightGraphBorder, _selectedAxis == AXIS_RIGHT, AxisColour[AXIS_RIGHT]);
        }

        /// <summary>
        /// A selected graph gets a solid border in the axis colour over a 34/255-alpha tint of that
        /// colour; an unselected graph falls back to faint white.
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
                border.BorderBrush = new SolidColorBrush(Color.FromArgb(34, 255, 255, 255));
                border.Background = new SolidColorBrush(Color.FromArgb(18, 255, 255, 255));
            }
        }

        /// <summary>
        /// With only a target value given, the animation starts from the current height, so a
        /// toggle in mid-animation reverses from where it is. The hint fades out as the section
        /// opens and back in as it closes.
        /// </summary>
        private void AnimateExpandSection(bool expand)
        {
            double toH = expand ? EXPAND_HEIGHT : 0;

            var heightAnim = new DoubleAnimation(toH, new System.Windows.Duration(TimeSpan.FromMilliseconds(220)))
            {
                EasingFunction = new CubicEase { EasingMode = expand ? EasingMode.EaseOut : EasingMode.EaseIn }
            };
            CurveExpandSection.BeginAnimation(Border.HeightProperty, heightAnim);

            var hintAnim = new DoubleAnimation(expand ? 0 : 1, new System.Windows.Duration(TimeSpan.FromMilliseconds(180)));
            GraphHint.BeginAnimation(OpacityProperty, hintAnim);
        }

        // ==== SLIDER EVENTS ====

        private void CurvatureSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Writes go only to the selected axis and redraw only its graph. The handler does
            // nothing while suppressed or when no axis is selected.
            if (_suppressSliderEvents || _selectedAxis == AXIS_NONE) return;
            _curvature[_selectedAxis] = e.NewValue;
            RedrawAxis(_selectedAxis);
        }

        private void DeadzoneSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_suppressSliderEvents || _selectedAxis == AXIS_NONE) return;
            _deadzone[_selectedAxis] = e.NewValue;
            RedrawAxis(_selectedAxis);
        }

        private void EdgeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_suppressSliderEvents || _selectedAxis == AXIS_NONE) return;
            _edge[_selectedAxis] = e.NewValue;
            RedrawAxis(_selectedAxis);
        }

        /// <summary>
        /// These handlers only update the display properties; Settings is written when Save is
        /// clicked.
        /// </summary>
        private void GLMaxleft_ValueChanged(object s, RoutedPropertyChangedEventArgs<double> e) => MaxLeftDisplayValue = e.NewValue;
        private void GLMaxRight_ValueChanged(object s, RoutedPropertyChangedEventArgs<double> e) => MaxRightDisplayValue = e.NewValue;
        private void OGEMultiplier_ValueChanged(object s, RoutedPropertyChangedEventArgs<double> e) => OGEMultiplierValue = e.NewValue;
        private void AirborneMultiplier_ValueChanged(object s, RoutedPropertyChangedEventArgs<double> e) => AirborneMultiplierValue = e.NewValue;

        /// <summary>
        /// Unlike the other sliders, the trim is saved at once. The rounded value is formatted into
        /// the label, then parsed back and remapped from −2..2 onto 0..100. For example, +0.5 → 0 +
        /// (0.5 + 2) × 100 / 4 = 62.5, and that value also goes to DeviceData.
        /// </summary>
        private void YawCenterSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            double trim = Math.Round(e.NewValue, 1);
            if (YawCenterValueLabel != null)
                YawCenterValueLabel.Text = FormatTrim(trim);
            Settings.Default.YawCenter = Remap(float.Parse(YawCenterValueLabel!.Text), -2, 2, 0, 100);
            DeviceData.Instance.GroundTrimSLider = Remap(float.Parse(YawCenterValueLabel!.Text), -2, 2, 0, 100);
            Settings.Default.Save();
        }
        /// <summary>
        /// Linear map of v from [i0, i1] onto [o0, o1], without clamping, so inputs outside the
        /// input range land outside the output range. Equal i0 and i1 give infinity or NaN in float
        /// arithmetic.
        /// </summary>
        private static float Remap(float v, float i0, float i1, float o0, float o1)
        {
            return o0 + (v - i0) * (o1 - o0) / (i1 - i0);
        }
        /// <summary>
        /// Adds a leading "+" for zero and positive values (negatives keep their own sign) and
        /// shows one decimal. The v == 0 branch swaps −0.0 for 0.0, so zero prints as "+0.0".
        /// </summary>
        private static string FormatTrim(double v)
            => (v >= 0 ? "+" : "") + (v == 0 ? 0.0 : v).ToString("F1");

        // ==== REDRAW ====

        private void YawCanvas_SizeChanged(object s, SizeChangedEventArgs e) => RedrawAxis(AXIS_YAW);
        /// <summary>
        /// DrawGraph sizes everything from ActualWidth and ActualHeight, so each resize needs a
        /// redraw.
        /// </summary>
        private void LeftCanvas_SizeChanged(object s, SizeChangedEventArgs e) => RedrawAxis(AXIS_LEFT);
        private void RightCanvas_SizeChanged(object s, SizeChangedEventArgs e) => RedrawAxis(AXIS_RIGHT);

        /// <summary>
        /// Maps an axis index to its canvas; any other index, including AXIS_NONE, draws nothing.
        /// </summary>
        private void RedrawAxis(int axis)
        {
            Canvas? canvas = axis switch
            {
                AXIS_YAW => YawCanvas,
                AXIS_LEFT => LeftCanvas,
                AXIS_RIGHT => RightCanvas,
                _ => null,
            };
            if (canvas == null) return;

            DrawGraph(canvas,
                _curvature[axis],
                _deadzone[axis],
                _edge[axis],
                AxisColour[axis]);
        }

        /// <summary>
        /// Clears and rebuilds the canvas: grid, axes, shaded bands, then an 81-point polyline.
        /// Input x runs from 0 to 1 with 0.5 at the centre; output y runs from 0 at the bottom to 1
        /// at the top.
        /// </summary>
        private static void DrawGraph(Canvas canvas,
            double curvature, double deadzone, double edge,
            Color curveColor)
        {
            canvas.Children.Clear();
            double w = canvas.ActualWidth;
            double h = canvas.ActualHeight;
            // Below 8 in either dimension, for example before layout when the size is 0, the
            // canvas is left empty.
            if (w < 8 || h < 8) return;

            const double pad = 3.5;
            double gw = w - pad * 2;
            double gh = h - pad * 2;

            double ToCanvasX(double t) => pad + t * gw;
            // Y is flipped because canvas y grows downward, so y = 1 maps to the top inset.
            double ToCanvasY(double y) => pad + gh - y * gh;

            var faintBrush = new SolidColorBrush(Color.FromArgb(0x14, 0xff, 0xff, 0xff));
            var centreBrush = new SolidColorBrush(Color.FromArgb(0x28, 0xff, 0xff, 0xff));
            // Draws grid lines at 1/4, 2/4 and 3/4 in both directions; the middle pair is brighter
            // and thicker to mark the centre.
            for (int i = 1; i <= 3; i++)
            {
                bool isCentre = i == 2;
                var brush = isCentre ? centreBrush : faintBrush;
                double thick = isCentre ? 0.8 : 0.5;

                canvas.Children.Add(new Line
                {
                    X1 = pad,
                    Y1 = pad + gh * (i / 4.0),
                    X2 = pad + gw,
                    Y2 = pad + gh * (i / 4.0),
                    Stroke = brush,
                    StrokeThickness = thick
                });

                canvas.Children.Add(new Line
                {
                    X1 = pad + gw * (i / 4.0),
                    Y1 = pad,
                    X2 = pad + gw * (i / 4.0),
                    Y2 = pad + gh,
                    Stroke = brush,
                    StrokeThickness = thick
                });
            }

            var axisBrush = new SolidColorBrush(Color.FromArgb(0x44, 0xff, 0xff, 0xff));
            canvas.Children.Add(new Line
            {
                X1 = pad,
                Y1 = pad + gh,
                X2 = pad + gw,
                Y2 = pad + gh,
                Stroke = axisBrush,
                StrokeThickness = 0.8
            });
            canvas.Children.Add(new Line
            {
                X1 = pad,
                Y1 = pad,
                X2 = pad,
                Y2 = pad + gh,
                Stroke = axisBrush,
                StrokeThickness = 0.8
            });


            // The percentages become half-widths in x, with 100 taking a quarter of the width. For
            // example, deadzone 40 → 0.1, so the centre band spans x 0.4–0.6. range is what
            // remains of each half for the curve after both bands are taken out.
            double normH = deadzone / 100.0 * 0.5 * 0.5;
            double normK = edge / 100.0 * 0.5 * 0.5;
            double normCur = curvature / 100.0;
            double range = 0.5 - normH - normK;

            // Bands narrower than 0.002 are not shaded, but the curve still uses their exact
            // values.
            if (normH > 0.002)
            {
                var dzRect = new Rectangle
                {
                    Width = normH * 2 * gw,
                    Height = gh,
                    Fill = new SolidColorBrush(Color.FromArgb(0x22, 0xff, 0x55, 0x55))
                };
                Canvas.SetLeft(dzRect, ToCanvasX(0.5 - normH));
                Canvas.SetTop(dzRect, pad);
                canvas.Children.Add(dzRect);
            }

            if (normK > 0.002)
            {
                // One edge band is drawn at each side, each normK wide.
                foreach (bool isLeft in new[] { true, false })
                {
                    var ew = new Rectangle
                    {
                        Width = normK * gw,
                        Height = gh,
                        Fill = new SolidColorBrush(Color.FromArgb(0x20, 0xff, 0xaa, 0x00))
                    };
                    Canvas.SetLeft(ew, isLeft ? pad : ToCanvasX(1.0 - normK));
                    Canvas.SetTop(ew, pad);
                    canvas.Children.Add(ew);
                }
            }

            var pl = new Polyline
            {
                Stroke = new SolidColorBrush(curveColor),
                StrokeThickness = 1.6,
                StrokeLineJoin = PenLineJoin.Round
            };
            var pts = new PointCollection();
            // N segments give N + 1 = 81 sample points.
            const int N = 80;
            for (int i = 0; i <= N; i++)
            {
                double x = i / (double)N;
                double off = x - 0.5;
                double abs = Math.Abs(off);
                double y;

                // Inside the centre deadzone the output holds at 0.5, and in the edge bands it
                // saturates at 0 or 1. Otherwise, progress through the remaining range is blended
                // between linear and cubic by normCur. Example with normH 0.1, normK 0.05 (range
                // 0.35) and curvature 50: x = 0.8 gives progress 0.571, curved = 0.571 × 0.5 +
                // 0.186 × 0.5 ≈ 0.379, so y ≈ 0.69.
                if (abs <= normH) { y = 0.5; }
                else if (abs >= 0.5 - normK) { y = off > 0 ? 1.0 : 0.0; }
                else if (range < 0.0001)
                {
                    // When the two deadzones leave no range, the curve becomes a step, with only
                    // the exact centre at 0.5.
                    y = off > 0 ? 1.0 : off < 0 ? 0.0 : 0.5;
                }
                else
                {
                    // The clamp keeps progress within 0–1 before it is cubed.
                    double progress = Math.Max(0, Math.Min(1, (abs - normH) / range));
                    double curved = progress * (1.0 - normCur) + (progress * progress * progress) * normCur;
                    y = 0.5 + Math.Sign(off) * curved * 0.5;
                }

                pts.Add(new Point(ToCanvasX(x), ToCanvasY(y)));
            }
            pl.Points = pts;
            canvas.Children.Add(pl);
        }

        // ==== VALUE BOXES ====

        private void ValueBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter moves focus onward. Escape refills the box from the first Slider in the same
            // parent Grid, rounded to an integer, then moves focus.
            if (sender is not TextBox tb) return;
            if (e.Key == Key.Enter)
            {
                tb.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                e.Handled = true;
                return;
            }
            if (e.Key == Key.Escape)
            {
                var grid = tb.Parent as Grid;
                if (grid != null)
                {
                    foreach (var child in grid.Children)
                    {
                        if (child is Slider s)
                        {
                            tb.Text = ((int)Math.Round(s.Value)).ToString();
                            tb.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                            break;
                        }
                    }
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Blocks the typed text unless every character is a digit, so '-' and '.' are rejected.
        /// </summary>
        private void ValueBox_NumericOnly(object sender, TextCompositionEventArgs e)
            => e.Handled = !Regex.IsMatch(e.Text, @"^\d+$");

        // ==== NAV / CHROME ====

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // When FlightChecklistIsOpen is 1 the panel simply closes; otherwise a
            // C172CockpitPreflightOverlay is shown before this window closes.
            if (Settings.Default.FlightChecklistIsOpen == 1)
            {
                Close();
                return;
            }
            var checklist = new C172CockpitPreflightOverlay();
            checklist.Show();
            Close();
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // When FlightChecklistIsOpen is 1, the window closes only if the user confirms with
            // OK. Otherwise a C172BeforeTakeoffOverlay is shown and this window closes.
            if (Settings.Default.FlightChecklistIsOpen == 1)
            {
                var r = MessageBox.Show("Checklist is complete. Close this panel?",
                    "Checklist Finished", MessageBoxButton.OKCancel, MessageBoxImage.Information);
                if (r == MessageBoxResult.OK) Close();
                return;
            }
            var checklist = new C172BeforeTakeoffOverlay();
            checklist.Show();
            Close();
        }

        /// <summary>
        /// Gives a green gradient with no border when saved, and a blue gradient with a faint
        /// border and dimmer text otherwise.
        /// </summary>
        private void SetNextSaved(bool saved)
        {
            if (saved)
            {
                NextBtn.Background = new LinearGradientBrush(
                    Color.FromRgb(0x2e, 0x7d, 0x32), Color.FromRgb(0x1b, 0x5e, 0x20), 0);
                NextBtn.BorderBrush = new SolidColorBrush(Color.FromArgb(0x00, 0xff, 0xff, 0xff));
                NextBtn.Foreground = new SolidColorBrush(Color.FromRgb(0xff, 0xff, 0xff));
            }
            else
            {
                NextBtn.Background = new LinearGradientBrush(
                    Color.FromRgb(0x15, 0x65, 0xc0), Color.FromRgb(0x0d, 0x47, 0xa1), 0);
                NextBtn.BorderBrush = new SolidColorBrush(Color.FromArgb(0x26, 0xff, 0xff, 0xff));
                NextBtn.Foreground = new SolidColorBrush(Color.FromArgb(0xb3, 0xff, 0xff, 0xff));
            }
        }

        /// <summary>
        /// A left-button press anywhere that reaches the window starts a drag.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) => DragMove();
        private void CloseButton_Click(object sender, RoutedEventArgs e) => Close();

        // ==== INPC ====

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so each setter needs no argument.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string? n = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
    }
}
