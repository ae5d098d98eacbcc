using System;
using System.Collections.Generic;
using System.Windows.Media;
using Application = System.Windows.Application;

namespace RenneRia
{
    /// <summary>
    /// Airspeed indicator class that handles updating the airspeed needle and card position
    /// based on incoming airspeed and TAS (True Airspeed) data.
    /// Responsible for instance updates including animation timing and data interpolation.
    /// </summary>
    public class Airspeed
    {
        // Transformation for airspeed needle (ASN)
        private RotateTransform ASNRotation;

        // Transformation for airspeed card (ASC)
        private RotateTransform ASCRotation;

        // MIP reference (optional, used for UI updates such as text)
        private MIP _mainWindow;

        // Target rotation angle for airspeed needle
        private float targetAngle;

        // Target rotation angle for airspeed card (TAS)
        private float targetCard;

        // Time interval between frames (used to smooth animation)
        private double frameInterval;

        // Calculated lerp speed for smooth animations
        private double lerpSpeed;

        // Timestamp of the last rendered frame
        private DateTime lastFrameTime = DateTime.UtcNow;

        // Value used during interpolation to determine airspeed angle
        private float currentAirspeed;
        /// <summary>
        /// These fields hold the segment bounds for MapAirspeedToAngle and are overwritten on every
        /// call.
        /// </summary>
        private float nextAirspeed;
        private float currentAngle;
        private float nextAngle;
        private float proportion;

        // Table mapping airspeed values to corresponding needle angles
        private readonly List<(float airspeed, float angle)> airspeedAngleTable = new List<(float, float)>
        {
            (0, 1f),
            (40, 31.2f),
            (45, 41f),
            (50, 50.5f),
            (55, 60.5f),
            (60, 71.2f),
            (65, 81.5f),
            (70, 92.3f),
            (75, 103.8f),
            (80, 115.5f),
            (85, 127.2f),
            (90, 138.9f),
            (95, 151.3f),
            (100, 163.4f),
            (105, 175.2f),
            (110, 185.9f),
            (115, 196.8f),
            (120, 206.8f),
            (125, 215.3f),
            (130, 222.5f),
            (135, 230.8f),
            (140, 239.1f),
            (145, 246.5f),
            (150, 253.5f),
            (155, 260.8f),
            (160, 268.2f),
            (165, 274.6f),
            (170, 280.6f),
            (175, 287.1f),
            (180, 293.5f),
            (185, 300f),
            (190, 306.9f),
            (195, 313.3f),
            (200, 320f),
        };

        // Value used during interpolation to determine knobTAS angle
        private float currentValue;
        /// <summary>
        /// This is the upper bound of the knob table segment and is overwritten on every call.
        /// </summary>
        private float nextValue;

        // Table mapping knobTAS values to corresponding card angles
        private readonly List<(float knobTAS, float angle)> knobTASTable = new List<(float, float)>
        {
            (-1f, 46.6f),
            (0f, 0f),
            (1f, -46.6f),
        };

        /// <summary>
        /// Constructor for Airspeed class.
        /// Initializes transformations and registers necessary event handlers.
        /// </summary>
        /// <param name="asnRotation">Rotation transform for airspeed needle.</param>
        /// <param name="ascRotation">Rotation transform for airspeed card.</param>
        /// <param name="mainWindow">Optional MIP reference for UI updates.</param>
        public Airspeed(RotateTransform asnRotation, RotateTransform ascRotation, MIP mainWindow = null)
        {
            ASNRotation = asnRotation;
            ASCRotation = ascRotation;
            _mainWindow = mainWindow;

            // Listen for Airspeed changes via the CommandBridge
            CommandBridge.RegisterDatarefEvent(DataRefPath.Airspeed, OnAirspeedChanged);

            // Listen for TAS changes via the CommandBridge
            CommandBridge.RegisterDatarefEvent(DataRefPath.KnobTAS, OnTASChanged);

            // Subscribe to rendering event for smooth animations
            CompositionTarget.Rendering += OnRendering;
        }

