/*
 * Drives the second attitude indicator variant. It registers the same five CommandBridge datarefs
 * as AttitudeIndicator and forwards each as a float to the base class. It differs in three ways:
 * its own HoopTable y values, a pitch argument of 1.5 instead of 3, and no window text updates.
 * Its Unsubscribe also hides the base method, so it must be called through this type.
 */
using System.Collections.Generic;
using System.Windows.Media;
using XPlaneConnector;

namespace RenneRia
{
    public class AttitudeIndicator_SPI : BaseAttitudeIndicator
    {
        /// <summary>
        /// Same x points as AttitudeIndicator (-30, 0, 30) but with smaller y values.
        /// </summary>
        protected override List<(float x, float y)> HoopTable { get; } = new()
        {
            (-30, 215),
            (0, 141),
            (30, 78)
        };

        public AttitudeIndicator_SPI(RotateTransform aiRotation, TranslateTransform horizonPosition, TranslateTransform hoopPosition, RotateTransform offPosition) : base(aiRotation, horizonPosition, hoopPosition, offPosition)
        {
            CommandBridge.RegisterDatarefEvent(DataRefLibrary.Roll, OnRoll);
            CommandBridge.RegisterDatarefEvent(DataRefLibrary.Engine, OnEngineChanged);
            CommandBridge.RegisterDatarefEvent(DataRefLibrary.Pitch, OnPitch);
            CommandBridge.RegisterDatarefEvent(DataRefLibrary.AHAdjust, OnAHAdjustChangedSPI);
            CommandBridge.RegisterDatarefEvent(DataRefLibrary.Vacuum, OnVacuumChanged); ;
        }

        private void OnRoll(double value)
        {
            OnRollChanged((float)value);
        }

        private void OnPitch(double value)
        {
            // 1.5 is the second argument the base pitch method receives here; AttitudeIndicator
            // passes 3.
            OnPitchChanged((float)value, 1.50f);
        }

        private void OnAHAdjustChangedSPI(double value) 
        {
            OnAHAdjustChanged((float)value);
        }
        /// <summary>
        /// Because of new, only a call through an AttitudeIndicator_SPI reference also unregisters
        /// the five handlers added in the constructor.
        /// </summary>
        new public void Unsubscribe() {

            base.Unsubscribe();

            CommandBridge.UnregisterDatarefEvent(DataRefLibrary.Roll, OnRoll);
            CommandBridge.UnregisterDatarefEvent(DataRefLibrary.Engine, OnEngineChanged);
            CommandBridge.UnregisterDatarefEvent(DataRefLibrary.Pitch, OnPitch);
            CommandBridge.UnregisterDatarefEvent(DataRefLibrary.AHAdjust, OnAHAdjustChangedSPI);
            CommandBridge.UnregisterDatarefEvent(DataRefLibrary.Vacuum, OnVacuumChanged);
        }
    }
}
