/*
 * Turns values delivered to VSIHandler into a smoothly animated needle angle. The constructor
 * registers VSIHandler with CommandBridge for event 66 and subscribes OnRendering to WPF's
 * per-frame Rendering event. Unsubscribe must be called to detach both, because the static
 * Rendering event otherwise keeps the instance referenced. VSIHandler only sets targetAngle, and
 * each rendered frame moves the RotateTransform part of the way toward it.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;

namespace RenneRia
{
    public class Variometer
    {
        private RotateTransform NeedleTransform;

        private float targetAngle;
        private float clampedVsi;

        // Timing
        private DateTime lastFrameTime = DateTime.UtcNow;
        private double frameInterval;
        private double lerpSpeed;

        // Interpolation state
        private float currentVsi;
        private float nextVsi;
        private float currentAngle;
        private float nextAngle;
        private float proportion;

        // Conversion table
        private readonly List<(float Vsi, float Angle)> vsiTable = new List<(float, float)>
        {
        (-2000f, -172.8f),
        (-1500f, -129.7f),
        (-1000f, -79.5f),
        (-900f, -70.8f),
        (-800f, -61.8f),
        (-700f, -52.8f),
        (-600f, -43.6f),
        (-500f, -35.0f),
        (-400f, -28.3f),
        (-300f, -21.0f),
        (-200f, -14.5f),
        (-100f, -7.5f),
        (0f, 1f),
        (100f, 7.5f),
        (200f, 14.5f),
        (300f, 21.0f),
        (400f, 28.3f),
        (500f, 35.0f),
        (600f, 43.6f),
        (700f, 52.8f),
        (800f, 61.8f),
        (900f, 70.8f),
        (1000f, 79.5f),
        (1500f, 129.7f),
        (2000f, 172.8f),
        };



        public Variometer(RotateTransform needleTransform)
        {
            NeedleTransform = needleTransform;

            CommandBridge.RegisterDatarefEvent(66, VSIHandler);


            // Animate the needle on every render frame
            System.Windows.Media.CompositionTarget.Rendering += OnRendering;
        }

        public void Unsubscribe()
        {
            CommandBridge.UnregisterDatarefEvent(66, VSIHandler);
            System.Windows.Media.CompositionTarget.Rendering -= OnRendering;
        }

        private void VSIHandler(double value)
        {
            clampedVsi = (float)value;

            // Clamping keeps the value within the table's ends, so MapVsiToAngle interpolates
            // rather than falling through to its end cases.
            if (clampedVsi < -2000f)
                clampedVsi = -2000;
            else if (clampedVsi > 2000f)
                clampedVsi = 2000;

            targetAngle = MapVsiToAngle(clampedVsi);
        }

        private void OnRendering(object sender, EventArgs e) // This triggers for every render frame WINDOWS SIDE
        {
            DateTime now = DateTime.UtcNow;
            // lastFrameTime starts at construction, so the first interval spans the whole time
            // since the gauge was created.
            frameInterval = (now - lastFrameTime).TotalSeconds;
            lastFrameTime = now;
            // At 60 frames per second the interval is about 0.0167 s, giving a factor near 0.42,
            // so the needle closes about 42% of the remaining gap each frame; a gap of 0.04 s or
            // more caps the factor at 1 and snaps the needle to the target.
            lerpSpeed = Math.Min(frameInterval * 25, 1.0);

            // To stop BIG CPU load when gauge is not moving / flat line.
            if (Math.Abs(targetAngle - NeedleTransform.Angle) > 0.001)
                NeedleTransform.Angle = Lerp(NeedleTransform.Angle, targetAngle, lerpSpeed);
        }

        private double Lerp(double current, double target, double speed)
        {
            // Within 0.001 of the target, the target itself is returned, so the needle settles
            // exactly instead of approaching forever.
            if (Math.Abs(target - current) < 0.001)
                return target;

            return current + (target - current) * speed;
        }

        private double Abs(double value)
        {
            return value < 0 ? -value : value;
        }

        private float MapVsiToAngle(float vsiValue)
        {
            for (int i = 0; i < vsiTable.Count - 1; i++)
            {
                currentVsi = vsiTable[i].Vsi;
                nextVsi = vsiTable[i + 1].Vsi;

                if (vsiValue >= currentVsi && vsiValue <= nextVsi)
                {
                    currentAngle = vsiTable[i].Angle;
                    nextAngle = vsiTable[i + 1].Angle;

                    // For example, 250 lies between 200 (14.5) and 300 (21.0), giving a proportion
                    // of 0.5 and an angle of 17.75 degrees. A value exactly on a breakpoint
                    // matches the first pair whose range includes it.
                    proportion = (vsiValue - currentVsi) / (nextVsi - currentVsi);
                    return currentAngle + proportion * (nextAngle - currentAngle);
                }
            }

            // Outside tracking table limits
            if (vsiValue < vsiTable[0].Vsi)
                return vsiTable[0].Angle;
            else
                return vsiTable[vsiTable.Count - 1].Angle;
        }
    }
}
