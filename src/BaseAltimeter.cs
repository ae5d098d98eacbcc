/*
 * Animates an altimeter display by rotating four WPF RotateTransforms: the hundreds, thousands and
 * ten-thousands needles and the pressure card. Nested subclasses register handlers with
 * CommandBridge for numeric ids. An incoming altitude is split into three needle positions, each
 * mapped through a piecewise-linear table to a target angle, and pressure is mapped to a card
 * angle. The base constructor hooks CompositionTarget.Rendering, so every frame OnRendering eases
 * each transform toward its target until Unsubscribe detaches it. The subclasses hide Unsubscribe
 * with new, so it must be called through the subclass type to also unregister their ids.
 */
using System.Windows.Media;
using RenneRia;

public abstract class BaseAltimeter
{
    /// <summary>
    /// Variant that drives the needles from ids 49 and 50 and also writes the rounded altitude and
    /// pressure into labels on the optional window.
    /// </summary>
    public class Altimeter : BaseAltimeter
    {
        readonly MIP? _mainWindow;

        public Altimeter(RotateTransform hundred, RotateTransform thousand, RotateTransform tenthousand, RotateTransform card, MIP? mainWindow = null) : base(hundred, thousand, tenthousand, card)
        {
            _mainWindow = mainWindow;
            CommandBridge.RegisterDatarefEvent(49, OnAltimeterData);
            CommandBridge.RegisterDatarefEvent(50, OnBarometerData);
        }

        /// <summary>
        /// The target angles are computed on a thread-pool thread, and only afterwards is the label
        /// written on the window's UI thread through Dispatcher.Invoke.
        /// </summary>
        private async void OnAltimeterData(double value)
        {
            await Task.Run(() => SetTargetAngles((float)value));

            _mainWindow?.Dispatcher.Invoke(() =>
            {
                // Adding 0.5 before the int cast rounds positive altitudes to the nearest foot,
                // e.g. 1234.6 becomes 1235.
                _mainWindow.ALTText.Content = $"{(int)(value + 0.5)} ft";
            });
        }

        private void OnBarometerData(double value)
        {
            SetBarometerAngle((float)value);

            _mainWindow?.Dispatcher.Invoke(() =>
            {
                _mainWindow.BAROText.Content = $"{value:F2} inHg";
            });
        }

        /// <summary>
        /// Because this hides the base method rather than overriding it, a call through a
        /// BaseAltimeter reference detaches only the render hook and leaves ids 49 and 50
        /// registered.
        /// </summary>
        public new void Unsubscribe()
        {
            base.Unsubscribe();

            CommandBridge.UnregisterDatarefEvent(49, OnAltimeterData);
            CommandBridge.UnregisterDatarefEvent(50, OnBarometerData);
        }
    }

    /// <summary>
    /// Variant without text labels. It only drives the needles and the card, from ids 59 and 60.
    /// </summary>
    public class Altimeter_SPI : BaseAltimeter
    {
        public Altimeter_SPI(RotateTransform hundred, RotateTransform thousand, RotateTransform tenthousand, RotateTransform card) : base(hundred, thousand, tenthousand, card)
        {
            CommandBridge.RegisterDatarefEvent(59, OnAltimeterData);
            CommandBridge.RegisterDatarefEvent(60, OnBarometerData);
        }

        private void OnAltimeterData(double value)
        {
            SetTargetAngles((float)value);
        }
        private void OnBarometerData(double value)
        {
            SetBarometerAngle((float)value);
        }

        public new void Unsubscribe()
        {
            base.Unsubscribe();

            CommandBridge.UnregisterDatarefEvent(59, OnAltimeterData);
            CommandBridge.UnregisterDatarefEvent(60, OnBarometerData);
        }
    }

    /// <summary>
    /// Needle angles are not evenly spaced, so MapScale interpolates between neighbours, e.g. 250
    /// ft lands halfway between 72.8 and 107.9, giving 90.35 degrees.
    /// </summary>
    protected readonly static List<(float x, float y)> hundredScaleTable = new List<(float x, float y)>() {
        (0f,    1.2f), (100f,  36.6f), (200f,  72.8f), (300f,  107.9f),
        (400f,  142.93f), (500f,  178.62f), (600f,  214.72f), (700f,  251.74f), (800f,  288.1f),
        (900f,  325.03f), (1000f, 360f)
    };
    protected readonly static List<(float x, float y)> thousandScaleTable = new List<(float x, float y)>() {
        (0f,    1.2f), (1000f,  36.6f), (2000f,  72.8f), (3000f,  107.9f),
        (4000f,  142.93f), (5000f,  178.62f), (6000f,  214.72f), (7000f,  251.74f), (8000f,  288.1f),
        (9000f,  325.03f), (10000f, 360f)
    };
    protected readonly static List<(float x, float y)> tenThousandScaleTable = new List<(float x, float y)>() {
        (0f,    1.2f), (10000f,  36f), (20000f,  72.2f), (30000f,  108.5f),
        (40000f,  144.13f), (50000f,  179.22f), (60000f,  215.32f), (70000f,  251.14f), (80000f,  286.9f),
        (90000f,  323.23f), (100000f, 360f)
    };
    /// <summary>
    /// Standard pressure 29.92 sits at 0 degrees; 30.71 lies halfway to 31.50 and maps to -69.75,
    /// while values below 29.92 turn the card positive.
    /// </summary>
    protected readonly static List<(float inHg, float angle)> BarometerCard = new List<(float inHg, float angle)>
    {
        (27.90f, 185f),
        (29.92f, 0f),
        (31.50f, -139.5f)
    };

