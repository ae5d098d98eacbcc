/*
 * Shows a WPF checklist window whose rows are the Border children of ChecklistPanel, identified by
 * their Tag text, and lets the user tick them off in a fixed order. _orderedTags holds that order,
 * _currentIndex points at the next row to stamp, _stampedItems records ticked rows and
 * _activeItems records which rows show the green state, which a stamped row can toggle. Every
 * change ends with UpdateProgress and ApplyLockVisuals, which redraw the progress bar, the Next
 * button and the locked or blinking rows. Skip and Back commands also arrive through CommandBridge
 * events. Navigation either closes the window or opens the previous or next overlay, depending on
 * the FlightChecklistIsOpen setting.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Windows.Interop;
using RenneRia;
using RenneRia.Properties;
using static RenneRia.VisualTreeSearch;

namespace RenneRia.ClassSettings
{
    public partial class C172BeforeStartingEngineOverlay : Window
    {
        /// <summary>
        /// SetActivation and Reset use the Checked colours and the green dot for an active row, and
        /// the Default colours and the red dot otherwise.
        /// </summary>
        private static readonly Color DotRed = Color.FromArgb(141, 220, 50, 50);
        private static readonly Color DotGreen = Color.FromArgb(187, 76, 175, 80);
        private static readonly Color BorderDefault = Color.FromArgb(20, 255, 255, 255);
        private static readonly Color BorderChecked = Color.FromArgb(64, 76, 175, 80);
        private static readonly Color BgDefault = Color.FromArgb(10, 255, 255, 255);
        private static readonly Color BgChecked = Color.FromArgb(18, 76, 175, 80);

        /// <summary>
        /// Rows at or before _currentIndex get OpacityActive, and rows further down get
        /// OpacityLocked.
        /// </summary>
        private const double OpacityActive = 1.0;
        private const double OpacityLocked = 0.35;

        /// <summary>
        /// Filled in Window_Loaded and empty before that; a Border without a Tag appears as an
        /// empty string.
        /// </summary>
        private List<string> _orderedTags = new();
        /// <summary>
        /// Goes up by one on each stamp and down by one on each Back unstamp; IsCurrentItem and
        /// ApplyLockVisuals compare row indexes against it.
        /// </summary>
        private int _currentIndex = 0;
        private readonly HashSet<string> _stampedItems = new();
        /// <summary>
        /// Kept apart from _stampedItems, so clicking a stamped row toggles its colour without
        /// removing its stamp or changing progress.
        /// </summary>
        private readonly HashSet<string> _activeItems = new();
        /// <summary>
        /// This row is stamped automatically on load and on reset, and the Back command never
        /// unstamps it.
        /// </summary>
        private const string AutoCompleteTag = "Preflight Inspection";
        private System.Windows.Forms.Screen _targetScreen;

        /// <summary>
        /// OnClosed removes both CommandBridge handlers that are added here, so a closed window
        /// stops reacting to commands.
        /// </summary>
        public C172BeforeStartingEngineOverlay()
        {
            InitializeComponent();
            PositionOverlay();
            CommandBridge.SkipPanelCheckBox += SkipPanelBox;
            CommandBridge.BackPanelCheckBox += BackPanelBox;
        }

        /// <summary>
        /// Command strings other than "Skip" are ignored.
        /// </summary>
        private void SkipPanelBox(string command)
        {
            if (command == "Skip")
            {
                // The body runs through the Dispatcher because it changes UI elements.
                Dispatcher.Invoke(() =>
                {
                    // If everything's already stamped, advance to next page
                    if (_stampedItems.Count == _orderedTags.Count && _orderedTags.Count > 0)
                    {
                        // The null arguments are harmless because NextButton_Click does not read
                        // them.
                        NextButton_Click(null, null);
                        return;
                    }

                    // With tags [A, B, C] and only A stamped, this picks B.
                    string tagToStamp = _orderedTags.FirstOrDefault(t => !_stampedItems.Contains(t));
                    if (tagToStamp == null) return;

                    var border = GetBorder(tagToStamp);
                    if (border == null) return;

                    _stampedItems.Add(tagToStamp);
                    _currentIndex++;

                    ShowCheckmarkOverlay(border);
                    SetActivation(border, tagToStamp, true);
                    UpdateProgress();
                    ApplyLockVisuals();
                });
            }
        }

        /// <summary>
        /// Unstamps the last stamped row in list order, passing over AutoCompleteTag; when no such
        /// row exists, it navigates back the same way the Back button does.
        /// </summary>
        private void BackPanelBox(string command)
        {
            if (command == "Back")
            {
                Dispatcher.Invoke(() =>
                {
                    string tagToUnstamp = _orderedTags
                        .LastOrDefault(t => _stampedItems.Contains(t) && t != AutoCompleteTag);
                    if (tagToUnstamp == null)
                    {
                        BackButton_Click(null, null);
                        return;
                    }

                    var border = GetBorder(tagToUnstamp);
                    if (border == null) return;

                    _stampedItems.Remove(tagToUnstamp);
                    _currentIndex--;

                    // BlinkText is left alone here because ApplyLockVisuals shows it on the row at
                    // the lowered _currentIndex.
                    foreach (var el in FindTaggedElements(border, "ChkCircle"))
                        el.Visibility = Visibility.Hidden;
                    foreach (var el in FindTaggedElements(border, "ChkMark"))
                        el.Visibility = Visibility.Hidden;

                    SetActivation(border, tagToUnstamp, false);

                    UpdateProgress();
                    ApplyLockVisuals();
                });
            }
        }

        /// <summary>
        /// Reset runs before the handlers are removed, so the window's state is cleared when it
        /// closes.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            Reset();
            CommandBridge.SkipPanelCheckBox -= SkipPanelBox;
            CommandBridge.BackPanelCheckBox -= BackPanelBox;
            base.OnClosed(e);
        }

        /// <summary>
        /// Places the window 14 DIPs in from the top-right corner of its screen's working area.
        /// </summary>
        private void PositionOverlay()
        {
            if (_targetScreen == null)
                _targetScreen = Screen.FromHandle(new WindowInteropHelper(this).Handle);

            var workArea = OverlayManager.WorkingAreaInDips(this, _targetScreen);
            double margin = 14;
            // For a working area whose right edge is 1920 and a Width of 400, left = 1920 − 400 −
            // 14 = 1506.
            double left = workArea.Right - Width - margin;
            double top = workArea.Top + margin;

            Left = left;
            Top = top;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _targetScreen = Screen.FromHandle(new WindowInteropHelper(this).Handle);

            // Every index used later refers to this list, so the panel's child order sets the
            // order in which rows must be stamped.
            _orderedTags = ChecklistPanel.Children
                .OfType<Border>()
                .Select(b => b.Tag?.ToString() ?? "")
                .ToList();

            _currentIndex = 0;

            // When the auto-complete row exists, progress starts at 1 of N instead of 0.
            var autoComplete = GetBorder(AutoCompleteTag);
            if (autoComplete != null)
                StampAndActivate(autoComplete, AutoCompleteTag);

            UpdateProgress();
            ApplyLockVisuals();

            // The skip button is collapsed unless the PanelSkipEnabled property is set.
            SkipBtn.Visibility = DaldatroProperties.PanelSkipEnabled ? Visibility.Visible : Visibility.Collapsed;

            var fadeIn = (Storyboard)FindResource("FadeIn");
            fadeIn.Begin(this);
        }

        private bool IsCurrentItem(string tag)
        {
            // Once every index is used up, no tag counts as current, so clicks on unstamped rows
            // do nothing.
            if (_currentIndex >= _orderedTags.Count) return false;
            return _orderedTags[_currentIndex] == tag;
        }

        #region Window Controls

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Stamps every unstamped row in list order in one pass and redraws only once at the end;
        /// unlike the Skip command, it does not move to the next page.
        /// </summary>
        private void SkipButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (var tag in _orderedTags.ToList())
            {
                if (!_stampedItems.Contains(tag))
                {
                    var border = GetBorder(tag);
                    if (border != null)
                    {
                        _stampedItems.Add(tag);
                        _currentIndex++;

                        ShowCheckmarkOverlay(border);
                        SetActivation(border, tag, true);
                    }
                }
            }

            UpdateProgress();
            ApplyLockVisuals();
        }

        #endregion

        #region Checklist Logic

        /// <summary>
        /// A click on an unstamped row counts only if that row is at _currentIndex, which keeps the
        /// order fixed; a click on a stamped row flips its active colour instead.
        /// </summary>
        private void CheckItem_Click(object sender, MouseButtonEventArgs e)
        {
            if (sender is not Border border) return;
            string tag = border.Tag?.ToString();
            if (string.IsNullOrEmpty(tag)) return;

            if (!_stampedItems.Contains(tag))
            {
                // Clicks on rows further down are ignored without any feedback.
                if (!IsCurrentItem(tag)) return;
                StampAndActivate(border, tag);
                return;
            }

            ToggleActivation(border, tag);
        }

        private void StampAndActivate(Border border, string key)
        {
            _stampedItems.Add(key);
            _currentIndex++;

            ShowCheckmarkOverlay(border);
            SetActivation(border, key, true);
            UpdateProgress();
            ApplyLockVisuals();
        }

        private void ToggleActivation(Border border, string key)
        {
            bool turnOn = !_activeItems.Contains(key);
            SetActivation(border, key, turnOn);
        }

        /// <summary>
        /// Only the first Ellipse found inside the row is recoloured, and new brushes are created
        /// on every call.
        /// </summary>
        private void SetActivation(Border border, string key, bool on)
        {
            if (on)
                _activeItems.Add(key);
            else
                _activeItems.Remove(key);

            var dot = FindInVisualTree<Ellipse>(border);
            if (dot != null)
                dot.Fill = new SolidColorBrush(on ? DotGreen : DotRed);

            border.Background = new SolidColorBrush(on ? BgChecked : BgDefault);
            border.BorderBrush = new SolidColorBrush(on ? BorderChecked : BorderDefault);
        }

        /// <summary>
        /// Turns the check circle and the mark on, and hides the blinking prompt for the stamped
        /// row.
        /// </summary>
        private void ShowCheckmarkOverlay(Border checklistItem)
        {
            foreach (var el in FindTaggedElements(checklistItem, "ChkCircle"))
                el.Visibility = Visibility.Visible;

            foreach (var el in FindTaggedElements(checklistItem, "ChkMark"))
                el.Visibility = Visibility.Visible;

            foreach (var el in FindTaggedElements(checklistItem, "BlinkText"))
                el.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// With 5 rows and _currentIndex 2, rows 0 to 2 are fully opaque, rows 3 and 4 are at 0.35,
        /// and row 2 blinks if it is not yet stamped.
        /// </summary>
        private void ApplyLockVisuals()
        {
            for (int i = 0; i < _orderedTags.Count; i++)
            {
                var tag = _orderedTags[i];
                var border = GetBorder(tag);
                if (border == null) continue;

                border.Opacity = i <= _currentIndex ? OpacityActive : OpacityLocked;

                bool isNextToStamp = (i == _currentIndex && !_stampedItems.Contains(tag));
                foreach (var el in FindTaggedElements(border, "BlinkText"))
                    el.Visibility = isNextToStamp ? Visibility.Visible : Visibility.Hidden;
            }
        }

        /// <summary>
        /// Returns null when no row has this tag; if several rows share a tag, the first one is
        /// returned.
        /// </summary>
        private Border GetBorder(string tag)
        {
            return ChecklistPanel.Children
                .OfType<Border>()
                .FirstOrDefault(b => b.Tag?.ToString() == tag);
        }

        #endregion

        #region Progress

        private void UpdateProgress()
        {
            int stamped = _stampedItems.Count;
            // An empty list counts as a total of 1, which avoids dividing by zero and shows "0 /
            // 1".
            int total = _orderedTags.Count > 0 ? _orderedTags.Count : 1;
            // With 3 of 8 rows stamped, the ratio is 0.375, so the bar is blue and the text reads
            // "3 / 8"; from 4 of 8 it turns amber, and at 8 of 8 it turns green.
            double ratio = (double)stamped / total;

            // The bar is sized only when its parent is a Border; before layout ActualWidth is 0,
            // so the fill stays empty until the next update.
            if (ProgressFill.Parent is Border track)
            {
                ProgressFill.Width = track.ActualWidth * ratio;
            }

            Color fillColor;
            if (ratio >= 1.0)
                fillColor = Color.FromRgb(76, 175, 80);
            else if (ratio >= 0.5)
                fillColor = Color.FromRgb(255, 183, 77);
            else
                fillColor = Color.FromRgb(100, 181, 246);

            ProgressColor.Color = fillColor;
            ProgressText.Text = $"{stamped} / {total}";

            // Next becomes clickable only when every row is stamped.
            SetNextButtonEnabled(stamped == total);
        }

        private void SetNextButtonEnabled(bool enabled)
        {
            NextBtn.IsEnabled = enabled;

            if (enabled)
            {
                // The final argument 0 is the gradient angle, which makes it a left-to-right
                // gradient.
                NextBtn.Background = new LinearGradientBrush(
                    Color.FromRgb(46, 125, 50),
                    Color.FromRgb(27, 94, 32), 0);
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

        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            Reset();
        }

        /// <summary>
        /// Clears all state and row visuals, then stamps the auto-complete row again so the window
        /// matches a fresh load.
        /// </summary>
        private void Reset()
        {
            _stampedItems.Clear();
            _activeItems.Clear();
            _currentIndex = 0;

            foreach (var child in ChecklistPanel.Children.OfType<Border>())
            {
                var dot = FindInVisualTree<Ellipse>(child);
                if (dot != null)
                {
                    // Makes the dot visible again and resets it to red.
                    dot.Visibility = Visibility.Visible;
                    dot.Fill = new SolidColorBrush(DotRed);
                }

                foreach (var el in FindTaggedElements(child, "ChkCircle"))
                    el.Visibility = Visibility.Hidden;

                foreach (var el in FindTaggedElements(child, "ChkMark"))
                    el.Visibility = Visibility.Hidden;

                foreach (var el in FindTaggedElements(child, "BlinkText"))
                    el.Visibility = Visibility.Hidden;

                child.Background = new SolidColorBrush(BgDefault);
                child.BorderBrush = new SolidColorBrush(BorderDefault);
            }

            var autoComplete = GetBorder(AutoCompleteTag);
            if (autoComplete != null)
                StampAndActivate(autoComplete, AutoCompleteTag);

            UpdateProgress();
            ApplyLockVisuals();
        }

        #endregion

        #region Visual Tree Helpers

        /// <summary>
        /// Searches depth-first and returns matching descendants in pre-order, including matches
        /// nested under other matches; the parent itself is never tested. Because it uses yield,
        /// the tree is walked only as the caller enumerates.
        /// </summary>
        private static IEnumerable<UIElement> FindTaggedElements(DependencyObject parent, string tag)
        {
            int count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
                if (child is FrameworkElement fe && fe.Tag?.ToString() == tag)
                    yield return fe;

                foreach (var descendant in FindTaggedElements(child, tag))
                    yield return descendant;
            }
        }

        #endregion

        #region Navigation

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // When FlightChecklistIsOpen equals 1, Back only closes this window; otherwise it
            // opens the cockpit preflight overlay first.
            if (RenneRia.Properties.Settings.Default.FlightChecklistIsOpen == 1)
            {
                Close();
            }
            else
            {
                C172CockpitPreflightOverlay overlay = new();
                overlay.Show();
                Close();
            }
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // In the same flag case, Next asks for confirmation before closing; otherwise it shows
            // the starting-engine overlay and then closes this one.
            if (RenneRia.Properties.Settings.Default.FlightChecklistIsOpen == 1)
            {
                var result = System.Windows.MessageBox.Show("Checklist is complete. Close this panel?",
                    "Checklist Finished", MessageBoxButton.YesNo, MessageBoxImage.Information);
                if (result == MessageBoxResult.Yes) Close();
            }
            else
            {
                C172StartingEngineOverlay overlay = new();
                overlay.Show();
                Close();
            }
        }

        #endregion
    }
}
