using System;

namespace RenneRia.Utilities
{
    /// <summary>
    /// Adaptive EMA filter for dataref smoothing.
    ///
    /// Larger differences = higher alpha (faster response).
    /// This handles both noisy controls (yoke, lever) and step controls (trim, sliders).
    ///
    /// Usage:
    ///   var yokeFilter = new AdaptiveEmaFilter("Yoke");
    ///   var leverFilter = new AdaptiveEmaFilter("Lever", threshold2: 8);
    ///   var trimFilter = new AdaptiveEmaFilter("Trim", threshold1: 2.5f, threshold2: 10f);
    ///
    ///   float smoothed = yokeFilter.Filter(rawValue);
    /// </summary>
    public class AdaptiveEmaFilter
    {
        /// <summary>
        /// Holds the smoothed output between calls; it is valid only once _initialized is true.
        /// </summary>
        private float _filtered;
        private bool _initialized;

        public string Name { get; }
        public float Threshold1 { get; set; }
        public float Threshold2 { get; set; }
        public float Threshold3 { get; set; }
        public float Alpha1 { get; set; }
        public float Alpha2 { get; set; }
        public float Alpha3 { get; set; }
        public float Alpha4 { get; set; }

        public AdaptiveEmaFilter(
            string name,
            float threshold1 = 2.0f,
            float threshold2 = 10.0f,
            float threshold3 = 50.0f,
            float alpha1 = 0.03f,
            float alpha2 = 0.10f,
            float alpha3 = 0.25f,
            float alpha4 = 0.60f)
        {
            Name = name;
            Threshold1 = threshold1;
            Threshold2 = threshold2;
            Threshold3 = threshold3;
            Alpha1 = alpha1;
            Alpha2 = alpha2;
            Alpha3 = alpha3;
            Alpha4 = alpha4;
        }

        /// <summary>
        /// The first call returns its input unchanged; after that, the step size picks the alpha,
        /// so bigger jumps are followed faster.
        /// </summary>
        public float Filter(float input)
        {
            if (!_initialized)
            {
                _filtered = input;
                _initialized = true;
                return _filtered;
            }

            // The distance is measured from the current smoothed value, not from the previous raw
            // input.
            float diff = Math.Abs(input - _filtered);
            float alpha;

            // The thresholds are checked in ascending order and are assumed to increase; for
            // example, with the defaults a jump of 20 gets alpha 0.25 and moves 5 toward the
            // input.
            if (diff < Threshold1)
                alpha = Alpha1;       // Micro movements - very smooth
            else if (diff < Threshold2)
                alpha = Alpha2;       // Small movements - smooth
            else if (diff < Threshold3)
                alpha = Alpha3;       // Normal movements - balanced
            else
                alpha = Alpha4;       // Extreme movements - fast response

            _filtered += (input - _filtered) * alpha;
            return _filtered;
        }

        /// <summary>
        /// Reset filter state (e.g. when switching aircraft or profile).
        /// </summary>
        public void Reset()
        {
            // Clearing _initialized makes the next input seed the filter directly, so the 0
            // written here never blends into the output.
            _filtered = 0f;
            _initialized = false;
        }
    }
}
