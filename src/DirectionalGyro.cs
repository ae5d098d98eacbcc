/*
 * Animates a directional gyro with three RotateTransforms. CommandBridge handlers store target
 * angles for the gyro card, heading bug and engine indicator, and a per-frame
 * CompositionTarget.Rendering handler eases each transform toward its target. Heading is stored
 * relative to the current gyro target. Unsubscribe detaches both the dataref handlers and the
 * render hook.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Brushes = System.Windows.Media.Brushes;
using XPlaneConnector;
using XPlaneConnector.DataRefs;

namespace RenneRia
{
    public class DirectionalGyro
    {
        RotateTransform GyroTransform;
        RotateTransform HdgTransform;
        RotateTransform EngineTransform;
        float targetGyro;
        float targetHdg;
        float targetEng;
        DateTime lastFrameTime = DateTime.UtcNow;
        double frameInterval;
        double lerpSpeed;
        double difference;

        public DirectionalGyro(RotateTransform gyroTransform, RotateTransform hdgTransform, RotateTransform engTransform)
        {
            GyroTransform = gyroTransform;
            HdgTransform = hdgTransform;
            EngineTransform = engTransform;

            CommandBridge.RegisterDatarefEvent(DataRefLibrary.Gyro, GyroHandler);
            CommandBridge.RegisterDatarefEvent(DataRefLibrary.Heading, HeadingHandler);
            CommandBridge.RegisterDatarefEvent(DataRefLibrary.Engine, EngineHandler);

            // Use Composition Target Rendering for smooth updates
            CompositionTarget.Rendering += OnRendering;
        }

        public void Unsubscribe() {

            CommandBridge.UnregisterDatarefEvent(DataRefLibrary.Gyro, GyroHandler);
            CommandBridge.UnregisterDatarefEvent(DataRefLibrary.Heading, HeadingHandler);
            CommandBridge.UnregisterDatarefEvent(DataRefLibrary.Engine, EngineHandler);

            CompositionTarget.Rendering -= OnRendering;
        }

        void GyroHandler(double value)
        {
            // Negated so the card turns opposite to the reading, e.g. 90 becomes -90.
            targetGyro = -(float)value;
        }

        void HeadingHandler(double value)
        {
            // Uses whichever gyro target is current when heading arrives. Example: gyro 90 gives
            // -90; heading 120 gives 30. A later gyro update does not recompute this until heading
            // arrives again.
            targetHdg = (float)value + targetGyro;
        }

        void EngineHandler(double value)
        {
            targetEng = (float)value;
        }

        void OnRendering(object? sender, EventArgs e)
        {
            DateTime currentTime = DateTime.UtcNow;
            // The first frame measures from construction time, so a long delay gives a large
            // interval that the cap below limits.
            frameInterval = (currentTime - lastFrameTime).TotalSeconds;
            lastFrameTime = currentTime;

            // Time-scaled blend factor: at 60 fps, 0.0167 s × 25 ≈ 0.42 of the remaining gap per
            // frame. At 0.04 s or longer it caps at 1 and snaps to the target.
            lerpSpeed = Math.Min(frameInterval * 25, 1.0);

            GyroTransform.Angle = LerpAngle(GyroTransform.Angle, targetGyro, lerpSpeed);
            HdgTransform.Angle = LerpAngle(HdgTransform.Angle, targetHdg, lerpSpeed);

            // Only a value exactly 1 selects -90. The 0.007 step is per frame, not scaled by time,
            // so this needle moves faster at higher frame rates.
            if (targetEng == 1) { EngineTransform.Angle = Lerp(EngineTransform.Angle, -90, 0.007); }
            else { EngineTransform.Angle = Lerp(EngineTransform.Angle, 0, 0.007); }
        }

        double LerpAngle(double current, double target, double speed)
        {
            // Wrapping then folding picks the short way round. Example: current 350, target 10
            // gives -340, wrapped to 20, moving +20·speed; current 10, target 350 gives 340,
            // folded to -20. The returned angle itself is not wrapped.
            difference = WrapAngle(target - current);

            if (difference > 180) { difference -= 360; }
            else if (difference < -180) { difference += 360; }

            return current + difference * speed;
        }

        double WrapAngle(double angle)
        {
            // C# % keeps the dividend's sign, e.g. -30 % 360 is -30, which the next line turns
            // into 330.
            angle %= 360;
            if (angle < 0) angle += 360;
            return angle;
        }

        double Lerp(double current, double target, double speed)
        {
            return current + (target - current) * speed;
        }
    }
}
