using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace RenneRia
{
    /// <summary>
    /// Base class for aircraft attitude indicator components.
    /// Provides shared logic for updating visual elements such as the artificial horizon,
    /// hoop, roll indicator, and off flag based on incoming value-based data.
    /// </summary>
    public abstract class BaseAttitudeIndicator
    {
        // Rotation transform for the aircraft indicator (AI), controls aircraft roll.
        protected RotateTransform AIRotation;

        // Translation transform for the artificial horizon position (pitch movement), controls aircraft pitch.
        protected TranslateTransform HorizonPosition;

        // Translation transform for the hoop (moving ring) position based on AH Adjust input.
        protected TranslateTransform HoopPosition;

        // Rotation transform for the off flag (animated when engine/vacuum state changes).
        protected RotateTransform OffPosition;

        // Target angle for roll rotation (in degrees).
        protected float targetAngle;

        // Target pixel displacement for artificial horizon (pitch).
        protected float targetPosition;

        // Target displacement for the hoop based on AH Adjust mapping.
        protected float targetHoopPosition;

        // Subclasses provide their specific hoop mapping table.
        protected abstract List<(float x, float y)> HoopTable { get; }

        // Speed for smooth interpolation of the hoop position.
        private double lerpHoop = 0.1f;

        // Speed for animating the off flag.
        private double lerpEngineOff = 0.05f;

        /// <summary>
        /// This speed is kept separate from lerpEngineOff for the flag's return movement.
        /// </summary>
        private double lerpEngineOn = 0.01f;

        // Tracks time of last rendered frame for calculating frame interval.
        private DateTime lastFrameTime = DateTime.UtcNow;

        // Interval since last frame, used to adjust lerpSpeed dynamically.
        private double frameInterval;

        // Calculated interpolation speed based on frame rate (smooth animation factor).
        private double lerpSpeed;

        // Engine running state (1.0 means engine is running, 0.0 means off).
        protected float engineState;

        // Vacuum system state (0.0 means vacuum is working, otherwise off)
        protected float vacuumState;


        // Temporary variables used for interpolation of the hoop table values.
        private float currentValue;
        /// <summary>
        /// These are scratch fields for MapHoopToPosition and are overwritten on every call.
        /// </summary>
        private float nextValue;
        private float currentPosition;
        private float nextPosition;
        private float proportion;

        // Temporary value used to check and clamp roll angle inputs
        private float checkRoll;

        /// <summary>
        /// Constructor that initializes transform references and registers for rendering.
        /// All derived classes use this constructor.
        /// </summary>
        /// <param name="aiRotation">Aircraft roll rotation transform.</param>
        /// <param name="horizonPosition">Artificial horizon movement transform.</param>
        /// <param name="hoopPosition">Hoop movement transform (moving ring).</param>
        /// <param name="offPosition">Off flag rotation transform.</param>
        protected BaseAttitudeIndicator(RotateTransform aiRotation, TranslateTransform horizonPosition, TranslateTransform hoopPosition, RotateTransform offPosition)
        {
            // The transforms are not owned here and are changed in place every frame, so they must
            // belong to elements on the UI thread.
            AIRotation = aiRotation;
            HorizonPosition = horizonPosition;
            HoopPosition = hoopPosition;
            OffPosition = offPosition;

            // Subscribe to rendering to handle smooth animations
            CompositionTarget.Rendering += OnRendering;
        }

        /// <summary>
        /// Unsubscribes from the rendering event to prevent resource leaks when switching instruments.
        /// </summary>
        public void Unsubscribe()
        {
            // This removes the static frame subscription so that a replaced indicator stops
            // animating and can be collected.
            CompositionTarget.Rendering -= OnRendering;
        }

        /// <summary>
        /// Handler for roll changes (AI input). Adjusts the target roll angle based on incoming data.
        /// Clamps the roll angle to a maximum of 90 degrees.
        /// </summary>
        /// <param name="roll">Roll value from the dataref.</param>
        protected void OnRollChanged(float roll)
        {
            // The sign is flipped so that the rotation of the drawn horizon runs opposite to the
            // aircraft's bank. For example, a roll of 30 becomes a target of −30°, and a roll of
            // 100 becomes −100, which is clamped to −90°.
            checkRoll = -roll;

            // The limit of ±90° applies after the sign flip, so it bounds the displayed rotation
            // and not the raw input.
            if (checkRoll >= 90f)
            {
                targetAngle = 90f;
                return;
            }
            if (checkRoll <= -90f)
            {
                targetAngle = -90f;
                return;
            }
            targetAngle = checkRoll;
        }

        /// <summary>
        /// Handler for engine running state changes.
        /// Updates the internal engineState field, which reflects whether the engine is running or not.
        /// the 'value' is expected to be 1.0f when the engine is running and 0.0f when it is off.
        /// </summary>
        /// <param name="value">Engine state value.</param>
        protected void OnEngineChanged(double value)
        {
            // The value is compared exactly to 1 in OnRendering, so any other value counts as not
            // running.
            engineState = (float)value;
        }

        /// <summary>
        /// Handler for vacuum system state changes.
        /// Updates the internal vacuumState field, which indicates whether the vacuum system 
        /// is working (value == 0) or not (value != 0).
        /// </summary>
        /// <param name="value">Vacuum state value (0 = working, any other value = system off).</param>
        protected void OnVacuumChanged(double value)
        {
            // Only an exact 0 counts as working in OnRendering.
            vacuumState = (float)value;
        }


        /// <summary>
        /// Handler for pitch changes (AH data). Adjusts pitch movement of the artificial horizon.
        /// </summary>
        /// <param name="pitch">Current pitch value from the dataref.</param>
        /// <param name="pitchMultiplier">Multiplier used to scale the artificial horizon's movement.</param>
        protected void OnPitchChanged(double pitch, float pitchMultiplier)
        {
            // pitchMultiplier converts the pitch into a vertical offset in pixels. For example, a
            // pitch of 5 with a multiplier of 2 moves the horizon by 10 pixels.
            targetPosition = (float)pitch * pitchMultiplier;
        }

        /// <summary>
        /// Handler for AH Adjust changes. Maps incoming AH Adjust value to a hoop position.
        /// </summary>
        /// <param name="adjust">The AH Adjust input value.</param>
        protected void OnAHAdjustChanged(float adjust)
        {
            // Only the target is stored. The hoop then moves toward it by a fixed 10% per frame in
            // OnRendering.
            targetHoopPosition = MapHoopToPosition(adjust);
        }

        /// <summary>
        /// Frame rendering event. Interpolates transforms to create smooth movement independent of frame rate.
        /// </summary>
        private void OnRendering(object sender, EventArgs e)
        {
            // Calculate frame interval for smooth movement independent of FPS
            DateTime now = DateTime.UtcNow;
            // Uses the same frame-interval approach as Airspeed, so roll and pitch settle at a
            // rate that does not depend on the frame rate.
            frameInterval = (now - lastFrameTime).TotalSeconds;
            lastFrameTime = now;

            lerpSpeed = Math.Min(frameInterval * 25, 1.0);

            // Apply interpolation to the three main transforms (smooth animation for roll, pitch, hoop)
            AIRotation.Angle = Lerp(AIRotation.Angle, targetAngle, lerpSpeed);
            HorizonPosition.Y = Lerp(HorizonPosition.Y, targetPosition, lerpSpeed);
            // The hoop uses a fixed step per frame rather than a time-based one, so it moves
            // faster on higher refresh rates.
            HoopPosition.Y = Lerp(HoopPosition.Y, targetHoopPosition, lerpHoop);

            // The flag turns away to −90° only when the engine state is exactly 1 and the vacuum
            // state is exactly 0. Any other pair of values, including fractional ones, returns the
            // flag to 0°.
            if (engineState == 1f && vacuumState == 0f)
            {
                // If engine is running and vacuum works, animate "off" flag to -90 degrees
                OffPosition.Angle = Lerp(OffPosition.Angle, -90, lerpEngineOff);
                // This return skips the line below, so exactly one target is applied to the flag
                // each frame.
                return;
            }

            // Otherwise animate "off" flag to 0 degrees
            OffPosition.Angle = Lerp(OffPosition.Angle, 0, lerpEngineOff);

        }

        /// <summary>
        /// Maps the incoming AH Adjust value to a hoop displacement using a lookup table.
        /// Performs linear interpolation between defined breakpoints.
        /// </summary>
        /// <param name="hoopValue">Current AH Adjust value.</param>
        /// <returns>Translational position to be applied to the hoop transform.</returns>
        private float MapHoopToPosition(float hoopValue)
        {
            // Iterate over the HoopTable to find where hoopValue fits
            for (int i = 0; i < HoopTable.Count - 1; i++)
            {
                currentValue = HoopTable[i].x;
                nextValue = HoopTable[i + 1].x;

                if (hoopValue >= currentValue && hoopValue <= nextValue)
                {
                    currentPosition = HoopTable[i].y;
                    nextPosition = HoopTable[i + 1].y;
                    // HoopTable must be sorted by ascending x. A subclass table with two equal x
                    // values next to each other would make this step divide by zero.
                    proportion = (hoopValue - currentValue) / (nextValue - currentValue);

                    return currentPosition + proportion * (nextPosition - currentPosition);
                }
            }

            // Clamp to edge values if hoopValue is outside range
            if (hoopValue < HoopTable[0].x)
                return HoopTable[0].y;
            else
                return HoopTable[HoopTable.Count - 1].y;
        }

        /// <summary>
        /// Simple linear interpolation helper function.
        /// Smooths a transform value by interpolating between current and target values at a given speed.
        /// </summary>
        /// <param name="current">Current value of the transform.</param>
        /// <param name="target">Target value for the transform.</param>
        /// <param name="speed">Interpolation speed (0.0 to 1.0 recommended).</param>
        /// <returns>The interpolated transform value.</returns>
        private double Lerp(double current, double target, double speed)
        {
            // Unlike Airspeed.Lerp, this has no snap threshold, so the values approach the target
            // without ever setting it exactly.
            return current + (target - current) * speed;
        }
    }
}
