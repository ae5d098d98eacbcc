/*
 * Drives a sequential checklist window. On load, the bordered items in ChecklistPanel are read
 * into an ordered tag list, and each must be stamped in that order: by clicking the current item,
 * by the skip-all button, or one at a time through the CommandBridge Skip command. Stamping
 * reveals the item's check mark and marks it active. Clicking a stamped item toggles it between
 * active and inactive, which only changes its colours. Every change is followed by UpdateProgress
 * and ApplyLockVisuals, and most also copy the instance state into static sets so a later instance
 * of this window resumes where the last one left off. Back and Next, by button or command, either
 * close the window or hand over to the neighbouring checklist overlay, depending on a saved
 * setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using static RenneRia.VisualTreeSearch;

namespace RenneRia.ClassSettings
{
    public partial class C172NormalLandingOverlay : Window
    {
        // ── Colour palette ──────────────────────────────────────────────────
        private static readonly Color DotRed = Color.FromArgb(0x8D, 0xDC, 0x32, 0x32);
        /// <summary>
        /// Dots are red when an item is inactive and green when active; the low alpha values keep
        /// item backgrounds and borders as faint tints over the window.
        /// </summary>
        private static readonly Color DotGreen = Color.FromArgb(0xBB, 0x4C, 0xAF, 0x50);
        private static readonly Color BorderDefault = Color.FromArgb(0x14, 0xFF, 0xFF, 0xFF);
        private static readonly Color BorderChecked = Color.FromArgb(0x40, 0x4C, 0xAF, 0x50);
        private static readonly Color BgDefault = Color.FromArgb(0x0A, 0xFF, 0xFF, 0xFF);
        private static readonly Color BgChecked = Color.FromArgb(0x12, 0x4C, 0xAF, 0x50);

        // ── Opacity constants ───────────────────────────────────────────────
        private const double OpacityActive = 1.0;   // unchecked, unlocked
        /// <summary>
        /// ApplyLockVisuals gives OpacityActive to every item up to and including the current
        /// index, stamped items included, not only to unchecked ones.
        /// </summary>
        private const double OpacityLocked = 0.35;  // unchecked, locked

        // ── State ───────────────────────────────────────────────────────────

        // Ordered list of item tags — read from ChecklistPanel children in Window_Loaded
        private List<string> _orderedTags = new List<string>();

        // Which items have been stamped (checkmark revealed)
        private readonly HashSet<string> _stampedItems = new HashSet<string>();

        // Which items are currently "active" (on = green, off = red)
        private readonly HashSet<string> _activeItems = new HashSet<string>();

        // Index of the NEXT item that needs stamping (0-based)
        private int _currentIndex = 0;

        // Reference to the caller window
        private readonly Window _callerWindow;
        /// <summary>
        /// Screen the overlay is placed on; PositionOverlay fills it when still null, and
        /// Window_Loaded overwrites it.
        /// </summary>
        private System.Windows.Forms.Screen _targetScreen;

        // ================== STATIC PERSISTENCE ==================
        private static readonly HashSet<string> _savedStampedItems = new HashSet<string>();
        /// <summary>
        /// These are static, so they outlive the window and are shared by every instance of this
        /// class in the process; Window_Loaded copies them in and PersistProgress copies the
        /// instance state back out.
        /// </summary>
        private static readonly HashSet<string> _savedActiveItems = new HashSet<string>();
        private static int _savedCurrentIndex = 0;

        /// <summary>
        /// Positions the window before it is shown, then subscribes to the bridge commands;
        /// OnClosed removes both handlers again.
        /// </summary>
        public C172NormalLandingOverlay()
        {
            InitializeComponent();
            PositionOverlay();
            CommandBridge.SkipPanelCheckBox += SkipPanelBox;
            CommandBridge.BackPanelCheckBox += BackPanelBox;
        }

        /// <summary>
        /// Treats the bridge's Skip command as a one-item step: it stamps the first unstamped item
        /// in list order or, once every item is stamped, behaves like the Next button. Any other
        /// command string is ignored.
        /// </summary>
        private void SkipPanelBox(string command)
        {
            if (command == "Skip")
            {
                // Dispatcher.Invoke runs the work on this window's UI thread, since the handler
                // changes elements and may be raised from another thread.
                Dispatcher.Invoke(() => {
                    // All items stamped — move on to the next panel
                    if (_stampedItems.Count == _orderedTags.Count && _orderedTags.Count > 0)
                    {
                        NextButton_Click(null, null);
                        return;
                    }

                    // Stamping is sequential, so the first unstamped tag is the one at
                    // _currentIndex; null here means the list is empty.
                    string nextTag = _orderedTags.FirstOrDefault(t => !_stampedItems.Contains(t));
                    if (nextTag == null) return;
                    var border = GetBorder(nextTag);
                    if (border == null) return;

                    // Same steps as StampAndActivate, but reached without the click-order check.
                    _stampedItems.Add(nextTag);
                    _currentIndex++;
                    ShowCheckmarkOverlay(border);
                    SetActivation(border, nextTag, on: true);
                    UpdateProgress();
                    ApplyLockVisuals();   
                    PersistProgress();

                });
            }
        }
        /// <summary>
        /// Undoes the most recent stamp for the Back command; with nothing stamped it behaves like
        /// the Back button instead.
        /// </summary>
        private void BackPanelBox(string command)
        {
            if (command == "Back")
            {
                Dispatcher.Invoke(() => {
                    // Nothing stamped yet — go back to the previous panel
                    if (_stampedItems.Count == 0)
                    {
                        BackButton_Click(null, null);
                        return;
                    }

                    // Find last stamped item (reverse order)
                    string lastTag = _orderedTags.LastOrDefault(t => _stampedItems.Contains(t));
                    if (lastTag == null) return;
                    var border = GetBorder(lastTag);
                    if (border == null) return;

                    // Removing the last stamp and decrementing keeps _currentIndex equal to the
                    // stamped count, so this item becomes the next one to stamp and the lock moves
                    // back one step.
                    _stampedItems.Remove(lastTag);
                    _currentIndex--;

                    // Hide the check mark overlay again
                    foreach (var e in FindTaggedElements(border, "ChkCircle"))
                        e.Visibility = Visibility.Collapsed;
                    foreach (var e in FindTaggedElements(border, "ChkMark"))
                        e.Visibility = Visibility.Collapsed;

                    // Unstamping also clears the item's active state, turning its dot red and its
                    // colours back to default.
                    SetActivation(border, lastTag, on: false);
                    UpdateProgress();
                    ApplyLockVisuals();
                    PersistProgress();
                });
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // The static copies are refreshed, so the next panel opened after a close resumes
            // from the current progress.
            PersistProgress();
            // Removing the handlers stops this closed window from answering later Skip and Back
            // commands.
            CommandBridge.SkipPanelCheckBox -= SkipPanelBox;
            CommandBridge.BackPanelCheckBox -= BackPanelBox;
            base.OnClosed(e);
        }
        /// <summary>
        /// Anchors the window's top-right corner 14 units inside the right and top edges of the
        /// working area returned by OverlayManager.WorkingAreaInDips. Example: a working area from
        /// 0 to 1920 and a 320-wide window give Left = 1920 - 320 - 14 = 1586 and Top = 14.
        /// </summary>
        private void PositionOverlay()
        {
            if (_targetScreen == null)
                _targetScreen = System.Windows.Forms.Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(this).Handle);

            var workingArea = OverlayManager.WorkingAreaInDips(this, _targetScreen);
            double margin = 14;

            double leftPos = workingArea.Right - Width - margin;
            double topPos = workingArea.Top + margin;

            Left = leftPos;
            Top = topPos;
        }

        // ================== WINDOW LOADED ==================
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _targetScreen = System.Windows.Forms.Screen.FromHandle(
           new System.Windows.Interop.WindowInteropHelper(this).Handle);
            // Item order is the order of the Border children in ChecklistPanel; borders without a
            // tag are left out, so they can never be stamped or locked.
            _orderedTags = ChecklistPanel.Children
           .OfType<Border>()
           .Select(b => b.Tag?.ToString() ?? "")
           .Where(t => !string.IsNullOrEmpty(t))
           .ToList();

            // Restore saved progress
            _currentIndex = _savedCurrentIndex;
            // Saved sets are merged into the instance sets, which are empty for a new window.
            foreach (var tag in _savedStampedItems) _stampedItems.Add(tag);
            foreach (var tag in _savedActiveItems) _activeItems.Add(tag);

            // Visually restore stamped items
            foreach (var tag in _stampedItems)
            {
                // Saved tags with no matching border stay in the sets but are not drawn.
                var border = GetBorder(tag);
                if (border != null)
                {
                    ShowCheckmarkOverlay(border);
                    SetActivation(border, tag, _activeItems.Contains(tag));
                }
            }

            // Progress and locks are recomputed from the restored state rather than saved
            // separately.
            UpdateProgress();
            ApplyLockVisuals();

            SkipBtn.Visibility = DaldatroProperties.PanelSkipEnabled
            ? Visibility.Visible
            : Visibility.Collapsed;

            // FadeIn must be a Storyboard resource; FindResource throws if the key is not found.
            var fadeIn = (System.Windows.Media.Animation.Storyboard)FindResource("FadeIn");
            fadeIn.Begin(this);
        }

        // ================== PERSISTENCE ==================
        private void PersistProgress()
        {
            // The static sets are overwritten rather than merged, so after each call they mirror
            // this instance exactly.
            _savedCurrentIndex = _currentIndex;
            _savedStampedItems.Clear();
            foreach (var tag in _stampedItems) _savedStampedItems.Add(tag);
            _savedActiveItems.Clear();
            foreach (var tag in _activeItems) _savedActiveItems.Add(tag);
        }

        // ================== ORDER CHECK ==================
        /// <summary>
        /// Returns true only when the given tag matches the next expected item.
        /// Used by CheckItem_Click to enforce sequential stamping.
        /// </summary>
        private bool IsCurrentItem(string tag)
        {
            // Past the end of the list no item is current, so a full checklist rejects further
            // stamps.
            if (_currentIndex >= _orderedTags.Count) return false;
            return _orderedTags[_currentIndex] == tag;
        }

        // ================== INTERACTION ==================
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the user drag the window by pressing the left mouse button on it.
            DragMove();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Stamps all remaining items at once in list order, each made active; items already
        /// stamped keep their current active state. Unlike the Skip command, it never advances to
        /// the next panel.
        /// </summary>
        private void SkipButton_Click(object sender, RoutedEventArgs e)
        {
            // Stamp every unstamped item in sequence — activation logic still applies
            foreach (var tag in _orderedTags.ToList())
            {
                if (_stampedItems.Contains(tag)) continue;
                var border = GetBorder(tag);
                // A tag whose border cannot be found is skipped without advancing _currentIndex.
                if (border == null) continue;

                _stampedItems.Add(tag);
                _currentIndex++;
                ShowCheckmarkOverlay(border);
                SetActivation(border, tag, on: true);   // default GREEN on skip-all
            }
            UpdateProgress();
            ApplyLockVisuals();
            PersistProgress();
        }

        /// <summary>
        /// An unstamped item is stamped only if it is the current one, so clicking ahead does
        /// nothing. A stamped item flips between active and inactive without affecting progress.
        /// </summary>
        private void CheckItem_Click(object sender, MouseButtonEventArgs e)
        {
            var border = sender as Border;
            if (border == null) return;

            string tag = border.Tag?.ToString();
            if (string.IsNullOrEmpty(tag)) return;

            // ── Stamp logic ──────────────────────────────────────────────────
            if (!_stampedItems.Contains(tag))
            {
                if (!IsCurrentItem(tag)) return; // locked — cannot stamp out of order

                StampAndActivate(border, tag);
                return;
            }

            // ── Toggle activation on already-stamped items ───────────────────
            ToggleActivation(border, tag);
        }

        // ================== STAMP ==================
        private void StampAndActivate(Border border, string key)
        {
            // Stamp first, then advance the index, so ApplyLockVisuals unlocks the following item.
            _stampedItems.Add(key);
            _currentIndex++;

            ShowCheckmarkOverlay(border);

            // Default activation: GREEN on first stamp
            SetActivation(border, key, on: true);

            UpdateProgress();
            ApplyLockVisuals();
            PersistProgress();
        }

        // ================== ACTIVATION TOGGLE ==================
        private void ToggleActivation(Border border, string key)
        {
            // Toggling only changes colours: stamp count, index and progress stay the same, and
            // the change reaches the static copies only at the next PersistProgress call.
            bool currentlyOn = _activeItems.Contains(key);
            SetActivation(border, key, on: !currentlyOn);
        }

        /// <summary>
        /// Records the state in _activeItems and recolours the item. When on, it gets a green dot
        /// with tinted background and border; when off, a red dot with default background and
        /// border. Only the Ellipse that FindInVisualTree returns for this border is recoloured.
        /// </summary>
        private void SetActivation(Border border, string key, bool on)
        {
            if (on)
                _activeItems.Add(key);
            else
                _activeItems.Remove(key);

            // Update the dot colour
            var dot = FindInVisualTree<System.Windows.Shapes.Ellipse>(border);
            if (dot != null)
            {
                dot.Fill = new SolidColorBrush(on ? DotGreen : DotRed);
            }

            border.Background = new SolidColorBrush(on ? BgChecked : BgDefault);
            border.BorderBrush = new SolidColorBrush(on ? BorderChecked : BorderDefault);
        }

        // ================== CHECKMARK OVERLAY ==================
        private void ShowCheckmarkOverlay(Border checklistItem)
        {
            // Elements are matched by their Tag text, not their name, so every element in the item
            // tagged this way is affected.
            foreach (var element in FindTaggedElements(checklistItem, "ChkCircle"))
                element.Visibility = Visibility.Visible;

            foreach (var element in FindTaggedElements(checklistItem, "ChkMark"))
                element.Visibility = Visibility.Visible;

            // Hide blink indicator text on stamped items
            foreach (var element in FindTaggedElements(checklistItem, "BlinkText"))
                element.Visibility = Visibility.Collapsed;
        }

        // ================== ORDER LOCK ==================
        private void ApplyLockVisuals()
        {
            // Items at or before _currentIndex get full opacity and later ones are dimmed.
            // Example: with five items and two stamped, _currentIndex is 2, so items 0 to 2 stay
            // at 1.0 and items 3 and 4 drop to 0.35. Opacity is the only visible lock; clicks are
            // blocked separately by IsCurrentItem.
            for (int i = 0; i < _orderedTags.Count; i++)
            {
                string tag = _orderedTags[i];
                var border = GetBorder(tag);
                if (border == null) continue;

                border.Opacity = i <= _currentIndex ? OpacityActive : OpacityLocked;
            }
        }

        // ================== GET BORDER ==================
        private Border GetBorder(string tag)
        {
            // Searches only direct Border children of ChecklistPanel; if two share a tag, the
            // first one wins.
            return ChecklistPanel.Children
                .OfType<Border>()
                .FirstOrDefault(b => b.Tag?.ToString() == tag);
        }

        // ================== PROGRESS UPDATE ==================
        private void UpdateProgress()
        {
            int stampedCount = _stampedItems.Count;
            // An empty list is counted as one item to avoid dividing by zero, which also keeps
            // Next disabled because zero stamps never equal one.
            int totalCount = _orderedTags.Count > 0 ? _orderedTags.Count : 1;
            double percentage = stampedCount / (double)totalCount;

            // The fill width is a fraction of its parent border's ActualWidth, which is 0 until
            // layout has run.
            var progressParent = ProgressFill.Parent as Border;
            if (progressParent != null)
                ProgressFill.Width = progressParent.ActualWidth * percentage;

            Color newColor;
            // Example: 3 of 8 stamped gives 0.375 and the first colour, 4 of 8 gives exactly 0.5
            // and the middle colour, and 8 of 8 gives 1.0 and the last.
            if (percentage < 0.5)
                newColor = Color.FromRgb(100, 181, 246);
            else if (percentage < 1.0)
                newColor = Color.FromRgb(255, 183, 77);
            else
                newColor = Color.FromRgb(76, 175, 80);

            ProgressColor.Color = newColor;
            ProgressText.Text = $"{stampedCount} / {totalCount}";

            // Next is enabled only when every item is stamped.
            SetNextButtonEnabled(stampedCount == totalCount);
        }

        // ================== BUTTON STATE ==================
        private void SetNextButtonEnabled(bool enabled)
        {
            // IsEnabled controls clicks; the brushes are set by hand so the look matches that
            // state.
            NextBtn.IsEnabled = enabled;

            if (enabled)
            {
                // Angle 0 makes the gradient run left to right.
                NextBtn.Background = new LinearGradientBrush(
                    Color.FromRgb(46, 125, 50),
                    Color.FromRgb(27, 94, 32),
                    0);
                NextBtn.BorderBrush = new SolidColorBrush(Color.FromArgb(0, 255, 255, 255));
                NextBtn.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            }
            else
            {
                NextBtn.Background = new SolidColorBrush(Color.FromArgb(20, 255, 255, 255));
                NextBtn.BorderBrush = new SolidColorBrush(Color.FromArgb(26, 255, 255, 255));
                NextBtn.Foreground = new SolidColorBrush(Color.FromArgb(64, 255, 255, 255));
            }
        }

        // ================== RESET ==================
        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            Reset();
        }

        /// <summary>
        /// Clears instance and static progress directly, then gives each bordered item its
        /// unstamped look: red dot shown, check mark hidden, default background and border.
        /// Progress and lock are then recomputed, leaving only the first item unlocked.
        /// </summary>
        private void Reset()
        {
            _stampedItems.Clear();
            _activeItems.Clear();
            _currentIndex = 0;

            // Clear the saved state as well
            _savedStampedItems.Clear();
            _savedActiveItems.Clear();
            _savedCurrentIndex = 0;

            foreach (var border in ChecklistPanel.Children.OfType<Border>())
            {
                var dot = FindInVisualTree<System.Windows.Shapes.Ellipse>(border);
                if (dot != null)
                {
                    dot.Visibility = Visibility.Visible;
                    dot.Fill = new SolidColorBrush(DotRed);
                }

                foreach (var element in FindTaggedElements(border, "ChkCircle"))
                    element.Visibility = Visibility.Collapsed;

                foreach (var element in FindTaggedElements(border, "ChkMark"))
                    element.Visibility = Visibility.Collapsed;

                border.Background = new SolidColorBrush(BgDefault);
                border.BorderBrush = new SolidColorBrush(BorderDefault);
            }

            UpdateProgress();
            ApplyLockVisuals();
        }

        // ================== HELPERS ==================
        private static IEnumerable<UIElement> FindTaggedElements(DependencyObject parent, string tag)
        {
            // Walks the visual tree depth-first, yielding each descendant whose Tag text equals
            // the tag, and keeps searching inside a match. The parent passed in is never tested
            // itself, and an element whose template is not yet applied has no children to find.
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
        /// When FlightChecklistIsOpen is 1 the window only closes; otherwise the preceding landing
        /// overlay is opened first, then this one closes.
        /// </summary>
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            if (RenneRia.Properties.Settings.Default.FlightChecklistIsOpen == 1)
            {
                this.Close();
            }
            else
            {
                var prevOverlay = new C172BeforeLandingOverlay();
                prevOverlay.Show();
                this.Close();
            }
        }

        /// <summary>
        /// When FlightChecklistIsOpen is 1 the user confirms before the window closes; otherwise
        /// the next overlay is shown through OverlayManager before this one closes.
        /// </summary>
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            if (RenneRia.Properties.Settings.Default.FlightChecklistIsOpen == 1)
            {
                if (MessageBox.Show("Checklist is complete. Close this panel?", "Checklist Finished", MessageBoxButton.OKCancel, MessageBoxImage.Information) == MessageBoxResult.OK)
                {
                    this.Close();
                }
            }
            else
            {
                OverlayManager.ShowWindow<C172AfterLandingSecuringOverlay>();
                this.Close();
            }
        }
    }
}
