/*
 * Drives an attitude indicator from simulator values. The constructor registers five handlers with
 * CommandBridge: roll, engine, pitch, AH adjust and vacuum. Each value is cast to float and passed
 * to the base class. Roll and pitch are also shown as two-decimal degree text on an optional main
 * window. Unsubscribe must be called on this type to remove the same five registrations.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using XPlaneConnector;

namespace RenneRia
{
    public class AttitudeIndicator : BaseAttitudeIndicator
    {
        private readonly MIP _mainWindow;

        /// <summary>
        /// Three (x, y) points that the base class reads through this override, with x ascending
        /// from -30 to 30; the SPI variant supplies its own y values for the same x points.
        /// </summary>
        protected override List<(float x, float y)> HoopTable { get; } = new()
        {
            (-30, 330),
            (0, 215),
            (30, 116)
        };

        public AttitudeIndicator(RotateTransform aiRotation, TranslateTransform horizonPosition, TranslateTransform hoopPosition, RotateTransform offPosition, MIP mainWindow = null)
            : base(aiRotation, horizonPosition, hoopPosition, offPosition)
        {
            // May be null, in which case the roll and pitch text updates are skipped entirely.
            _mainWindow = mainWindow;
            CommandBridge.RegisterDatarefEvent(DataRefLibrary.Roll, OnRoll);
            CommandBridge.RegisterDatarefEvent(DataRefLibrary.Engine, OnEngineChanged);
            CommandBridge.RegisterDatarefEvent(DataRefLibrary.Pitch, OnPitch);
            CommandBridge.RegisterDatarefEvent(DataRefLibrary.AHAdjust, OnAHAdjustChangedG1000);
            CommandBridge.RegisterDatarefEvent(DataRefLibrary.Vacuum, OnVacuumChanged);
        }

        private void OnRoll(double value)
        {
            OnRollChanged((float)value);

            // The null-conditional skips the whole Invoke when no window was given; Invoke runs
            // the label update synchronously on the window's UI thread.
            _mainWindow?.Dispatcher.Invoke(() =>
            {
                _mainWindow.RollText.Content = $"{value:F2}°";
            });
        }

        private void OnPitch(double value)
        {
            // Passes 3 as the second argument, where the SPI variant passes 1.5 for the same pitch
            // value.
            OnPitchChanged((float)value, 3f);
            _mainWindow?.Dispatcher.Invoke(() =>
            {
                _mainWindow.PitchText.Content = $"{value:F2}°";
            });
        }

        private void OnAHAdjustChangedG1000(double value)
        {
            OnAHAdjustChanged((float)value);
        }

        /// <summary>
        /// Declared with new, so it hides rather than overrides the base method: a call made
        /// through a BaseAttitudeIndicator reference runs only base.Unsubscribe and leaves these
        /// five registrations in place.
        /// </summary>
        new public void Unsubscribe()
        {
            base.Unsubscribe();

            CommandBridge.UnregisterDatarefEvent(DataRefLibrary.Roll, OnRoll);
            CommandBridge.UnregisterDatarefEvent(DataRefLibrary.Engine, OnEngineChanged);
            CommandBridge.UnregisterDatarefEvent(DataRefLibrary.Pitch, OnPitch);
            CommandBridge.UnregisterDatarefEvent(DataRefLibrary.AHAdjust, OnAHAdjustChangedG1000);
            CommandBridge.UnregisterDatarefEvent(DataRefLibrary.Vacuum, OnVacuumChanged);
        }
    }
}
