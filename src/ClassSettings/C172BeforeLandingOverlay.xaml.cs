/*
 * Drives a before-landing checklist overlay in which the bordered items in ChecklistPanel must be
 * stamped in order, by click, by the on-screen Skip button, or by Skip and Back commands arriving
 * through CommandBridge. Progress lives in instance sets and an index that every change copies
 * into static fields, so a later window in the same process restores it on load. Every stamp or
 * unstamp follows the same order: update the sets and index, change the item's visuals, then call
 * UpdateProgress, ApplyLockVisuals and PersistProgress. When all items are stamped, Next opens the
 * landing overlay, and Back returns to the climb and cruise overlay.
 */
using Newtonsoft.Json;
using RenneRia.ClassSettings;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;
using static RenneRia.VisualTreeSearch;

namespace RenneRia.ClassSettings
{
    public partial class C172BeforeLandingOverlay : Window
    {

        /// <summary>
        /// Counts stamped items and doubles as the position of the one item that may be stamped
        /// next; ApplyLockVisuals leaves items up to this index at full opacity.
        /// </summary>
        private int _currentIndex = 0;
        private readonly Window _callerWindow;
        private System.Windows.Forms.Screen _targetScreen;
        /// <summary>
        /// Tags of ChecklistPanel's Border children, in panel order, filled in Window_Loaded; empty
        /// until then, so commands arriving earlier find nothing to stamp.
        /// </summary>
        private List<string> _orderedTags = new List<string>();
        /// <summary>
        /// Stamped items carry a checkmark; active items show the green dot. A stamped item can be
        /// toggled inactive without losing its stamp.
        /// </summary>
        private readonly HashSet<string> _stampedItems = new HashSet<string>();
        private readonly HashSet<string> _activeItems = new HashSet<string>();

        // Session-level static storage of the checklist progress
        private static readonly HashSet<string> _savedStampedItems = new HashSet<string>();
        /// <summary>
        /// Static, so these outlive any one window and are shared by every instance in the process;
        /// only PersistProgress and Reset write them.
        /// </summary>
        private static readonly HashSet<string> _savedActiveItems = new HashSet<string>();
        private static int _savedCurrentIndex = 0;

        // colors
        private static readonly Color DotRed = Color.FromArgb(141, 220, 50, 50);
        private static readonly Color DotGreen = Color.FromArgb(187, 76, 175, 80);
        private static readonly Color BorderDefault = Color.FromArgb(20, 255, 255, 255);
        private static readonly Color BorderChecked = Color.FromArgb(64, 76, 175, 80);
        private static readonly Color BgDefault = Color.FromArgb(10, 255, 255, 255);
        private static readonly Color BgChecked = Color.FromArgb(18, 76, 175, 80);

        // item opacity
        private const double OpacityActive = 1.0;
        private const double OpacityLocked = 0.35;

        /// <summary>
        /// PositionOverlay runs right after InitializeComponent so the Width it reads is already
        /// set from the markup.
        /// </summary>
        public C172BeforeLandingOverlay()
        {
            InitializeComponent();
            PositionOverlay();
            _callerWindow = null;
            // Subscriptions to the static CommandBridge events are removed in OnClosed; without
            // that, a closed window would keep handling commands.
            CommandBridge.SkipPanelCheckBox += SkipPanelBox;
            CommandBridge.BackPanelCheckBox += BackPanelBox;
        }