        /// <summary>
        /// Unsubscribes from all events and rendering to allow proper cleanup
        /// when switching instances.
        /// </summary>
        public void Unsubscribe()
        {
            // Each handler must be removed with the same delegate target it was registered with.
            // Otherwise the instance stays alive through the static event and keeps animating.
            CommandBridge.UnregisterDatarefEvent(DataRefPath.Airspeed, OnAirspeedChanged);
            CommandBridge.UnregisterDatarefEvent(DataRefPath.KnobTAS, OnTASChanged);
            // CompositionTarget.Rendering is static, so without this removal the instance would
            // keep receiving frames after it is replaced.
            CompositionTarget.Rendering -= OnRendering;
        }

        /// <summary>
        /// Handler for Airspeed changes.
        /// Updates needle target angle based on incoming airspeed.
        /// </summary>
        /// <param name="value">New airspeed value.</param>
        private void OnAirspeedChanged(double value)
        {
            // Only the target changes here. The actual needle movement happens in OnRendering, so
            // a burst of updates never makes the needle jump.
            targetAngle = MapAirspeedToAngle((float)value);

            if (_mainWindow != null)
            {
                // The dataref callback may arrive off the UI thread. Invoke blocks that thread
                // until the label on the UI thread has been updated.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // The label is rounded to whole knots, but the needle still uses the unrounded
                    // value.
                    _mainWindow.KIASText.Content = $"{Math.Round(value)} knots";
                });
            }
        }


        /// <summary>
        /// Handler for TAS changes.
        /// Updates card target angle based on incoming TAS.
        /// </summary>
        /// <param name="value">New knobTAS value.</param>
        private void OnTASChanged(double value)
        {
            targetCard = MapKnobTASToAngle((float)value);
        }

        /// <summary>
        /// Rendering event handler that smoothly updates needle and card positions.
        /// Calculates frame interval and applies linear interpolation (lerp) to both
        /// the airspeed needle (ASN) and card (ASC) rotations for smooth animations.
        /// </summary>
        /// <param name="sender">The event source.</param>
        /// <param name="e">The event data.</param>
        private void OnRendering(object sender, EventArgs e)
        {
            // Get current time in UTC to calculate frame interval
            DateTime now = DateTime.UtcNow;
            // Uses the time since the previous frame so that the movement speed stays about the
            // same at any frame rate. lastFrameTime starts from UTC like this line, so the first
            // interval is measured from construction.
            frameInterval = (now - lastFrameTime).TotalSeconds;
            lastFrameTime = now;

            // Adjust lerp speed based on frame interval for smooth animation independent of frame rate
            lerpSpeed = Math.Min(frameInterval * 25, 1.0);

            // Apply linear interpolation to the airspeed needle if change is significant
            if (Abs(targetAngle - ASNRotation.Angle) > 0.001)
            {
                // Moves a fraction of the remaining gap each frame, so the needle slows as it
                // nears the target. At 60 fps, lerpSpeed is 1/60 × 25 ≈ 0.417, so the needle
                // closes about 42% of the gap per frame.
                ASNRotation.Angle = Lerp(ASNRotation.Angle, targetAngle, lerpSpeed);
            }

            // Apply linear interpolation to the airspeed card if change is significant
            if (Abs(targetCard - ASCRotation.Angle) > 0.001)
            {
                // Uses the same per-frame fraction as the needle, so the card and the needle
                // settle at the same rate.
                ASCRotation.Angle = Lerp(ASCRotation.Angle, targetCard, lerpSpeed);
            }
        }

        /// <summary>
        /// Helper method to return the absolute value of a double.
        /// </summary>
        /// <param name="value">The input value.</param>
        /// <returns>The absolute value.</returns>
        private double Abs(double value)
        {
            return value < 0 ? -value : value;
        }

        /// <summary>
        /// Linear interpolation (lerp) helper method.
        /// Interpolates between the current value and target value by the given speed factor.
        /// </summary>
        /// <param name="current">Current value.</param>
        /// <param name="target">Target value to approach.</param>
        /// <param name="speed">Speed factor for interpolation (should be between 0 and 1).</param>
        /// <returns>Interpolated value.</returns>
        private double Lerp(double current, double target, double speed)
        {
            // Snaps to the target once the gap is under 0.001, so the angle lands exactly on the
            // target instead of approaching it without end.
            if (Math.Abs(target - current) < 0.001)
            {
                return target;
            }
            return current + (target - current) * speed;
        }

        /// <summary>
        /// Maps the incoming Airspeed value to a rotation angle using a lookup table.
        /// Uses linear interpolation between discrete values for smooth transitions.
        /// </summary>
        /// <param name="AirspeedValue">The current Airspeed value.</param>
        /// <returns>The corresponding rotation angle (in degrees).</returns>
        private float MapAirspeedToAngle(float AirspeedValue)
        {
            // Loop through the table to find the range AirspeedValue falls into
            for (int i = 0; i < airspeedAngleTable.Count - 1; i++)
            {
                // These are instance fields rather than locals, so this method is not reentrant.
                // It relies on every call coming from the same thread.
                currentAirspeed = airspeedAngleTable[i].airspeed;
                nextAirspeed = airspeedAngleTable[i + 1].airspeed;

                // If AirspeedValue falls between two known values, interpolate between them
                if (AirspeedValue >= currentAirspeed && AirspeedValue <= nextAirspeed)
                {
                    // The table must stay sorted by ascending airspeed. The first segment whose
                    // bounds contain the value wins, so a value on a shared breakpoint such as 45
                    // takes the earlier segment, which gives the same angle.
                    currentAngle = airspeedAngleTable[i].angle;
                    nextAngle = airspeedAngleTable[i + 1].angle;
                    // Converts the airspeed to a fraction along the current table segment. For
                    // example, 52 knots lies between 50 and 55, so the proportion is 0.4 and the
                    // angle is 50.5 + 0.4 × (60.5 − 50.5) = 54.5°.
                    proportion = (AirspeedValue - currentAirspeed) / (nextAirspeed - currentAirspeed);
                    return currentAngle + proportion * (nextAngle - currentAngle);
                }
            }

            // If AirspeedValue is less than the minimum airspeed value, return the angle for the minimum
            if (AirspeedValue < airspeedAngleTable[0].airspeed)
            {
                // Negative airspeeds pin the needle to 1°, the angle for zero knots.
                return airspeedAngleTable[0].angle;
            }

            // If AirspeedValue is greater than the maximum airspeed value, return the angle for the maximum
            return airspeedAngleTable[airspeedAngleTable.Count - 1].angle;
        }


        /// <summary>
        /// Maps the incoming knobTAS value to a rotation angle using a lookup table.
        /// Uses linear interpolation between discrete values for smooth transitions.
        /// </summary>
        /// <param name="knobTASValue">The current knobTAS value.</param>
        /// <returns>The corresponding rotation angle (in degrees).</returns>
        private float MapKnobTASToAngle(float knobTASValue)
        {
            // Loop through the table to find the range knobTASValue falls into
            for (int i = 0; i < knobTASTable.Count - 1; i++)
            {
                currentValue = knobTASTable[i].knobTAS;
                nextValue = knobTASTable[i + 1].knobTAS;

                // If knobTASValue falls between two known values, interpolate between them
                if (knobTASValue >= currentValue && knobTASValue <= nextValue)
                {
                    currentAngle = knobTASTable[i].angle;
                    nextAngle = knobTASTable[i + 1].angle;
                    // Interpolates linearly on a table that is symmetric around zero. For example,
                    // a knob value of 0.5 gives 0 + 0.5 × (−46.6 − 0) = −23.3°, and a value of
                    // −0.5 gives +23.3°.
                    proportion = (knobTASValue - currentValue) / (nextValue - currentValue);
                    return currentAngle + proportion * (nextAngle - currentAngle);
                }
            }

            // If knobTASValue is less than the minimum knobTAS value, return the angle for the minimum
            if (knobTASValue < knobTASTable[0].knobTAS)
            {
                // Values below −1 hold the card at 46.6°, and values above 1 hold it at −46.6°.
                return knobTASTable[0].angle;
            }

            // If knobTASValue is greater than the maximum knobTAS value, return the angle for the maximum
            return knobTASTable[knobTASTable.Count - 1].angle;
        }
    }
}
