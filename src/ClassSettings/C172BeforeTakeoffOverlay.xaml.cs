/*
 * A WPF overlay window walks the user through an ordered checklist whose items are the tagged
 * Border children of ChecklistPanel. Items can only be stamped in list order, and _currentIndex
 * moves forward by one for each stamp. Stamps come from clicking the current item, from the Skip
 * button (which stamps all remaining items), or from "Skip" and "Back" strings raised through
 * CommandBridge, which stamp or unstamp one item. After each change, UpdateProgress and
 * ApplyLockVisuals rebuild the progress bar, the Next button state, the item opacities and the
 * blink icons from the shared sets and the index. Once every item is stamped, Next either closes
 * the window or opens the following overlay, and OnClosed removes the CommandBridge handlers that
 * the constructor added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Shapes;
using System.Windows.Threading;
using RenneRia;
using Forms = System.Windows.Forms;
using static RenneRia.VisualTreeSearch;

namespace RenneRia.ClassSettings
{
    public partial class C172BeforeTakeoffOverlay : Window
    {

        /// <summary>
        /// Colour pairs for an item's state: SetActivation picks the Checked or the default value
        /// of each pair, and Reset puts back the defaults and the red dot.
        /// </summary>
        private static readonly Color DotRed = Color.FromArgb(141, 220, 50, 50);
        private static readonly Color DotGreen = Color.FromArgb(187, 0x4C, 0xAF, 0x50);
        private static readonly Color BorderDefault = Color.FromArgb(20, 255, 255, 255);
        private static readonly Color BorderChecked = Color.FromArgb(64, 0x4C, 0xAF, 0x50);
        private static readonly Color BgDefault = Color.FromArgb(10, 255, 255, 255);
        private static readonly Color BgChecked = Color.FromArgb(18, 0x4C, 0xAF, 0x50);


        /// <summary>
        /// Filled in Window_Loaded, so it stays empty until then, and any command that arrives
        /// earlier sees a Count of 0.
        /// </summary>
        private List<string> _orderedTags = new List<string>();
        /// <summary>
        /// Index of the current item. Every path that adds a stamp also increments it, and Back
        /// removes a stamp and decrements it, so it tracks _stampedItems.Count.
        /// </summary>
        private int _currentIndex = 0;
        private readonly HashSet<string> _stampedItems = new HashSet<string>();
        /// <summary>
        /// Kept apart from the stamps: clicking a stamped item toggles its green or red activation
        /// and leaves the stamp in place.
        /// </summary>
        private readonly HashSet<string> _activeItems = new HashSet<string>();
        private Forms.Screen _targetScreen;
        /// <summary>
        /// These flags block a second navigation from running, for example a Skip command landing
        /// during a click. Only a cancelled Next dialog clears its flag.
        /// </summary>
        private bool _nextNavigated = false;
        private bool _backNavigated = false;
        private const double OpacityActive = 1.0;
        private const double OpacityLocked = 0.35;
        /// <summary>
        /// Items in this set never show the blink icon, even when they are current.
        /// </summary>
        private static readonly HashSet<string> _normalItems = new HashSet<string>
        {
            "Parking Brake BTO",
            "Throttle 1000 RPM BTO",
            "Autopilot BTO",
            "Cabin PWR BTO",
            "Wing Flaps BTO",
            "Cabin Windows BTO",
            "Strobe Lights BTO",
            "Brakes BTO"
        };


        /// <summary>
        /// CommandBridge events are static, so this window stays subscribed until OnClosed detaches
        /// the handlers.
        /// </summary>
        public C172BeforeTakeoffOverlay()
        {
            InitializeComponent();
            PositionOverlay();

            CommandBridge.SkipPanelCheckBox += SkipPanelBox;
            CommandBridge.BackPanelCheckBox += BackPanelBox;
        }

        private void SkipPanelBox(string command)
        {
            // The event passes any command string, and only "Skip" is handled here.
            if (command != "Skip") return;

            // Invoke moves the work onto the UI thread, because the handler changes elements, and
            // it blocks the raiser until the work is done.
            Dispatcher.Invoke(() =>
            {
                // When every item is already stamped, Skip acts as Next. The Count > 0 check stops
                // a window with no items (0 == 0) from navigating.
                if (_stampedItems.Count == _orderedTags.Count && _orderedTags.Count > 0)
                {
                    NextButton_Click(null, null);
                    return;
                }

                // The first unstamped tag in list order, which is the current item.
                var nextTag = _orderedTags.FirstOrDefault(t => !_stampedItems.Contains(t));
                if (nextTag == null) return;

                var border = GetBorder(nextTag);
                if (border == null) return;

                _stampedItems.Add(nextTag);
                _currentIndex++;

                ShowCheckmarkOverlay(border);
                SetActivation(border, nextTag, true);
                UpdateProgress();
                ApplyLockVisuals();
                ScrollToCurrentItem();
            });
        }

        private void BackPanelBox(string command)
        {
            if (command != "Back") return;

            Dispatcher.Invoke(() =>
            {
                // Undoes the latest stamp in list order. With nothing stamped, Back goes on to the
                // previous overlay through BackButton_Click.
                var lastStamped = _orderedTags.LastOrDefault(t => _stampedItems.Contains(t));
                if (lastStamped == null)
                {
                    BackButton_Click(null, null);
                    return;
                }

                var border = GetBorder(lastStamped);
                if (border == null) return;

                _stampedItems.Remove(lastStamped);
                _currentIndex--;

                // Only the checkmark is hidden here. ApplyLockVisuals, called below, decides
                // whether the blink icon shows again on the item that is now current.
                foreach (var circle in FindTaggedElements(border, "ChkCircle"))
                    circle.Visibility = Visibility.Collapsed;
                foreach (var mark in FindTaggedElements(border, "ChkMark"))
                    mark.Visibility = Visibility.Collapsed;

                // The dot turns red and the item colours return to default, so a stamped item set
                // inactive looks the same as one that was never stamped.
                SetActivation(border, lastStamped, false);
                UpdateProgress();
                ApplyLockVisuals();
                ScrollToCurrentItem();
            });
        }


        /// <summary>
        /// Pins the window to the top-right of the working area with a 14-unit margin. Example:
        /// with area.Right 1920 and Width 300, Left becomes 1606 and Top becomes area.Top + 14.
        /// </summary>
        private void PositionOverlay()
        {
            if (_targetScreen == null)
                _targetScreen = Forms.Screen.FromHandle(
                    new WindowInteropHelper(this).Handle);

            var area = OverlayManager.WorkingAreaInDips(this, _targetScreen);
            const double margin = 14;
            double x = area.Right - Width - margin;
            double y = area.Top + margin;
            Left = x;
            Top = y;
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            // Window_Loaded finds the screen again from the handle here, replacing the value set
            // in the constructor.
            _targetScreen = Forms.Screen.FromHandle(
                new WindowInteropHelper(this).Handle);

            // Borders without a tag are section headers. They are left out of the item order and
            // handled by SyncHeaderOpacity.
            _orderedTags = ChecklistPanel.Children
                .OfType<Border>()
                .Select(b => b.Tag?.ToString() ?? "")
                .Where(t => !string.IsNullOrEmpty(t))
                .ToList();

            _currentIndex = 0;
            UpdateProgress();
            ApplyLockVisuals();


            SkipBtn.Visibility = DaldatroProperties.PanelSkipEnabled
                ? Visibility.Visible
                : Visibility.Collapsed;

            // Begin runs the FadeIn storyboard resource on this window.
            var fadeIn = (Storyboard)FindResource("FadeIn");
            fadeIn.Begin(this);
        }

        private bool IsCurrentItem(string tag)
        {
            // Returns false once every item is stamped, because the index then equals Count.
            if (_currentIndex >= _orderedTags.Count) return false;
            return _orderedTags[_currentIndex] == tag;
        }


        /// <summary>
        /// Pressing the left button anywhere on the window drags it.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) => DragMove();

        private void CloseButton_Click(object sender, RoutedEventArgs e) => Close();

        /// <summary>
        /// Stamps and activates every remaining item in order, then refreshes progress and locks
        /// once at the end.
        /// </summary>
        private void SkipButton_Click(object sender, RoutedEventArgs e)
        {

            foreach (var tag in _orderedTags.ToList())
            {
                if (_stampedItems.Contains(tag)) continue;
                var border = GetBorder(tag);
                if (border == null) continue;
                _stampedItems.Add(tag);
                _currentIndex++;
                ShowCheckmarkOverlay(border);
                SetActivation(border, tag, true);
            }
            UpdateProgress();
            ApplyLockVisuals();
        }

        private void CheckItem_Click(object sender, MouseButtonEventArgs e)
        {
            // Clicks on an unstamped item count only when it is the current one, so locked items
            // further down are ignored. Clicking a stamped item flips its activation.
            if (sender is not Border border) return;
            var tag = border.Tag?.ToString();
            if (string.IsNullOrEmpty(tag)) return;

            if (!_stampedItems.Contains(tag))
            {

                if (!IsCurrentItem(tag)) return;
                StampAndActivate(border, tag);
            }
            else
            {

                ToggleActivation(border, tag);
            }
        }

        /// <summary>
        /// The single-item stamp path. The order matters: the index must move forward before
        /// ApplyLockVisuals and ScrollToCurrentItem read it.
        /// </summary>
        private void StampAndActivate(Border border, string key)
        {
            _stampedItems.Add(key);
            _currentIndex++;

            ShowCheckmarkOverlay(border);
            SetActivation(border, key, true);

            UpdateProgress();
            ApplyLockVisuals();
            ScrollToCurrentItem();
        }

        /// <summary>
        /// Posting at Loaded priority delays BringIntoView until pending layout from the visual
        /// changes has run.
        /// </summary>
        private void ScrollToCurrentItem()
        {
            // Nothing is scrolled once all items are stamped.
            if (_currentIndex >= _orderedTags.Count) return;

            var nextTag = _orderedTags[_currentIndex];
            var nextBorder = GetBorder(nextTag);
            if (nextBorder == null) return;

            Dispatcher.BeginInvoke(
                DispatcherPriority.Loaded,
                new Action(() =>
                {
                    nextBorder.BringIntoView();
                }));
        }

        private void ToggleActivation(Border border, string key)
        {
            bool isActive = _activeItems.Contains(key);
            SetActivation(border, key, !isActive);
        }

        private void SetActivation(Border border, string key, bool on)
        {
            if (on) _activeItems.Add(key);
            else _activeItems.Remove(key);


            // The first Ellipse found inside the item is treated as its status dot.
            var dot = FindInVisualTree<Ellipse>(border);
            if (dot != null)
                dot.Fill = new SolidColorBrush(on ? DotGreen : DotRed);

            border.Background = new SolidColorBrush(on ? BgChecked : BgDefault);
            border.BorderBrush = new SolidColorBrush(on ? BorderChecked : BorderDefault);
        }


        /// <summary>
        /// Shows the checkmark parts of a stamped item and hides its blink icon.
        /// </summary>
        private void ShowCheckmarkOverlay(Border checklistItem)
        {
            foreach (var circle in FindTaggedElements(checklistItem, "ChkCircle"))
                circle.Visibility = Visibility.Visible;
            foreach (var mark in FindTaggedElements(checklistItem, "ChkMark"))
                mark.Visibility = Visibility.Visible;

            foreach (var icon in FindTaggedElements(checklistItem, "BlinkText"))
                icon.Visibility = Visibility.Collapsed;
        }


        /// <summary>
        /// Dims every item after the current one. Example: with _currentIndex 2, items 0 to 2 stay
        /// at 1.0 and items 3 and later drop to 0.35.
        /// </summary>
        private void ApplyLockVisuals()
        {
            for (int i = 0; i < _orderedTags.Count; i++)
            {
                var tag = _orderedTags[i];
                var border = GetBorder(tag);
                if (border == null) continue;

                border.Opacity = (i <= _currentIndex) ? OpacityActive : OpacityLocked;

                // The blink icon shows only on the current, unstamped item, and only when its tag
                // is not in _normalItems.
                bool shouldAnimate = !_normalItems.Contains(tag) && i == _currentIndex && !_stampedItems.Contains(tag);

                foreach (var icon in FindTaggedElements(border, "BlinkText"))
                    icon.Visibility = shouldAnimate ? Visibility.Visible : Visibility.Collapsed;
            }
            SyncHeaderOpacity();
        }

        /// <summary>
        /// All headers follow a single item: they become fully opaque once the "Altimeter PFD BARO"
        /// item is reached. If that tag is missing, the headers keep their opacity.
        /// </summary>
        private void SyncHeaderOpacity()
        {
            const string firstItemTag = "Altimeter PFD BARO";
            int firstIdx = _orderedTags.IndexOf(firstItemTag);
            if (firstIdx < 0) return;

            var headers = ChecklistPanel.Children
                .OfType<Border>()
                .Where(b => string.IsNullOrEmpty(b.Tag?.ToString()))
                .ToList();

            foreach (var header in headers)
                header.Opacity = (firstIdx <= _currentIndex) ? OpacityActive : OpacityLocked;

        }

        /// <summary>
        /// A linear search over the panel. If two items share a tag, the first one wins.
        /// </summary>
        private Border GetBorder(string tag)
            => ChecklistPanel.Children.OfType<Border>()
                .FirstOrDefault(b => b.Tag?.ToString() == tag);


        private void UpdateProgress()
        {
            int stamped = _stampedItems.Count;
            // With no items the total is 1, so the display reads "0 / 1" and no division by zero
            // happens.
            int total = _orderedTags.Count > 0 ? _orderedTags.Count : 1;
            double fraction = (double)stamped / total;

            // The fill width comes from the track's ActualWidth, which is 0 until layout has run.
            if (ProgressFill.Parent is Border track)
                ProgressFill.Width = track.ActualWidth * fraction;

            // Three colour bands by fraction. Example: 4 of 8 gives 0.5 and the middle colour, 8
            // of 8 gives 1.0 and the last colour, and anything below half gives the first colour.
            ProgressColor.Color = fraction >= 1.0
                ? Color.FromRgb(76, 175, 80)
                : fraction >= 0.5
                    ? Color.FromRgb(255, 183, 77)
                    : Color.FromRgb(100, 181, 246);

            ProgressText.Text = $"{stamped} / {total}";
            // Next is enabled only when the stamped count equals the total.
            SetNextButtonEnabled(stamped == total);
        }

        /// <summary>
        /// Along with IsEnabled, the brushes are swapped so the button looks disabled as well as
        /// being disabled.
        /// </summary>
        private void SetNextButtonEnabled(bool enabled)
        {
            NextBtn.IsEnabled = enabled;
            if (enabled)
            {
                NextBtn.Background = new System.Windows.Media.LinearGradientBrush(
                    System.Windows.Media.Color.FromRgb(46, 125, 50),
                    System.Windows.Media.Color.FromRgb(27, 94, 32), 0);
                NextBtn.BorderBrush = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromArgb(0, 255, 255, 255));
                NextBtn.Foreground = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromRgb(255, 255, 255));
            }
            else
            {
                NextBtn.Background = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromArgb(20, 255, 255, 255));
                NextBtn.BorderBrush = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromArgb(26, 255, 255, 255));
                NextBtn.Foreground = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromArgb(64, 255, 255, 255));
            }
        }


        private void ResetButton_Click(object sender, RoutedEventArgs e) => Reset();

        /// <summary>
        /// Clears all state and restores the default look of every Border in the panel, header
        /// Borders included.
        /// </summary>
        private void Reset()
        {
            _stampedItems.Clear();
            _activeItems.Clear();
            _currentIndex = 0;

            foreach (var border in ChecklistPanel.Children.OfType<Border>())
            {

                var dot = FindInVisualTree<Ellipse>(border);
                if (dot != null)
                {
                    dot.Visibility = Visibility.Visible;
                    dot.Fill = new SolidColorBrush(DotRed);
                }


                foreach (var circle in FindTaggedElements(border, "ChkCircle"))
                    circle.Visibility = Visibility.Collapsed;
                foreach (var mark in FindTaggedElements(border, "ChkMark"))
                    mark.Visibility = Visibility.Collapsed;


                foreach (var icon in FindTaggedElements(border, "BlinkText"))
                    icon.Visibility = Visibility.Collapsed;


                border.Background = new SolidColorBrush(BgDefault);
                border.BorderBrush = new SolidColorBrush(BorderDefault);
            }
            UpdateProgress();
            ApplyLockVisuals();
        }

        /// <summary>
        /// A recursive, depth-first search of the visual tree that compares each Tag through
        /// ToString. It keeps searching inside elements that already match.
        /// </summary>
        private static IEnumerable<UIElement> FindTaggedElements(DependencyObject parent, string tag)
        {
            int count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
                if (child is FrameworkElement fe && fe.Tag?.ToString() == tag)
                    yield return fe;
                foreach (var result in FindTaggedElements(child, tag))
                    yield return result;
            }
        }

        /// <summary>
        /// Reset runs before the handlers are detached, which clears the item visuals as the window
        /// closes.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            Reset();
            CommandBridge.SkipPanelCheckBox -= SkipPanelBox;
            CommandBridge.BackPanelCheckBox -= BackPanelBox;
            base.OnClosed(e);
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // Guards against re-entry, for example a Skip command arriving while the dialog is
            // open.
            if (_nextNavigated) return;
            _nextNavigated = true;

            // When the setting equals 1, the user is asked to confirm closing. Cancel clears the
            // flag so Next can be used again.
            if (Properties.Settings.Default.FlightChecklistIsOpen == 1)
            {
                var result = System.Windows.MessageBox.Show(
                    "Checklist is complete. Close this panel?",
                    "Checklist Finished",
                    MessageBoxButton.OKCancel,
                    MessageBoxImage.Information);

                if (result == MessageBoxResult.OK) Close();
                else _nextNavigated = false;
            }
            else
            {
                // The next overlay is shown before this one closes.
                var overlay = new C172NormalTakeoffOverlay();
                overlay.Show();
                Close();
            }
        }
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            if (_backNavigated) return;
            _backNavigated = true;

            // When the setting equals 1, Back only closes this window. Otherwise it opens the
            // previous overlay first.
            if (Properties.Settings.Default.FlightChecklistIsOpen == 1)
            {
                Close();
            }
            else
            {
                var days = new RudderFlightCalibrationOverlay();
                days.Show();
                Close();
            }
        }
    }
}
