/*
 * Runs one checklist page as a window. Each item is a Border in ChecklistPanel, identified by its
 * Tag, and items must be stamped in document order. Stamping, unstamping, skipping and resetting
 * all edit the same state (_stampedItems, _activeItems and _currentIndex). Each then refreshes the
 * progress bar, the Next button and the per-item dimming. It also copies that state into static
 * sets, so a later window of this class resumes it in Window_Loaded. Skip and Back commands from
 * outside arrive through CommandBridge events, subscribed in the constructor and removed in
 * OnClosed. Next stops the flight timer, stores the flight time in settings and opens the summary
 * window, unless the checklist-open flag turns it into a close prompt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using RenneRia.ClassSettings;
using RenneRia.Properties;
using static RenneRia.VisualTreeSearch;

namespace RenneRia
{
    /// <summary>
    /// After-Landing Security checklist panel (C172).
    /// </summary>
    public partial class C172AfterLandingSecuringOverlay : Window
    {
        /// <summary>
        /// The dot colors mark an item as active or inactive. SetActivation applies the matching
        /// border and background pair, and Reset restores the default pair.
        /// </summary>
        private static readonly Color DotRed = Color.FromArgb(0x8D, 0xDC, 0x32, 0x32);
        private static readonly Color DotGreen = Color.FromArgb(0xBB, 0x4C, 0xAF, 0x50);
        private static readonly Color BorderDefault = Color.FromArgb(0x14, 0xFF, 0xFF, 0xFF);
        private static readonly Color BorderChecked = Color.FromArgb(0x40, 0x4C, 0xAF, 0x50);
        private static readonly Color BgDefault = Color.FromArgb(0x0A, 0xFF, 0xFF, 0xFF);
        private static readonly Color BgChecked = Color.FromArgb(0x12, 0x4C, 0xAF, 0x50);

        // Per-panel static progress, kept across window instances.
        private static readonly HashSet<string> _savedStampedItems = new HashSet<string>();
        /// <summary>
        /// Holds the tags that were active at the last persist. Window_Loaded copies these sets
        /// back into the instance sets, so closing and reopening the panel keeps its progress.
        /// </summary>
        private static readonly HashSet<string> _savedActiveItems = new HashSet<string>();
        /// <summary>
        /// Restored into _currentIndex on load. Reset sets it back to zero.
        /// </summary>
        private static int _savedCurrentIndex = 0;

        /// <summary>
        /// ApplyLockVisuals uses these two opacities to separate reachable items from items further
        /// down the list.
        /// </summary>
        private const double OpacityActive = 1.0;
        private const double OpacityLocked = 0.35;

        /// <summary>
        /// Goes up by one on every stamp and down by one when the Back command unstamps an item.
        /// With in-order stamping it is therefore the index in _orderedTags of the next item to
        /// stamp.
        /// </summary>
        private int _currentIndex = 0;
        // Ordered tags read from XAML in document order at load time.
        private List<string> _orderedTags = new List<string>();
        /// <summary>
        /// Holds the tags marked complete. Progress, the Next button and the Skip/Back commands are
        /// all derived from its count and contents.
        /// </summary>
        private readonly HashSet<string> _stampedItems = new HashSet<string>();
        /// <summary>
        /// Holds the stamped tags currently shown as active (dot and border colors). Clicking a
        /// stamped item again flips its membership without changing its stamp.
        /// </summary>
        private readonly HashSet<string> _activeItems = new HashSet<string>();

        /// <summary>
        /// Taken from C172CockpitPreflightOverlay at construction, so it may be null.
        /// NextButton_Click checks for that.
        /// </summary>
        private readonly TimeLapseOverlay _timeLapse;
        private readonly Window _callerWindow;
        /// <summary>
        /// Set first by PositionOverlay and then reassigned in Window_Loaded, once the window has a
        /// real handle.
        /// </summary>
        private System.Windows.Forms.Screen _targetScreen;

        /// <summary>
        /// The caller window is null here. The timelapse is the one the cockpit preflight
        /// checklist started, so NextButton_Click records its time; without one it records
        /// "00:00:00".
        /// </summary>
        public C172AfterLandingSecuringOverlay()
        {
            InitializeComponent();
            this.PositionOverlay();
            _callerWindow = null;
            _timeLapse = C172CockpitPreflightOverlay.RunningTimeLapse;
            // Both handlers are removed in OnClosed. Without that, a closed window would keep
            // reacting to commands.
            CommandBridge.SkipPanelCheckBox += SkipPanelBox;
            CommandBridge.BackPanelCheckBox += BackPanelBox;
        }

        private void SkipPanelBox(string command)
        {
            if (command == "Skip")
            {
                // Dispatcher.Invoke runs the body on the window's thread, which is needed because
                // it changes UI elements.
                Dispatcher.Invoke(() =>
                {
                    // Once every item is stamped, a second Skip advances like the Next button. The
                    // Count > 0 check stops an empty panel from advancing straight away.
                    if (_stampedItems.Count == _orderedTags.Count && _orderedTags.Count > 0)
                    {
                        // All done – treat as the Next button
                        NextButton_Click(null, null);
                        return;
                    }

                    // Stamps only the first unstamped item in document order. For example, with
                    // items A, B, C and only A stamped, it stamps B.
                    var tag = _orderedTags.FirstOrDefault(t => !_stampedItems.Contains(t));
                    if (tag == null) return;
                    var border = GetBorder(tag);
                    if (border == null) return;
                    _stampedItems.Add(tag);
                    _currentIndex++;
                    ShowCheckmarkOverlay(border);
                    SetActivation(border, tag, true);
                    UpdateProgress();
                    ApplyLockVisuals();
                    PersistProgress();
                });
            }
        }
        /// <summary>
        /// Does the reverse of SkipPanelBox: it unstamps the last stamped item. If nothing is
        /// stamped, it goes back to the previous panel instead.
        /// </summary>
        private void BackPanelBox(string command)
        {
            if (command == "Back")
            {
                Dispatcher.Invoke(() =>
                {
                    if (_stampedItems.Count == 0)
                    {
                        BackButton_Click(null, null);
                        return;
                    }

                    // Picks the last stamped tag in document order. For example, with A and B
                    // stamped, B is unstamped and _currentIndex drops from 2 to 1, so B becomes
                    // the current item again.
                    var tag = _orderedTags.LastOrDefault(t => _stampedItems.Contains(t));
                    if (tag == null) return;
                    var border = GetBorder(tag);
                    if (border == null) return;
                    _stampedItems.Remove(tag);
                    _currentIndex--;
                    foreach (var c in FindTaggedElements(border, "ChkCircle")) c.Visibility = Visibility.Hidden;
                    foreach (var c in FindTaggedElements(border, "ChkMark")) c.Visibility = Visibility.Hidden;
                    SetActivation(border, tag, false);
                    UpdateProgress();
                    ApplyLockVisuals();
                    PersistProgress();
                });
            }
        }

        /// <summary>
        /// Closing keeps progress in the static state, so a later window of this panel restores
        /// it.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            // Saves the state before closing, so changes that were not persisted yet, such as
            // activation toggles, are kept in the static copy.
            PersistProgress();
            CommandBridge.SkipPanelCheckBox -= SkipPanelBox;
            CommandBridge.BackPanelCheckBox -= BackPanelBox;
            base.OnClosed(e);
        }
        private void PositionOverlay()
        {
            if (_targetScreen == null)
                _targetScreen = System.Windows.Forms.Screen.FromHandle(
                    new WindowInteropHelper(this).Handle);
            // Places the window in the top-right corner of that screen's working area, 14 units in
            // from the right and top edges.
            var w = OverlayManager.WorkingAreaInDips(this, _targetScreen);
            double margin = 14;
            double left = w.Right - this.Width - margin;
            double top = w.Top + margin;
            this.Left = left;
            this.Top = top;
        }

        // ----------------------------------------------------------
        // Window lifecycle
        // ----------------------------------------------------------

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Looks up the screen again now that the window has a handle.
            _targetScreen = System.Windows.Forms.Screen.FromHandle(
                new WindowInteropHelper(this).Handle);

            // Items without a Tag are left out. This list's order is the required stamping order,
            // and its count is the progress total.
            _orderedTags = ChecklistPanel.Children
                .OfType<Border>()
                .Select(b => b.Tag?.ToString() ?? "")
                .Where(t => !string.IsNullOrEmpty(t))
                .ToList();
            _currentIndex = _savedCurrentIndex;
            foreach (string tag in _savedStampedItems) _stampedItems.Add(tag);
            foreach (string tag in _savedActiveItems) _activeItems.Add(tag);

            // Re-stamp items already pre-marked from a previous partial run
            foreach (string tag in _stampedItems)
            {
                var b = GetBorder(tag);
                if (b != null)
                {
                    ShowCheckmarkOverlay(b);
                    SetActivation(b, tag, _activeItems.Contains(tag));
                }
            }

            UpdateProgress();
            ApplyLockVisuals();
            SkipBtn.Visibility = Settings.Default.PanelSkipEnabled
                ? Visibility.Visible : Visibility.Collapsed;
            ((Storyboard)FindResource("FadeIn")).Begin(this);
        }

        private void PersistProgress()
        {
            // Overwrites the static copy completely, so tags removed from the instance sets also
            // disappear from the saved state.
            _savedCurrentIndex = _currentIndex;
            _savedStampedItems.Clear();
            foreach (var i in _stampedItems) _savedStampedItems.Add(i);
            _savedActiveItems.Clear();
            foreach (var i in _activeItems) _savedActiveItems.Add(i);
        }

        private bool IsCurrentItem(string tag)
        {
            // Returns false once all items are stamped, so CheckItem_Click then accepts no first
            // click.
            if (_currentIndex >= _orderedTags.Count) return false;
            return _orderedTags[_currentIndex] == tag;
        }

        // ----------------------------------------------------------
        // Event handlers
        // ----------------------------------------------------------

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) => DragMove();

        private void CloseButton_Click(object sender, RoutedEventArgs e) => Close();

        private void SkipButton_Click(object sender, RoutedEventArgs e)
        {
            // Works on a copy of the tag list and stamps every unstamped item that has a Border,
            // raising _currentIndex once for each.
            var keys = _orderedTags.ToList();
            foreach (var key in keys)
            {
                if (!_stampedItems.Contains(key))
                {
                    var b = GetBorder(key);
                    if (b != null)
                    {
                        _stampedItems.Add(key);
                        _currentIndex++;
                        ShowCheckmarkOverlay(b);
                        SetActivation(b, key, true);
                    }
                }
            }

            UpdateProgress();
            ApplyLockVisuals();
            PersistProgress();
        }

        private void CheckItem_Click(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is Border border)) return;
            var key = border.Tag?.ToString();
            if (string.IsNullOrEmpty(key)) return;

            // An unstamped item can be stamped only if it is the current one, which enforces
            // document order. Clicking a stamped item again changes only its active colors.
            if (!_stampedItems.Contains(key))
            {
                // First click – only the current item is allowed
                if (!IsCurrentItem(key)) return;
                StampAndActivate(border, key);
            }
            else
            {
                // Re-click – toggle activation
                ToggleActivation(border, key);
            }
        }

        /// <summary>Stamps the item as complete and sets it active.</summary>
        private void StampAndActivate(Border border, string key)
        {
            // Raising _currentIndex before ApplyLockVisuals undims the next item in the list.
            _stampedItems.Add(key);
            _currentIndex++;
            ShowCheckmarkOverlay(border);
            SetActivation(border, key, true);
            UpdateProgress();
            ApplyLockVisuals();
            PersistProgress();
        }

        /// <summary>Flips an already-stamped item between active and inactive states.</summary>
        private void ToggleActivation(Border border, string key)
        {
            // Leaves progress untouched. The change reaches the static state at the next
            // PersistProgress, for example on close.
            SetActivation(border, key, !_activeItems.Contains(key));
        }

        /// <summary>Sets visual state for active or inactive without changing stamp status.</summary>
        private void SetActivation(Border border, string key, bool on)
        {
            // Activation state lives in _activeItems, and the visuals below follow it. If the
            // Border has no Ellipse, the set and the colors are still updated.
            if (on) _activeItems.Add(key);
            else _activeItems.Remove(key);

            var dot = FindInVisualTree<Ellipse>(border);
            if (dot != null) dot.Fill = new SolidColorBrush(on ? DotGreen : DotRed);

            border.Background = new SolidColorBrush(on ? BgChecked : BgDefault);
            border.BorderBrush = new SolidColorBrush(on ? BorderChecked : BorderDefault);
        }

        private void ShowCheckmarkOverlay(Border checklistItem)
        {
            // Shows the check circle and mark and hides the item's blinking text. Elements are
            // found by Tag anywhere below the item.
            foreach (var el in FindTaggedElements(checklistItem, "ChkCircle"))
                el.Visibility = Visibility.Visible;
            foreach (var el in FindTaggedElements(checklistItem, "ChkMark"))
                el.Visibility = Visibility.Visible;
            foreach (var el in FindTaggedElements(checklistItem, "BlinkText"))
                el.Visibility = Visibility.Hidden;
        }

        private void ApplyLockVisuals()
        {
            // An item is full opacity when its index is at or below _currentIndex, and dimmed
            // otherwise. For example, with 5 items and _currentIndex 2, items 0 to 2 are fully
            // visible and items 3 and 4 use 0.35.
            for (int i = 0; i < _orderedTags.Count; i++)
            {
                var b = GetBorder(_orderedTags[i]);
                if (b != null)
                    b.Opacity = (i <= _currentIndex) ? OpacityActive : OpacityLocked;
            }
        }

        /// <summary>
        /// Returns the first Border whose Tag string matches, or null if none does.
        /// </summary>
        private Border GetBorder(string tag) =>
            ChecklistPanel.Children.OfType<Border>()
                .FirstOrDefault(b => b.Tag?.ToString() == tag);

        private void UpdateProgress()
        {
            int done = _stampedItems.Count;
            // A total of 1 for an empty list avoids dividing by zero. In that case done (0) never
            // equals total, so Next stays disabled.
            int total = _orderedTags.Count > 0 ? _orderedTags.Count : 1;
            double ratio = (double)done / total;

            // The fill width is a fraction of the parent Border's actual width. For example, 3 of
            // 6 stamped in a 200-wide bar gives 100.
            if (ProgressFill.Parent is Border pBar)
                ProgressFill.Width = pBar.ActualWidth * ratio;

            // The bar changes color at the 0.5 and 1.0 ratios, so 3 of 6 already uses the middle
            // color.
            ProgressColor.Color = ratio >= 1.0
                ? Color.FromRgb(0x4C, 0xAF, 0x50)
                : ratio >= 0.5
                    ? Color.FromRgb(0xFF, 0xB7, 0x4D)
                    : Color.FromRgb(0x64, 0xB5, 0xF6);

            ProgressText.Text = $"{done} / {total}";
            // Next is enabled only when every item is stamped.
            SetNextButtonEnabled(done == total);
        }

        private void SetNextButtonEnabled(bool enabled)
        {
            NextBtn.IsEnabled = enabled;
            if (enabled)
            {
                NextBtn.Background = new LinearGradientBrush(
                    Color.FromRgb(0x2E, 0x7D, 0x32),
                    Color.FromRgb(0x1B, 0x5E, 0x20), 0);
                NextBtn.BorderBrush = new SolidColorBrush(Color.FromArgb(0x00, 0xFF, 0xFF, 0xFF));
                NextBtn.Foreground = new SolidColorBrush(Colors.White);
            }
            else
            {
                NextBtn.Background = new SolidColorBrush(
                    Color.FromArgb(0x14, 0xFF, 0xFF, 0xFF));
                NextBtn.BorderBrush = new SolidColorBrush(
                    Color.FromArgb(0x1A, 0xFF, 0xFF, 0xFF));
                NextBtn.Foreground = new SolidColorBrush(
                    Color.FromArgb(0x40, 0xFF, 0xFF, 0xFF));
            }
        }

        private void ResetButton_Click(object sender, RoutedEventArgs e) => Reset();

        private void Reset()
        {
            // Clears the instance state and the static state, so a later window of this panel also
            // starts from the beginning.
            _stampedItems.Clear();
            _activeItems.Clear();
            _currentIndex = 0;

            _savedStampedItems.Clear();
            _savedActiveItems.Clear();
            _savedCurrentIndex = 0;

            foreach (var child in ChecklistPanel.Children.OfType<Border>())
            {
                // Skips untagged Borders, matching the filter used to build _orderedTags.
                if (string.IsNullOrEmpty(child.Tag?.ToString())) continue;

                var dot = FindInVisualTree<Ellipse>(child);
                if (dot != null)
                {
                    dot.Visibility = Visibility.Visible;
                    dot.Fill = new SolidColorBrush(DotRed);
                }
                foreach (var t in FindTaggedElements(child, "ChkCircle"))
                    t.Visibility = Visibility.Hidden;
                foreach (var t in FindTaggedElements(child, "ChkMark"))
                    t.Visibility = Visibility.Hidden;

                child.Background = new SolidColorBrush(BgDefault);
                child.BorderBrush = new SolidColorBrush(BorderDefault);
            }

            UpdateProgress();
            ApplyLockVisuals();
        }

        private static IEnumerable<UIElement> FindTaggedElements(
            DependencyObject parent, string tag)
        {
            // Walks the visual tree depth-first and yields each match before its descendants.
            // Matching compares the Tag's string form, so a match's children are searched as well.
            int count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
                if (child is FrameworkElement fe && fe.Tag?.ToString() == tag)
                    yield return fe;
                foreach (var nested in FindTaggedElements(child, tag))
                    yield return nested;
            }
        }

        /// <summary>Navigate back to the preceding normal-landing panel.</summary>
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // When the flight checklist flag is 1, Back only closes this panel. Otherwise it opens
            // the normal-landing panel first.
            if (Settings.Default.FlightChecklistIsOpen == 1)
            {
                Close();
                return;
            }
            C172NormalLandingOverlay normalLandingOverlay = new C172NormalLandingOverlay();
            normalLandingOverlay.Show();
            this.Close();
        }

        /// <summary>Advance to the checklist summary window (requires all items checked).</summary>
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // When the flight checklist flag is 1, finishing only asks whether to close. No time
            // is recorded and no summary is shown.
            if (Settings.Default.FlightChecklistIsOpen == 1)
            {
                if (MessageBox.Show("Checklist is complete. Close this panel?",
                    "Checklist Finished", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                    Close();
                return;
            }

            // Stop timelapse and capture flight time
            if (_timeLapse != null && !_timeLapse.IsPaused) _timeLapse.StopTimer();
            // Hours come from TotalHours, so they are not limited to 24. For example, an elapsed
            // time of 1 day, 2 h, 5 min and 9 s gives "26:05:09".
            string flightTime = _timeLapse != null
                ? $"{(int)_timeLapse.Elapsed.TotalHours:D2}:{_timeLapse.Elapsed.Minutes:D2}:{_timeLapse.Elapsed.Seconds:D2}"
                : "00:00:00";
            Settings.Default.SavedFlightTime = flightTime;
            Settings.Default.FlightEndedAt = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // Clearing ActiveTimeLapse and saving together with the time and end stamp keeps these
            // settings consistent with each other.
            Settings.Default.ActiveTimeLapse = "";
            Settings.Default.Save();
            // Any exception from closing the timelapse window is discarded, so the summary window
            // still opens.
            try { _timeLapse?.Close(); } catch { }

            CalibrationChecklistSummaryWindow win = new CalibrationChecklistSummaryWindow();
            win.Show();
            Close();
        }
    }
}