        // Complete the next item, or move to the next panel once all are complete
        private void SkipPanelBox(string command)
        {
            if (command == "Skip")
            {
                // Dispatcher.Invoke runs the step on this window's thread, since it touches WPF
                // elements.
                Dispatcher.Invoke(() =>
                {
                    // If all items already stamped, this Skip acts as Next
                    if (_stampedItems.Count == _orderedTags.Count && _orderedTags.Count > 0)
                    {
                        NextButton_Click(null, null);
                        return;
                    }

                    // find next item not yet stamped
                    string tag = _orderedTags.FirstOrDefault(t => !_stampedItems.Contains(t));
                    if (tag == null) return;

                    Border border = GetBorder(tag);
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

        // Move back to the previous panel if nothing is stamped, otherwise step back one item
        private void BackPanelBox(string command)
        {
            if (command == "Back")
            {
                Dispatcher.Invoke(() =>
                {
                    // nothing stamped to undo, close and go back to screen
                    if (_stampedItems.Count == 0)
                    {
                        BackButton_Click(null, null);
                        return;
                    }

                    // find last stamped item
                    string tag = _orderedTags.LastOrDefault(t => _stampedItems.Contains(t));
                    if (tag == null) return;

                    Border border = GetBorder(tag);
                    if (border == null) return;

                    // unstamp it
                    _stampedItems.Remove(tag);
                    // Keeps _currentIndex equal to the stamped count, so the unstamped item
                    // becomes the current one again and ApplyLockVisuals dims the items after it.
                    _currentIndex--;

                    // hide checkmark
                    foreach (UIElement el in FindTaggedElements(border, "ChkCircle"))
                        el.Visibility = Visibility.Hidden;
                    foreach (UIElement el in FindTaggedElements(border, "ChkMark"))
                        el.Visibility = Visibility.Hidden;

                    // reset activation
                    SetActivation(border, tag, false);

                    UpdateProgress();
                    ApplyLockVisuals();
                    PersistProgress();
                });
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // Saving before unsubscribing and closing lets the next window restore from the static
            // copies.
            PersistProgress();
            CommandBridge.SkipPanelCheckBox -= SkipPanelBox;
            CommandBridge.BackPanelCheckBox -= BackPanelBox;
            base.OnClosed(e);
        }
        /// <summary>
        /// Puts the window in the top-right corner of its screen's working area, 14 DIPs in from
        /// the edges; for a working area whose right edge is 1920 and a width of 300, Left becomes
        /// 1920 - 300 - 14 = 1606.
        /// </summary>
        private void PositionOverlay()
        {
            if (_targetScreen == null)
                _targetScreen = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle);

            var wa = OverlayManager.WorkingAreaInDips(this, _targetScreen);
            const double margin = 14;

            double x = wa.Right - this.Width - margin;
            double y = wa.Top + margin;
            this.Left = x;
            this.Top = y;
        }

        /// <summary>
        /// Builds the tag order, copies the static progress into the instance sets, then reapplies
        /// checkmarks and dot colours. This happens in Loaded rather than the constructor so the
        /// template parts searched by FindTaggedElements and FindInVisualTree exist.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _targetScreen = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle);

            // Derive the tag list in checklist order
            _orderedTags = ChecklistPanel.Children.OfType<Border>()
                .Select(b => b.Tag?.ToString() ?? "")
                .Where(t => !string.IsNullOrEmpty(t))
                .ToList();

            // Restore from the static copies. OnClosed keeps them, so a new window opened after
            // this one closed carries on where it left off.
            _currentIndex = _savedCurrentIndex;

            // Restored stamps keep their saved active state, so an item toggled to red before
            // closing reopens red.
            foreach (string tag in _savedStampedItems)
                _stampedItems.Add(tag);
            foreach (string tag in _savedActiveItems)
                _activeItems.Add(tag);

            // Restore visual state for each previously stamped item
            foreach (string tag in _stampedItems)
            {
                Border border = GetBorder(tag);
                if (border == null) continue;
                ShowCheckmarkOverlay(border);
                SetActivation(border, tag, _activeItems.Contains(tag));
            }

            UpdateProgress();
            ApplyLockVisuals();

            // Show Skip button only if it has been enabled
            SkipBtn.Visibility = DaldatroProperties.PanelSkipEnabled
                ? Visibility.Visible : Visibility.Hidden;
            ((System.Windows.Media.Animation.Storyboard)FindResource("FadeIn")).Begin(this);
        }

        /// <summary>
        /// Copies the whole instance state into the static fields, replacing what was saved before.
        /// </summary>
        private void PersistProgress()
        {
            _savedCurrentIndex = _currentIndex;
            _savedStampedItems.Clear();
            foreach (string s in _stampedItems)
                _savedStampedItems.Add(s);
            _savedActiveItems.Clear();
            foreach (string s in _activeItems)
                _savedActiveItems.Add(s);
        }

        // is current is the next checklist tag you need to execute 
        private bool IsCurrentItem(string tag)
        {
            if (_currentIndex >= _orderedTags.Count) return false;
            return _orderedTags[_currentIndex] == tag;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Close go back to normal 
            this.Close();
        }

        /// <summary>
        /// Stamps every unstamped item in order, incrementing _currentIndex for each, and saves
        /// only once at the end. The button is shown only when DaldatroProperties.PanelSkipEnabled
        /// is true.
        /// </summary>
        private void SkipButton_Click(object sender, RoutedEventArgs e)
        {
            // stamp all remaining items
            foreach (string tag in _orderedTags.ToList())
            {
                if (_stampedItems.Contains(tag)) continue;

                Border border = GetBorder(tag);
                if (border == null) continue;

                _stampedItems.Add(tag);
                _currentIndex++;
                ShowCheckmarkOverlay(border);
                SetActivation(border, tag, true);
            }

            UpdateProgress();
            ApplyLockVisuals();
            PersistProgress();
        }

        /// <summary>
        /// A click on an unstamped item works only if it is the current item, so items cannot be
        /// stamped out of order. A click on a stamped item flips its dot between green and red
        /// without unstamping it.
        /// </summary>
        private void CheckItem_Click(object sender, MouseButtonEventArgs e)
        {
            Border border = sender as Border;
            if (border == null) return;

            string tag = border.Tag?.ToString();
            if (string.IsNullOrEmpty(tag)) return;

            // this will stamp in the item dot, only for the current item
            if (!_stampedItems.Contains(tag))
            {
                if (!IsCurrentItem(tag)) return;
                StampAndActivate(border, tag);
                return;
            }

            // already stamped items toggle their activation
            ToggleActivation(border, tag);
        }

        // stamp the item with checkmark and activate it
        private void StampAndActivate(Border border, string key)
        {
            _stampedItems.Add(key);
            _currentIndex++;

            // show full checkmark overlay and hide blink
            ShowCheckmarkOverlay(border);

            // ACTIVATE, embrace the stamp check item, this will let you know the checklist are complete and READY
            SetActivation(border, key, true);

            UpdateProgress();
            ApplyLockVisuals();
            PersistProgress();
        }

        // toggle activation the item after click its, self confirming
        // because if you failed to check then it will click no checkmark but dot red
        private void ToggleActivation(Border border, string key)
        {
            SetActivation(border, key, !_activeItems.Contains(key));
        }

        // This is for the status indicator either in GREEN or RED
        private void SetActivation(Border border, string key, bool on)
        {
            if (on) _activeItems.Add(key);
            else _activeItems.Remove(key);

            // update status dot inside this Border's visual tree
            Ellipse status = FindInVisualTree<Ellipse>(border);
            if (status != null)
            {
                status.Fill = new SolidColorBrush(
                    on ? DotGreen : DotRed);
            }

            // update border visuals
            border.Background = new SolidColorBrush(
                on ? BgChecked : BgDefault);
            border.BorderBrush = new SolidColorBrush(
                on ? BorderChecked : BorderDefault);
        }


        // Basically shows the checkmark image 
        private void ShowCheckmarkOverlay(Border checklistItem)
        {
            foreach (UIElement el in FindTaggedElements(checklistItem, "ChkCircle"))
                el.Visibility = Visibility.Visible;

            foreach (UIElement el in FindTaggedElements(checklistItem, "ChkMark"))
                el.Visibility = Visibility.Visible;

            foreach (UIElement el in FindTaggedElements(checklistItem, "BlinkText"))
                el.Visibility = Visibility.Hidden;
        }

        // Dim the items that are not reachable yet
        private void ApplyLockVisuals()
        {
            for (int i = 0; i < _orderedTags.Count; i++)
            {
                string tag = _orderedTags[i];
                Border border = GetBorder(tag);
                if (border == null) continue;

                border.Opacity = (i <= _currentIndex) ? OpacityActive : OpacityLocked;
            }
        }

        /// <summary>
        /// Returns the first Border whose tag matches, or null, which every caller skips over.
        /// </summary>
        private Border GetBorder(string tag)
        {
            return ChecklistPanel.Children.OfType<Border>()
                .FirstOrDefault(b => b.Tag?.ToString() == tag);
        }

        // The checklist progress bar and counter
        private void UpdateProgress()
        {
            int total = _orderedTags.Count > 0 ? _orderedTags.Count : 1;
            int done = _stampedItems.Count;
            double pct = (double)done / total;

            // The fill width scales with the parent Border's ActualWidth; if ProgressFill's parent
            // is not a Border, the width is left unchanged.
            var parent = ProgressFill.Parent as Border;
            if (parent != null)
                ProgressFill.Width = parent.ActualWidth * pct;

            if (pct >= 1.0)
                ProgressColor.Color = Color.FromRgb(76, 175, 80);
            else if (pct >= 0.5)
                ProgressColor.Color = Color.FromRgb(255, 183, 77);
            else
                ProgressColor.Color = Color.FromRgb(100, 181, 246);

            ProgressText.Text = $"{done} / {total}";

            SetNextButtonEnabled(done == total);
        }

        /// <summary>
        /// Sets IsEnabled and restyles the button's background, border and text together.
        /// </summary>
        private void SetNextButtonEnabled(bool enabled)
        {
            NextBtn.IsEnabled = enabled;

            if (enabled)
            {
                NextBtn.Background = new LinearGradientBrush(
                    Color.FromRgb(46, 125, 50), Color.FromRgb(27, 94, 32), 0);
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
        /// Clears both the instance and static progress, so later windows also start fresh. Each
        /// item's dot is made visible and red and its checkmark is hidden directly, rather than
        /// through SetActivation. The static copies are cleared here, so no PersistProgress call is
        /// needed.
        /// </summary>
        private void Reset()
        {
            _stampedItems.Clear();
            _activeItems.Clear();
            _currentIndex = 0;

            _savedStampedItems.Clear();
            _savedActiveItems.Clear();
            _savedCurrentIndex = 0;

            foreach (Border border in ChecklistPanel.Children.OfType<Border>())
            {
                string tag = border.Tag?.ToString();
                if (string.IsNullOrEmpty(tag)) continue;

                // restore red status dot
                Ellipse status = FindInVisualTree<Ellipse>(border);
                if (status != null)
                {
                    status.Visibility = Visibility.Visible;
                    status.Fill = new SolidColorBrush(DotRed);
                }
                foreach (UIElement el in FindTaggedElements(border, "ChkCircle"))
                    el.Visibility = Visibility.Hidden;
                foreach (UIElement el in FindTaggedElements(border, "ChkMark"))
                    el.Visibility = Visibility.Hidden;
                // there it in so the complete border item are no long green
                border.Background = new SolidColorBrush(BgDefault);
                border.BorderBrush = new SolidColorBrush(BorderDefault);
            }
            UpdateProgress();
            ApplyLockVisuals();
        }

        // Traverse all descendants
        private static IEnumerable<UIElement> FindTaggedElements(DependencyObject parent, string tag)
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is FrameworkElement fe && fe.Tag?.ToString() == tag)
                    yield return fe;

                foreach (UIElement result in FindTaggedElements(child, tag))
                    yield return result;
            }
        }

        /// <summary>
        /// When FlightChecklistIsOpen is 1 this only closes the window; otherwise it opens
        /// C172EnrouteClimbCruiseOverlay and then closes. With nothing stamped, a Back command ends
        /// up here.
        /// </summary>
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            if (RenneRia.Properties.Settings.Default.FlightChecklistIsOpen == 1)
            {
                this.Close();
                return;
            }
            var overlay = new C172EnrouteClimbCruiseOverlay();
            overlay.Show();
            this.Close();
        }

        /// <summary>
        /// When FlightChecklistIsOpen is 1 it asks for confirmation and closes only on OK;
        /// otherwise it opens C172NormalLandingOverlay and closes this window. A Skip command with
        /// every item stamped ends up here too, even though the button's IsEnabled flag is not
        /// checked.
        /// </summary>
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {

            if (RenneRia.Properties.Settings.Default.FlightChecklistIsOpen == 1)
            {

                if ((MessageBox.Show("Checklist is complete. Close this panel?", "Checklist Finished",
                                              MessageBoxButton.OKCancel, MessageBoxImage.Information)) == MessageBoxResult.OK)
                { this.Close(); }
                return;
            }
            var overlay = new C172NormalLandingOverlay();
            overlay.Show();
            this.Close();
        }
    }
}