    protected RotateTransform _hundred;
    protected RotateTransform _thousand;
    protected RotateTransform _tenthousand;
    protected RotateTransform _card;

    DateTime lastFrameTime = DateTime.UtcNow;
    /// <summary>
    /// Written by SetTargetAngles, which Altimeter runs on a thread-pool thread, and read by
    /// OnRendering on the UI thread without a lock.
    /// </summary>
    protected float targetHundredAngle;
    protected float targetThousandAngle;
    protected float targetTenThousandAngle;
    protected float targetCardAngle;

    protected BaseAltimeter(RotateTransform hundred, RotateTransform thousand, RotateTransform tenthousand, RotateTransform card)
    {
        _hundred = hundred;
        _thousand = thousand;
        _tenthousand = tenthousand;
        _card = card;

        CompositionTarget.Rendering += OnRendering;
    }

    public void Unsubscribe()
    {
        CompositionTarget.Rendering -= OnRendering;
    }

    float Abs(float value) => value < 0f ? -value : value;
    protected void SetTargetAngles(float altitude)
    {
        // C# remainder keeps the sign of the dividend, so adding one period and taking the
        // remainder again keeps results in [0, 1000), e.g. -250 becomes 750.
        float normalizedHundred = ((altitude % 1000) + 1000) % 1000;
        // The division is not truncated, so the thousands needle moves continuously, e.g. 12500 ft
        // gives 2.5, looked up as 2500 for 90.35 degrees; the ten-thousands value gives 1.25,
        // looked up as 12500 for 45.05 degrees.
        float normalizedThousand = (((altitude / 1000) % 10) + 10) % 10;
        float normalizedTenThousand = (((altitude / 10000) % 10) + 10) % 10;

        targetHundredAngle = MapScale(normalizedHundred, hundredScaleTable);
        targetThousandAngle = MapScale(normalizedThousand * 1000, thousandScaleTable);
        targetTenThousandAngle = MapScale(normalizedTenThousand * 10000, tenThousandScaleTable);
    }

    protected void SetBarometerAngle(float value)
    {
        targetCardAngle = MapScale(value, BarometerCard,
            p => p.inHg,
            p => p.angle
        );
    }

    /// <summary>
    /// Scans the table in order for the first segment whose x range contains the value and
    /// interpolates linearly, so x must ascend; a value on a shared point uses the earlier segment.
    /// Below-range negatives return minus the absolute first angle, anything else out of range the
    /// last angle.
    /// </summary>
    protected float MapScale(float value, List<(float x, float y)> scaleTable, float offset = 0f)
    {
        for (int i = 0; i < scaleTable.Count - 1; i++)
        {
            float current = scaleTable[i].x;
            float next = scaleTable[i + 1].x;

            if (value >= current && value <= next)
            {
                float angleCurrent = scaleTable[i].y;
                float angleNext = scaleTable[i + 1].y;
                float proportion = (value - current) / (next - current);
                return angleCurrent + (proportion * (angleNext - angleCurrent)) + offset;
            }
        }

        return value < 0 ? (-Abs(scaleTable[0].y) + offset) : (scaleTable[^1].y + offset);
    }
    /// <summary>
    /// Same interpolation, with accessors selecting the key and angle; out of range it clamps to
    /// the first or last angle, e.g. 26.0 inHg gives 185 and 32.0 gives -139.5.
    /// </summary>
    protected float MapScale<T>(float value, List<T> scaleTable, Func<T, float> getValue, Func<T, float> getAngle, float offset = 0f)
    {
        for (int i = 0; i < scaleTable.Count - 1; i++)
        {
            float current = getValue(scaleTable[i]);
            float next = getValue(scaleTable[i + 1]);

            if (value >= current && value <= next)
            {
                float angleCurrent = getAngle(scaleTable[i]);
                float angleNext = getAngle(scaleTable[i + 1]);
                float proportion = (value - current) / (next - current);
                return angleCurrent + (proportion * (angleNext - angleCurrent)) + offset;
            }
        }

        return value < getValue(scaleTable[0]) ? (getAngle(scaleTable[0]) + offset) : (getAngle(scaleTable[^1]) + offset);
    }

    /// <summary>
    /// The step is the frame time times 25, capped at 1: at about 60 fps a frame of 0.0167 s moves
    /// each needle about 42% of the remaining gap, and any pause of 0.04 s or more jumps straight
    /// to the target.
    /// </summary>
    void OnRendering(object? sender, EventArgs e)
    {
        DateTime now = DateTime.UtcNow;
        double frameInterval = (now - lastFrameTime).TotalSeconds;
        lastFrameTime = now;

        double lerpSpeed = Math.Min(frameInterval * 25.0, 1.0);

        _hundred.Angle = LerpAngle(_hundred.Angle, targetHundredAngle, lerpSpeed);
        _thousand.Angle = LerpAngle(_thousand.Angle, targetThousandAngle, lerpSpeed);
        _tenthousand.Angle = LerpAngle(_tenthousand.Angle, targetTenThousandAngle, lerpSpeed);
        _card.Angle = LerpAngle(_card.Angle, targetCardAngle, lerpSpeed);
    }

	/// <summary>
	/// Both angles are brought into [0, 360) for inputs above -360 and the delta is wrapped into
	/// [-180, 180] so needles take the short way, e.g. 350 toward 10 gives +20 rather than -340;
	/// the result may exceed 360 and is normalized on the next frame.
	/// </summary>
	private double LerpAngle(double current, double target, double speed)
	{
		current = (current + 360) % 360;
		target = (target + 360) % 360;

		double delta = target - current;
		if (delta > 180) delta -= 360;
		else if (delta < -180) delta += 360;

		return current + delta * speed;
	}
}
