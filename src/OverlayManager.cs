/*
 * Keeps at most one overlay window per window type, sized from and pinned to the top-right corner
 * of the application's main window. ShowWindow either refocuses a loaded instance or creates and
 * records a new one. For a new one it hooks the main window's move, resize and state events so
 * UpdateWindow repositions the overlay, and its Closed handlers undo those hooks and drop the
 * record. UpdateWindow gets one shared scale from CalculateScale and applies it to the base card
 * size.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace RenneRia
{
    public static class OverlayManager
    {
        // Base dimensions designed for your card
        private const double BaseWidth  = 340d;
        private const double BaseHeight = 760d;

        // Max percentages relative to main window
        private const double MaxWidthPercent  = 0.18;
        private const double MaxHeightPercent = 0.72;

        private const double HorizontalMargin = 14d;
        private const double TopMargin        = 48d;

        private const double MinScale = 0.45;
        private const double MaxScale = 0.9;

        private static readonly Dictionary<Type, Window> _windows = new();
        /// <summary>
        /// Shared by all overlays and overwritten on each recalculation. It stays at 1.0 until the
        /// first calculation runs.
        /// </summary>
        private static double _currentScale = 1.0;

        public static void ShowWindow<T>() where T : Window, new()
        {
            var type = typeof(T);

            // A recorded window that is not yet loaded does not count here. In that case a new
            // instance is made and replaces the entry.
            if (_windows.TryGetValue(type, out var existingWindow) &&
                existingWindow != null &&
                existingWindow.IsLoaded)
            {
                UpdateWindow(existingWindow);

                existingWindow.Activate();
                // Toggling Topmost on and then off raises the window above others without leaving
                // it pinned on top.
                existingWindow.Topmost = true;
                existingWindow.Topmost = false;
                existingWindow.Focus();

                return;
            }

            var window = new T();

            var main = Application.Current.MainWindow;

            if (main != null)
            {
                window.Owner = main;
                window.ShowInTaskbar = false;

                // These handlers are added for each new overlay and removed when it closes.
                EventHandler onMainChanged = (_, _) =>
                {
                    UpdateWindow(window);
                };

                SizeChangedEventHandler onMainSizeChanged = (_, _) =>
                {
                    UpdateWindow(window);
                };

                main.LocationChanged += onMainChanged;
                main.SizeChanged += onMainSizeChanged;
                main.StateChanged += onMainChanged;

                window.Closed += (_, _) =>
                {
                    main.LocationChanged -= onMainChanged;
                    main.SizeChanged -= onMainSizeChanged;
                    main.StateChanged -= onMainChanged;
                };
            }

            // Recorded before Show, so CloseWindow can find the window at once. IsOpen still
            // reports false until the window has loaded.
            _windows[type] = window;

            window.Loaded += (_, _) =>
            {
                UpdateWindow(window);
            };

            window.Closed += (_, _) =>
            {
                _windows.Remove(type);
            };

            window.Show();
        }

        public static void CloseWindow<T>() where T : Window
        {
            var type = typeof(T);

            if (_windows.TryGetValue(type, out var window))
            {
                window.Close();
                _windows.Remove(type);
            }
        }

        public static bool IsOpen<T>() where T : Window
        {
            var type = typeof(T);
            return _windows.ContainsKey(type) &&
                   _windows[type] != null &&
                   _windows[type].IsLoaded;
        }

        private static void UpdateWindow(Window popup)
        {
            var main = Application.Current.MainWindow;

            if (main == null)
                return;

            CalculateScale(main);

            // Example: a 1280 by 720 main window gives a scale of 0.6776, making the overlay about
            // 230.4 by 515.
            popup.Width  = BaseWidth  * _currentScale;
            popup.Height = BaseHeight * _currentScale;

            // Keeps the overlay's right edge 14 units inside the main window's right edge. With
            // main Left 0 and width 1280, Left becomes 1280 − 230.4 − 14 = 1035.6.
            popup.Left =
                main.Left +
                main.ActualWidth -
                popup.Width -
                HorizontalMargin;

            popup.Top =
                main.Top +
                TopMargin;
        }

        /// <summary>
        /// Takes the smaller of the width and height fits, then clamps the result to [0.45, 0.9].
        /// Example: 1920 by 1080 gives 345.6/340 = 1.0165 and 777.6/760 = 1.0232. The smaller
        /// value, 1.0165, is clamped to 0.9. A very small main window is clamped up to 0.45, so the
        /// card may then exceed both percentage limits.
        /// </summary>
        private static void CalculateScale(Window main)
        {
            double maxAllowedWidth =
                main.ActualWidth * MaxWidthPercent;

            double maxAllowedHeight =
                main.ActualHeight * MaxHeightPercent;

            double widthScale =
                maxAllowedWidth / BaseWidth;

            double heightScale =
                maxAllowedHeight / BaseHeight;

            _currentScale =
                Math.Min(widthScale, heightScale);

            _currentScale =
                Math.Max(MinScale,
                Math.Min(_currentScale, MaxScale));
        }

        /// <summary>
        /// Recomputes from the current main window when there is one. Otherwise it returns the last
        /// value, which is 1.0 if nothing has been computed yet.
        /// </summary>
        public static double GetScale()
        {
            var main = Application.Current.MainWindow;

            if (main != null)
                CalculateScale(main);

            return _currentScale;
        }

        /// <summary>
        /// A screen's working area in device-independent units. WorkingArea is in physical pixels,
        /// while a window's Left, Top, Width and Height are not.
        /// </summary>
        public static Rect WorkingAreaInDips(System.Windows.Media.Visual visual, System.Windows.Forms.Screen screen)
        {
            // Example: with DpiScaleX 1.5, a working area 1920 pixels wide becomes 1280 units.
            var dpi = System.Windows.Media.VisualTreeHelper.GetDpi(visual);
            var area = screen.WorkingArea;
            return new Rect(area.Left / dpi.DpiScaleX, area.Top / dpi.DpiScaleY, area.Width / dpi.DpiScaleX, area.Height / dpi.DpiScaleY);
        }
    }
}
