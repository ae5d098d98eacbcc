/*
 * Animates a turn-and-slip coordinator. Dataref handlers for ids 61, 64 and 65 only store target
 * values, clamping and mapping them first. A per-frame rendering callback eases the aircraft
 * rotation and slip ball toward those targets and shows or hides the battery-off image.
 * Unsubscribe must be called to detach from both the bridge and the static
 * CompositionTarget.Rendering event.
 */
using RenneRia;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RenneRia
{
    public class TurnAndSlipCoordinator
    {
        private RotateTransform PlaneRotate;
        private TranslateTransform SlipTransform;
        private System.Windows.Controls.Image BatteryImage;

        /// <summary>
        /// Written by the dataref handlers and read once per frame by OnRendering.
        /// </summary>
        private float targetAngle;
        private float targetPositionX;
        private float targetPositionY;
        /// <summary>
        /// Only exactly 0 or 1 changes the battery image; any other value leaves it as it was.
        /// </summary>
        private float isBatteryOn;
        float checkSlipDeg = 0;

        /// <summary>
        /// Initialised at construction, so the first frame's interval covers the time since the
        /// object was created.
        /// </summary>
        private DateTime lastFrameTime = DateTime.UtcNow;
        private double frameInterval;
        private double lerpSpeed;


        public TurnAndSlipCoordinator(RotateTransform planeRotate, TranslateTransform slipPosition, System.Windows.Controls.Image batteryImage)
        {
            PlaneRotate = planeRotate;
            SlipTransform = slipPosition;
            BatteryImage = batteryImage;

            CommandBridge.RegisterDatarefEvent(61, Battery);
            CommandBridge.RegisterDatarefEvent(64, SlipDeg);
            CommandBridge.RegisterDatarefEvent(65, TurnRate);

            // Rendering fires once per rendered frame, which is what drives the easing in
            // OnRendering.
            CompositionTarget.Rendering += OnRendering;
        }

        public void Unsubscribe()
        {
            CommandBridge.UnregisterDatarefEvent(61, Battery);
            CommandBridge.UnregisterDatarefEvent(64, SlipDeg);
            CommandBridge.UnregisterDatarefEvent(65, TurnRate);
            CompositionTarget.Rendering -= OnRendering;
        }

        /// <summary>
        /// Clamps to ±60 degrees: 75 becomes 60, and -12.5 passes through unchanged.
        /// </summary>
        private void TurnRate(double value)
        {

            if (value >= 60)
            {
                targetAngle = 60.0f;
            }
            else if (value <= -60)
            {
                targetAngle = -60.0f;
            }
            else
            {
                targetAngle = (float)value;
            }

        }

        /// <summary>
        /// Clamps slip to ±10 before mapping, which keeps the ball within its travel.
        /// </summary>
        private void SlipDeg(double value)
        {
            checkSlipDeg = (float)value;

            if (checkSlipDeg >= 10)
            {
                checkSlipDeg = 10;
            }
            else if (checkSlipDeg <= -10)
            {
                checkSlipDeg = -10;
            }

            // Map the slip deviation to these positions

            targetPositionX = Map(checkSlipDeg, -10, 10, 75, -75);
            // X runs from 75 down to -75 and Y rises to -6 at either extreme. For example, 4
            // degrees gives X = (4+10)·(-150)/20+75 = -30 and Y = 4·(-6)/10 = -2.4.
            targetPositionY = Map(Abs2(checkSlipDeg), 0, 10, 0, -6);
        }

        private void Battery(double value)
        {

            isBatteryOn = (float)value;
        }

        private void OnRendering(object sender, EventArgs e)
        {
            DateTime currentFrameTime = DateTime.UtcNow;
            frameInterval = (currentFrameTime - lastFrameTime).TotalSeconds;
            lastFrameTime = currentFrameTime;
            // Covers 25 times the elapsed seconds of the remaining gap, capped at 1. At 60 fps
            // that is about 0.42 per frame; a gap of 0.04 s or longer snaps straight to the
            // target.
            lerpSpeed = Math.Min(frameInterval * 25, 1.0);

            // Stops rewriting the angle once it is within 0.001 of the target.
            if (Abs(targetAngle - PlaneRotate.Angle) > 0.001)
            {
                PlaneRotate.Angle = Lerp(PlaneRotate.Angle, targetAngle, lerpSpeed);
            }

            // Slip position is eased every frame, with no threshold.
            SlipTransform.X = Lerp(SlipTransform.X, targetPositionX, lerpSpeed);
            SlipTransform.Y = Lerp(SlipTransform.Y, targetPositionY, lerpSpeed);

            if (isBatteryOn == 0)
            {
                BatteryImage.Visibility = Visibility.Visible;
            }
            else if (isBatteryOn == 1)
            {
                BatteryImage.Visibility = Visibility.Hidden;
            }

        }

        /// <summary>
        /// Abs handles the double angle difference and Abs2 handles the float slip value.
        /// </summary>
        private double Abs(double value) => value < 0 ? -value : value;
        private float Abs2(float value) => value < 0 ? -value : value;

        /// <summary>
        /// A speed of 0 keeps the current value and 1 returns the target; values in between move
        /// that fraction of the gap.
        /// </summary>
        private double Lerp(double current, double target, double speed)
        {
            return current + (target - current) * speed;
        }

        /// <summary>
        /// Linear rescale from [in_min, in_max] to [out_min, out_max]. Inputs outside the range
        /// extrapolate, which is why the callers clamp first.
        /// </summary>
        private float Map(float x, float in_min, float in_max, float out_min, float out_max)
        {
            return (x - in_min) * (out_max - out_min) / (in_max - in_min) + out_min;
        }
    }
}
