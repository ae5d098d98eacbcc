/*
 * Runs an ordered checklist window whose items must be stamped one at a time in panel order.
 * Window_Loaded collects the non-empty Tag of each Border in ChecklistPanel into _orderedTags, and
 * _currentIndex marks the one item that may be stamped next. Clicks, the Skip button, the external
 * Skip/Back commands and Reset all change the shared sets _stampedItems and _activeItems, then
 * re-run UpdateProgress and ApplyLockVisuals so the progress bar, Next button, dimming and
 * blinking hint stay consistent. The Next and Back buttons either close the window or open a
 * neighbouring overlay, depending on a saved setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Interop;
using WinForms = System.Windows.Forms;
using Drawing = System.Drawing;
using static RenneRia.VisualTreeSearch;

namespace RenneRia.ClassSettings
{
    public partial class C172StartingEngineOverlay : Window
    {
        /// <summary>
        /// Dot colours and background/border pairs for the inactive and active states, applied by
        /// SetActivation and restored by Reset.
        /// </summary>
        private static readonly Color DotRed = Color.FromArgb(0x8D, 0xDC, 0x32, 0x32);
        private static readonly Color DotGreen = Color.FromArgb(0xBB, 0x4C, 0xAF, 0x50);
        private static readonly Color BorderDefault = Color.FromArgb(0x14, 0xFF, 0xFF, 0xFF);
        private static readonly Color BorderChecked = Color.FromArgb(0x40, 0x4C, 0xAF, 0x50);
        private static readonly Color BgDefault = Color.FromArgb(0x0A, 0xFF, 0xFF, 0xFF);
        private static readonly Color BgChecked = Color.FromArgb(0x12, 0x4C, 0xAF, 0x50);

        /// <summary>
        /// Position in _orderedTags of the item that may be stamped next; each stamp raises it and
        /// each Back lowers it, so it equals _orderedTags.Count once every item is stamped.
        /// </summary>
        private int _currentIndex;
        /// <summary>
        /// Filled in Window_Loaded; until then it is empty, so commands and clicks find nothing to
        /// act on.
        /// </summary>
        private List<string> _orderedTags = new List<string>();
        /// <summary>
        /// Items checked off in sequence; its Count is the numerator of the progress bar.
        /// </summary>
        private readonly HashSet<string> _stampedItems = new HashSet<string>();
        /// <summary>
        /// Items whose dot is green; after stamping, a click can toggle this independently of the
        /// stamp.
        /// </summary>
        private readonly HashSet<string> _activeItems = new HashSet<string>();

        /// <summary>
        /// Items at or before _currentIndex use OpacityActive; later items are dimmed to
        /// OpacityLocked.
        /// </summary>
        private const double OpacityActive = 1.0;
        private const double OpacityLocked = 0.35;

        public C172StartingEngineOverlay()
        {
            InitializeComponent();
            PositionOverlay();

            // OnClosed removes these same two handlers.
            CommandBridge.SkipPanelCheckBox += SkipPanelBox;
            CommandBridge.BackPanelCheckBox += BackPanelBox;

        }

        /// <summary>
        /// Handles an external "Skip": each call stamps only the first unstamped item, and once all
        /// are stamped a further Skip acts as Next. With 3 items and 2 stamped, one Skip stamps the
        /// third and the next Skip runs NextButton_Click.
        /// </summary>
        private void SkipPanelBox(string command)
        {
            if (command == "Skip")
            {
                // Invoke runs the work on the window's UI thread and blocks the caller until it
                // finishes.
                Dispatcher.Invoke(() =>
                {
                    // The Count > 0 test stops an empty list (0 == 0) from counting as complete
                    // and triggering Next.
                    if (_stampedItems.Count == _orderedTags.Count && _orderedTags.Count > 0)
                    {
                        NextButton_Click(null, null);
                        return;
                    }

                    string firstUnstamped = _orderedTags.FirstOrDefault(t => !_stampedItems.Contains(t));
                    if (firstUnstamped == null) return;

                    Border b = GetBorder(firstUnstamped);
                    if (b == null) return;

                    _stampedItems.Add(firstUnstamped);
                    // Keeps _currentIndex equal to the number of stamps taken in order.
                    _currentIndex++;
                    ShowCheckmarkOverlay(b);
                    SetActivation(b, firstUnstamped, true);
                    UpdateProgress();
                    ApplyLockVisuals();
                    ScrollToCurrentItem();
                });
            }
        }

        /// <summary>
        /// Handles an external "Back": un-stamps the most recently stamped item, or navigates back
        /// when nothing is stamped.
        /// </summary>
        private void BackPanelBox(string command)
        {
            if (command == "Back")
            {
                Dispatcher.Invoke(() =>
                {
                    string lastStamped = _orderedTags.LastOrDefault(t => _stampedItems.Contains(t));
                    if (lastStamped == null)
                    {
                        BackButton_Click(null, null);
                        return;
                    }
                    Border b = GetBorder(lastStamped);
                    if (b == null) return;

                    _stampedItems.Remove(lastStamped);
                    // With items 0..2 stamped the index goes from 3 to 2, so item 2 becomes
                    // current again and ApplyLockVisuals shows its blink text.
                    _currentIndex--;

                    foreach (var el in FindTaggedElements(b, "ChkCircle")) el.Visibility = Visibility.Collapsed;
                    foreach (var el in FindTaggedElements(b, "ChkMark")) el.Visibility = Visibility.Collapsed;

                    // Also turns the dot red, even if the user had toggled it back on.
                    SetActivation(b, lastStamped, false);
                    UpdateProgress();
                    ApplyLockVisuals();
                });
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // Clears stamps and visuals before the command handlers are detached.
            Reset(); // resets controls in overlay
            CommandBridge.SkipPanelCheckBox -= SkipPanelBox;
            CommandBridge.BackPanelCheckBox -= BackPanelBox;
            base.OnClosed(e);
        }

        // Screen + Positioning

        private WinForms.Screen _targetScreen;

        /// <summary>
        /// Places the window in the top-right corner of its screen's working area. For example, a
        /// working area with Right 1920 and a window Width of 400 gives Left = 1920 - 400 - 14 =
        /// 1506.
        /// </summary>
        private void PositionOverlay()
        {
            if (_targetScreen == null)
                _targetScreen = WinForms.Screen.FromHandle(new WindowInteropHelper(this).Handle);

            var wa = OverlayManager.WorkingAreaInDips(this, _targetScreen);

            double rightMargin = 14; // gap from the right edge
            double topMargin = 14; // gap from the top edge

            double left = wa.Right - this.Width - rightMargin;
            double top = wa.Top + topMargin;

            this.Left = left;
            this.Top = top;
        }

        // Screen + Positioning
        // Initialize

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            // Determine which monitor this window is currently on
            _targetScreen = WinForms.Screen.FromHandle(new WindowInteropHelper(this).Handle);

            // Only Borders with a non-empty Tag become items; an untagged Border is treated by
            // SyncHeaderOpacity as the header.
            _orderedTags = ChecklistPanel.Children
                .OfType<Border>()
                .Select(b => (b.Tag?.ToString() ?? ""))
                .Where(t => !string.IsNullOrEmpty(t))
                .ToList();

            _currentIndex = 0;
            UpdateProgress();
            ApplyLockVisuals();

            SkipBtn.Visibility = DaldatroProperties.PanelSkipEnabled
                ? Visibility.Visible
                : Visibility.Collapsed;

            ((Storyboard)FindResource("FadeIn")).Begin(this);
        }

        /// <summary>
        /// The bounds check comes first so a finished list (index == Count) returns false instead
        /// of indexing past the end.
        /// </summary>
        private bool IsCurrentItem(string tag) =>
            _currentIndex < _orderedTags.Count && _orderedTags[_currentIndex] == tag;

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) => DragMove();
        private void CloseButton_Click(object sender, RoutedEventArgs e) => Close();

        // Initialize
        // Checklist

        private void SkipButton_Click(object sender, RoutedEventArgs e)
        {
            // Stamps every remaining item in one pass; progress and lock visuals are refreshed
            // once afterwards, and unlike the Skip command this never moves on to Next.
            foreach (string tag in _orderedTags.ToList())
            {
                if (!_stampedItems.Contains(tag))
                {
                    Border b = GetBorder(tag);
                    if (b != null)
                    {
                        _stampedItems.Add(tag);
                        _currentIndex++;
                        ShowCheckmarkOverlay(b);
                        SetActivation(b, tag, true);
                    }
                }
            }
            UpdateProgress();
            ApplyLockVisuals();
        }

        private void CheckItem_Click(object sender, MouseButtonEventArgs e)
        {
            // Items are identified by their Border's Tag; untagged Borders ignore clicks.
            if (sender is not Border border) return;
            string key = border.Tag?.ToString();
            if (string.IsNullOrEmpty(key)) return;

            if (!_stampedItems.Contains(key))
            {
                // Unstamped items can only be stamped when current, so clicks on later items do
                // nothing; an already stamped item only toggles its dot.
                if (!IsCurrentItem(key)) return;
                StampAndActivate(border, key);
                return;
            }
            ToggleActivation(border, key);
        }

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
        /// Scrolls the item that is now current into view, but only when the checklist sits inside
        /// a ScrollViewer.
        /// </summary>
        private void ScrollToCurrentItem()
        {
            // Nothing to scroll to once every item is stamped.
            if (_currentIndex >= _orderedTags.Count) return;

            string nextTag = _orderedTags[_currentIndex];
            Border nextBorder = GetBorder(nextTag);
            if (nextBorder == null) return;

            var scrollViewer = FindParent<ScrollViewer>(nextBorder);

            if (scrollViewer == null) return;

            // Deferred to Loaded priority so BringIntoView runs after the pending layout pass.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, () =>
            {
                nextBorder.BringIntoView();
            });
        }

        private void ToggleActivation(Border border, string key) =>
            SetActivation(border, key, !_activeItems.Contains(key));

        /// <summary>
        /// Records the state in _activeItems and recolours the dot, background and border with new
        /// brushes.
        /// </summary>
        private void SetActivation(Border border, string key, bool on)
        {
            if (on) _activeItems.Add(key);
            else _activeItems.Remove(key);

            // The first Ellipse found in the item's tree is taken as its status dot.
            var dot = FindInVisualTree<Ellipse>(border);
            if (dot != null) dot.Fill = new SolidColorBrush(on ? DotGreen : DotRed);

            border.Background = new SolidColorBrush(on ? BgChecked : BgDefault);
            border.BorderBrush = new SolidColorBrush(on ? BorderChecked : BorderDefault);
        }

        /// <summary>
        /// Shows the checkmark elements and hides the blink hint for a stamped item.
        /// </summary>
        private void ShowCheckmarkOverlay(Border checklistItem)
        {
            foreach (var el in FindTaggedElements(checklistItem, "ChkCircle")) el.Visibility = Visibility.Visible;
            foreach (var el in FindTaggedElements(checklistItem, "ChkMark")) el.Visibility = Visibility.Visible;
            foreach (var el in FindTaggedElements(checklistItem, "BlinkText")) el.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// With _currentIndex at 2, items 0 to 2 are fully opaque and 3 onward dimmed; item 2's
        /// BlinkText is visible only if it is still unstamped.
        /// </summary>
        private void ApplyLockVisuals()
        {
            for (int i = 0; i < _orderedTags.Count; i++)
            {
                string tag = _orderedTags[i];
                Border b = GetBorder(tag);
                if (b == null) continue;

                b.Opacity = i <= _currentIndex ? OpacityActive : OpacityLocked;

                bool isNext = (i == _currentIndex && !_stampedItems.Contains(tag));
                foreach (var el in FindTaggedElements(b, "BlinkText"))
                    el.Visibility = isNext ? Visibility.Visible : Visibility.Collapsed;
            }

            SyncHeaderOpacity();
        }

        /// <summary>
        /// Lights the header (first untagged Border) once the "STBY BATT TEST" item is current or
        /// passed; if that tag is absent the header opacity is left unchanged.
        /// </summary>
        private void SyncHeaderOpacity()
        {
            int stbyTestIndex = _orderedTags.IndexOf("STBY BATT TEST");
            if (stbyTestIndex < 0) return;

            var allBorders = ChecklistPanel.Children.OfType<Border>().ToList();
            var headerBorder = allBorders.FirstOrDefault(b =>
                string.IsNullOrEmpty(b.Tag?.ToString()));
            if (headerBorder != null)
                headerBorder.Opacity = stbyTestIndex <= _currentIndex
                    ? OpacityActive : OpacityLocked;
        }

        /// <summary>
        /// Linear search by Tag; if two Borders share a tag, the first wins.
        /// </summary>
        private Border GetBorder(string tag) =>
            ChecklistPanel.Children.OfType<Border>()
                .FirstOrDefault(b => b.Tag?.ToString() == tag);

        /// <summary>
        /// With 3 of 6 stamped, pct is 0.5, so the middle colour is used, the text reads "3 / 6"
        /// and Next stays disabled until all 6 are stamped.
        /// </summary>
        private void UpdateProgress()
        {
            int total = _stampedItems.Count;
            // Divides by 1 when there are no items, giving "0 / 1" and a disabled Next instead of
            // a division by zero.
            int items = _orderedTags.Count > 0 ? _orderedTags.Count : 1;
            double pct = (double)total / items;

            // Width is scaled from the parent Border's ActualWidth, which is 0 until layout has
            // run.
            if (ProgressFill.Parent is Border pb)
                ProgressFill.Width = pb.ActualWidth * pct;

            ProgressColor.Color = pct >= 1.0
                ? Color.FromRgb(0x4C, 0xAF, 0x50)
                : pct >= 0.5
                    ? Color.FromRgb(0xFF, 0xB7, 0x4D)
                    : Color.FromRgb(0x64, 0xB5, 0xF6);

            ProgressText.Text = $"{total} / {items}";
            SetNextButtonEnabled(total == items);
        }

        /// <summary>
        /// Sets IsEnabled together with matching brushes so the disabled look is explicit.
        /// </summary>
        private void SetNextButtonEnabled(bool enabled)
        {
            NextBtn.IsEnabled = enabled;
            if (enabled)
            {
                NextBtn.Background = new LinearGradientBrush(
                    Color.FromRgb(0x2E, 0x7D, 0x32), Color.FromRgb(0x1B, 0x5E, 0x20), 0);
                NextBtn.BorderBrush = new SolidColorBrush(Color.FromArgb(0, 0xFF, 0xFF, 0xFF));
                NextBtn.Foreground = new SolidColorBrush(Color.FromRgb(0xFF, 0xFF, 0xFF));
            }
            else
            {
                NextBtn.Background = new SolidColorBrush(Color.FromArgb(0x14, 0xFF, 0xFF, 0xFF));
                NextBtn.BorderBrush = new SolidColorBrush(Color.FromArgb(0x1A, 0xFF, 0xFF, 0xFF));
                NextBtn.Foreground = new SolidColorBrush(Color.FromArgb(0x40, 0xFF, 0xFF, 0xFF));
            }
        }

        private void ResetButton_Click(object sender, RoutedEventArgs e) => Reset();

        /// <summary>
        /// Returns every item to its unstamped, inactive state and makes the dot visible again.
        /// </summary>
        private void Reset()
        {
            _stampedItems.Clear();
            _activeItems.Clear();
            _currentIndex = 0;

            foreach (Border border in ChecklistPanel.Children.OfType<Border>())
            {
                var dot = FindInVisualTree<Ellipse>(border);
                if (dot != null)
                {
                    dot.Visibility = Visibility.Visible;
                    dot.Fill = new SolidColorBrush(DotRed);
                }
                foreach (var el in FindTaggedElements(border, "ChkCircle")) el.Visibility = Visibility.Collapsed;
                foreach (var el in FindTaggedElements(border, "ChkMark")) el.Visibility = Visibility.Collapsed;
                foreach (var el in FindTaggedElements(border, "BlinkText")) el.Visibility = Visibility.Collapsed;
                border.Background = new SolidColorBrush(BgDefault);
                border.BorderBrush = new SolidColorBrush(BorderDefault);
            }

            UpdateProgress();
            ApplyLockVisuals();
        }
        // Checklist
        // Nav Buttons

        private static IEnumerable<UIElement> FindTaggedElements(DependencyObject parent, string tag)
        {
            // Depth-first walk that yields each tagged match and keeps searching inside it; as an
            // iterator, it reads the visual tree only while being enumerated.
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is FrameworkElement fe && fe.Tag?.ToString() == tag)
                    yield return fe;
                foreach (var found in FindTaggedElements(child, tag))
                    yield return found;
            }
        }


        /// <summary>
        /// Guards against opening a second overlay when a button is triggered again before this
        /// window has closed.
        /// </summary>
        private bool _nextNavigated = false;
        private bool _backNavigated = false;

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {

            // When this setting equals 1, Next offers to close the window rather than opening the
            // next overlay.
            if (RenneRia.Properties.Settings.Default.FlightChecklistIsOpen == 1)
            {
                // Checklist is complete
                var result = MessageBox.Show(
                    "Checklist is complete. Close this panel?",
                    "Checklist Finished",
                    MessageBoxButton.OKCancel,
                    MessageBoxImage.Information);

                if (result == MessageBoxResult.OK)
                {
                    Close();
                }
                else
                {
                    // Cancel — let them stay
                    _nextNavigated = false;
                }

                return;
            }

            if (_nextNavigated) return;
            _nextNavigated = true;

            // The next overlay is shown before this one closes.
            var next = new RudderFlightCalibrationOverlay();
            next.Show();
            Close();
        }

        // Back button on this overlay → return to Before Starting Engine overlay
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            if (RenneRia.Properties.Settings.Default.FlightChecklistIsOpen == 1)
            {
                // Opened from the flight checklist window — just close back to it.
                Close();
                return;
            }

            // Normal calibration flow — go back to the previous calibration step
            if (_backNavigated) return;
            _backNavigated = true;

            // Shown before Close so one overlay is always on screen during the switch.
            var back = new C172BeforeStartingEngineOverlay();
            back.Show();
            Close();
        }
    }
}
