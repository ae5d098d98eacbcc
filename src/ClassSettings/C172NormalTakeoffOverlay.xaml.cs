/*
 * Runs an ordered checklist window in which Border items, keyed by their Tag, are checked off one
 * at a time in panel order. Each checked item can then be switched between an active (green) and
 * inactive (red) state. Three pieces of state are kept: the set of checked tags, the set of active
 * tags, and an index to the next item that may be checked. They are copied into static fields so
 * that a later instance of the window restores them. Clicks, the Skip button and the "Skip"/"Back"
 * commands from CommandBridge all end by calling UpdateProgress, ApplyLockVisuals and
 * PersistProgress. Checking "Elevator Nosewheel TO" opens the yoke calibration overlay, and
 * Next/Back move to other checklist windows.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using RenneRia.Properties;
using Brush = System.Windows.Media.Brush;
using Color = System.Windows.Media.Color;
using MessageBox = System.Windows.MessageBox;
using Screen = System.Windows.Forms.Screen;
using Shapes = System.Windows.Shapes;
using static RenneRia.VisualTreeSearch;

namespace RenneRia.ClassSettings
{
    public partial class C172NormalTakeoffOverlay
    {
        /// <summary>
        /// The first argument to FromArgb is alpha, so every item colour here is translucent and
        /// blends with the background behind the item.
        /// </summary>
        static readonly Color DotRed       = Color.FromArgb(0x8D, 0xDC, 0x32, 0x32);
        static readonly Color DotGreen     = Color.FromArgb(0xBB, 0x4C, 0xAF, 0x50);
        static readonly Color BorderDefault = Color.FromArgb(0x14, 0xFF, 0xFF, 0xFF);
        static readonly Color BorderChecked = Color.FromArgb(0x40, 0x4C, 0xAF, 0x50);
        static readonly Color BgDefault     = Color.FromArgb(0x0A, 0xFF, 0xFF, 0xFF);
        static readonly Color BgChecked     = Color.FromArgb(0x12, 0x4C, 0xAF, 0x50);

        /// <summary>
        /// Opacity for items at or before _currentIndex versus items after it (see
        /// ApplyLockVisuals).
        /// </summary>
        const double OpacityActive = 1.0;
        const double OpacityLocked = 0.35;

        /// <summary>
        /// Tags of the panel's Border children in panel order, filled in Window_Loaded;
        /// _currentIndex points into this list at the next item that may be checked, and goes up or
        /// down by one with each check or undo.
        /// </summary>
        List<string>   _orderedTags  = new();
        int            _currentIndex = 0;
        Screen         _targetScreen;

        /// <summary>
        /// Stamped means checked off; active is a subset of stamped whose dot is green, and
        /// clicking a stamped item toggles it in or out of _activeItems.
        /// </summary>
        readonly HashSet<string> _stampedItems = new();
        readonly HashSet<string> _activeItems  = new();

        /// <summary>
        /// Shared by all instances of this window: PersistProgress writes them, Window_Loaded reads
        /// them back, and Reset clears them.
        /// </summary>
        static readonly HashSet<string> _savedStampedItems = new();
        static readonly HashSet<string> _savedActiveItems  = new();
        static int _savedCurrentIndex = 0;

        public C172NormalTakeoffOverlay()
        {
            InitializeComponent();
            PositionOverlay();

            // These handlers are removed in OnClosed; if they stayed attached, a closed window
            // would keep reacting to bridge commands.
            CommandBridge.SkipPanelCheckBox += SkipPanelBox;
            CommandBridge.BackPanelCheckBox += BackPanelBox;
        }

        void OpenYokeOverlay()
        {
            OverlayManager.ShowWindow<YokeFlightCalibrationOverlay>();
        }

        public void OnYokeCalibrationComplete()
        {
            Show();
        }

        /// <summary>
        /// Acts only on the "Skip" command; Dispatcher.Invoke runs the body on the window's UI
        /// thread, so the bridge may raise the event from any thread.
        /// </summary>
        void SkipPanelBox(string command)
        {
            if (command != "Skip") return;

            Dispatcher.Invoke(() =>
            {
                // Once every item is checked, Skip behaves like Next; the Count > 0 test stops 0
                // == 0 from triggering navigation before any tags are loaded.
                if (_stampedItems.Count == _orderedTags.Count && _orderedTags.Count > 0)
                {
                    NextButton_Click(null, null);
                    return;
                }

                // Checks the first unchecked item in panel order, e.g. with 5 tags and 2 checked
                // it checks the third and moves _currentIndex from 2 to 3.
                var nextUnstampedTag = _orderedTags.FirstOrDefault(t => !_stampedItems.Contains(t));
                if (nextUnstampedTag is null) return;

                var border = GetBorder(nextUnstampedTag);
                if (border is null) return;

                _stampedItems.Add(nextUnstampedTag);
                _currentIndex++;
                ShowCheckmarkOverlay(border);
                SetActivation(border, nextUnstampedTag, true);
                UpdateProgress();
                ApplyLockVisuals();
                PersistProgress();

                if (nextUnstampedTag == "Elevator Nosewheel TO")
                    OpenYokeOverlay();
            });
        }

        /// <summary>
        /// Undoes the most recent check in panel order; with nothing checked, Back navigates to the
        /// previous panel instead.
        /// </summary>
        void BackPanelBox(string command)
        {
            if (command != "Back") return;

            Dispatcher.Invoke(() =>
            {
                if (_stampedItems.Count == 0)
                {
                    BackButton_Click(null, null);
                    return;
                }

                var lastStampedTag = _orderedTags.LastOrDefault(t => _stampedItems.Contains(t));
                if (lastStampedTag is null) return;

                var border = GetBorder(lastStampedTag);
                if (border is null) return;

                _stampedItems.Remove(lastStampedTag);
                _currentIndex--;

                // Hides the check circle and mark that ShowCheckmarkOverlay made visible, then
                // turns the item's dot red.
                foreach (var el in FindTaggedElements(border, "ChkCircle"))
                    el.Visibility = Visibility.Collapsed;

                foreach (var el in FindTaggedElements(border, "ChkMark"))
                    el.Visibility = Visibility.Collapsed;

                SetActivation(border, lastStampedTag, false);
                UpdateProgress();
                ApplyLockVisuals();
                PersistProgress();
            });
        }

        /// <summary>
        /// Closing keeps the static saved state, so a later window of this panel restores it.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            // Saved before unsubscribing, so the next window of this panel reopens with the
            // current progress.
            PersistProgress();
            CommandBridge.SkipPanelCheckBox -= SkipPanelBox;
            CommandBridge.BackPanelCheckBox -= BackPanelBox;
            base.OnClosed(e);
        }

        /// <summary>
        /// Puts the window in the top-right corner of the working area, 14 units in from both
        /// edges; e.g. a right edge of 1920 and Width 400 give Left = 1506.
        /// </summary>
        void PositionOverlay()
        {
            // ??= leaves an already chosen screen in place.
            _targetScreen ??= Screen.FromHandle(new WindowInteropHelper(this).Handle);
            var workArea = OverlayManager.WorkingAreaInDips(this, _targetScreen);
            const double margin = 14;
            double left = workArea.Right - Width - margin;
            double top  = workArea.Top + margin;
            Left = left;
            Top  = top;
        }

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _targetScreen = Screen.FromHandle(new WindowInteropHelper(this).Handle);

            // Borders whose Tag is null or empty are left out, so they are never locked, counted
            // or skippable.
            _orderedTags = ChecklistPanel.Children.OfType<Border>()
                .Select(b => b.Tag?.ToString() ?? "")
                .Where(t => !string.IsNullOrEmpty(t))
                .ToList();

            _currentIndex = _savedCurrentIndex;

            foreach (var tag in _savedStampedItems)
                _stampedItems.Add(tag);

            foreach (var tag in _savedActiveItems)
                _activeItems.Add(tag);

            // Restores visuals for saved tags; a tag with no matching Border is skipped, and a
            // checked item that was inactive keeps its red dot.
            foreach (var tag in _stampedItems)
            {
                var border = GetBorder(tag);
                if (border is null) continue;
                ShowCheckmarkOverlay(border);
                SetActivation(border, tag, _activeItems.Contains(tag));
            }

            UpdateProgress();
            ApplyLockVisuals();
            SkipBtn.Visibility = DaldatroProperties.PanelSkipEnabled ? Visibility.Visible : Visibility.Collapsed;
            ((Storyboard)FindResource("FadeIn")).Begin(this);
        }

        /// <summary>
        /// The saved sets are cleared first, so tags removed by Back or Reset do not linger in
        /// them.
        /// </summary>
        void PersistProgress()
        {
            _savedCurrentIndex = _currentIndex;

            _savedStampedItems.Clear();
            foreach (var tag in _stampedItems)
                _savedStampedItems.Add(tag);

            _savedActiveItems.Clear();
            foreach (var tag in _activeItems)
                _savedActiveItems.Add(tag);
        }

        /// <summary>
        /// Only the item at _currentIndex may be checked by a click; once the index reaches the tag
        /// count, this returns false for every tag.
        /// </summary>
        bool IsCurrentItem(string tag) =>
            _currentIndex < _orderedTags.Count && _orderedTags[_currentIndex] == tag;

        void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) => DragMove();
        void CloseButton_Click(object sender, RoutedEventArgs e) => Close();

        /// <summary>
        /// Checks every unchecked item in order; the yoke overlay opens at most once, and only
        /// after progress, locks and saved state are updated.
        /// </summary>
        void SkipButton_Click(object sender, RoutedEventArgs e)
        {
            var unstampedTags = _orderedTags.ToList();
            bool opennedYokeFlightCalibrationOverlay = false;

            foreach (var tag in unstampedTags)
            {
                if (_stampedItems.Contains(tag)) continue;

                var border = GetBorder(tag);
                if (border is null) continue;

                _stampedItems.Add(tag);
                _currentIndex++;
                ShowCheckmarkOverlay(border);
                SetActivation(border, tag, true);
                if (tag == "Elevator Nosewheel TO")
                {
                    opennedYokeFlightCalibrationOverlay = true;
                }
            }

            UpdateProgress();
            ApplyLockVisuals();
            PersistProgress();

            if (opennedYokeFlightCalibrationOverlay) OpenYokeOverlay();
        }

        /// <summary>
        /// A click on an unchecked item checks it only if it is the current item; a click on a
        /// checked item toggles its active state instead.
        /// </summary>
        void CheckItem_Click(object sender, MouseButtonEventArgs e)
        {
            if (sender is not Border border) return;
            var key = border.Tag?.ToString();
            if (string.IsNullOrEmpty(key)) return;

            if (!_stampedItems.Contains(key))
            {
                if (!IsCurrentItem(key)) return;
                StampAndActivate(border, key);
            }
            else
            {
                ToggleActivation(border, key);
            }
        }

        void StampAndActivate(Border border, string key)
        {
            _stampedItems.Add(key);
            _currentIndex++;
            ShowCheckmarkOverlay(border);
            SetActivation(border, key, true);
            UpdateProgress();
            ApplyLockVisuals();
            PersistProgress();

            if (key == "Elevator Nosewheel TO")
                OpenYokeOverlay();
        }

        void ToggleActivation(Border border, string key) =>
            SetActivation(border, key, !_activeItems.Contains(key));

        /// <summary>
        /// Updates _activeItems and then the visuals; the first Ellipse found inside the Border is
        /// used as the item's dot.
        /// </summary>
        void SetActivation(Border border, string key, bool on)
        {
            if (on) _activeItems.Add(key);
            else    _activeItems.Remove(key);

            var dot = FindInVisualTree<Shapes.Ellipse>(border);
            if (dot is not null)
                dot.Fill = new SolidColorBrush(on ? DotGreen : DotRed);

            border.Background   = new SolidColorBrush(on ? BgChecked     : BgDefault);
            border.BorderBrush  = new SolidColorBrush(on ? BorderChecked  : BorderDefault);
        }

        /// <summary>
        /// Shows the check circle and mark and hides any BlinkText element in the item.
        /// </summary>
        void ShowCheckmarkOverlay(Border checklistItem)
        {
            foreach (var el in FindTaggedElements(checklistItem, "ChkCircle"))
                el.Visibility = Visibility.Visible;

            foreach (var el in FindTaggedElements(checklistItem, "ChkMark"))
                el.Visibility = Visibility.Visible;

            foreach (var el in FindTaggedElements(checklistItem, "BlinkText"))
                el.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Items up to and including _currentIndex get full opacity, so the next item to check
        /// looks unlocked; e.g. index 2 leaves items 0–2 at 1.0 and the rest at 0.35.
        /// </summary>
        void ApplyLockVisuals()
        {
            for (int i = 0; i < _orderedTags.Count; i++)
            {
                var tag    = _orderedTags[i];
                var border = GetBorder(tag);
                if (border is null) continue;
                border.Opacity = i <= _currentIndex ? OpacityActive : OpacityLocked;
            }
        }

        Border GetBorder(string tag)
        {
            return ChecklistPanel.Children.OfType<Border>()
                .FirstOrDefault(b => b.Tag?.ToString() == tag);
        }

        /// <summary>
        /// A total of 1 is used when there are no tags, to avoid dividing by zero; that shows "0 /
        /// 1" and keeps Next disabled.
        /// </summary>
        void UpdateProgress()
        {
            int total   = _orderedTags.Count > 0 ? _orderedTags.Count : 1;
            int done    = _stampedItems.Count;
            double pct  = (double)done / total;

            // The fill width is a fraction of the track's ActualWidth, which is 0 before layout,
            // so an early call draws an empty bar.
            if (ProgressFill.Parent is Border trackBorder)
                ProgressFill.Width = trackBorder.ActualWidth * pct;

            Color fillColor;
            // Three bands by fraction done: below 0.5, from 0.5, and complete; e.g. 3 of 6 gives
            // 0.5 and takes the middle colour.
            if (pct >= 1.0) fillColor = Color.FromRgb(0x4C, 0xAF, 0x50);
            else if (pct >= 0.50) fillColor = Color.FromRgb(0xFF, 0xB7, 0x4D);
            else fillColor = Color.FromRgb(0x64, 0xB5, 0xF6);

            ProgressColor.Color = fillColor;
            ProgressText.Text    = $"{done} / {total}";
            SetNextButtonEnabled(done == total);
        }

        /// <summary>
        /// UpdateProgress enables Next only when every item is checked; the brushes here restyle
        /// the button to match.
        /// </summary>
        void SetNextButtonEnabled(bool enabled)
        {
            NextBtn.IsEnabled = enabled;

            if (enabled)
            {
                NextBtn.Background   = new LinearGradientBrush(
                    Color.FromRgb(0x2E, 0x7D, 0x32), Color.FromRgb(0x1B, 0x5E, 0x20), 0);
                NextBtn.BorderBrush  = new SolidColorBrush(Color.FromArgb(0x00, 0xFF, 0xFF, 0xFF));
                NextBtn.Foreground   = new SolidColorBrush(Color.FromRgb(0xFF, 0xFF, 0xFF));
            }
            else
            {
                NextBtn.Background   = new SolidColorBrush(Color.FromArgb(0x14, 0xFF, 0xFF, 0xFF));
                NextBtn.BorderBrush  = new SolidColorBrush(Color.FromArgb(0x1A, 0xFF, 0xFF, 0xFF));
                NextBtn.Foreground   = new SolidColorBrush(Color.FromArgb(0x40, 0xFF, 0xFF, 0xFF));
            }
        }

        void ResetButton_Click(object sender, RoutedEventArgs e) => Reset();

        /// <summary>
        /// Clears the live state and the saved static state together, so PersistProgress is not
        /// needed afterwards; every Border is reset, including Borders without tags.
        /// </summary>
        void Reset()
        {
            _stampedItems.Clear();
            _activeItems.Clear();
            _currentIndex = 0;
            _savedStampedItems.Clear();
            _savedActiveItems.Clear();
            _savedCurrentIndex = 0;

            foreach (var border in ChecklistPanel.Children.OfType<Border>())
            {
                var dot = FindInVisualTree<Shapes.Ellipse>(border);
                if (dot is not null)
                {
                    dot.Visibility = Visibility.Visible;
                    dot.Fill = new SolidColorBrush(DotRed);
                }

                foreach (var el in FindTaggedElements(border, "ChkCircle"))
                    el.Visibility = Visibility.Collapsed;

                foreach (var el in FindTaggedElements(border, "ChkMark"))
                    el.Visibility = Visibility.Collapsed;

                border.Background  = new SolidColorBrush(BgDefault);
                border.BorderBrush = new SolidColorBrush(BorderDefault);
            }

            UpdateProgress();
            ApplyLockVisuals();
        }

        /// <summary>
        /// Depth-first walk of the visual tree that lazily yields every descendant whose Tag
        /// matches, including elements nested inside other matches.
        /// </summary>
        static IEnumerable<UIElement> FindTaggedElements(DependencyObject parent, string tag)
        {
            var count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);

            for (int i = 0; i < count; i++)
            {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
                if (child is FrameworkElement fe && fe.Tag?.ToString() == tag)
                    yield return fe;

                foreach (var found in FindTaggedElements(child, tag))
                    yield return found;
            }
        }
        
        
        /// <summary>
        /// When the setting equals 1 the window simply closes; otherwise the before-takeoff window
        /// opens first and then this one closes.
        /// </summary>
        void BackButton_Click(object sender, RoutedEventArgs e)
        {
            if (Settings.Default.FlightChecklistIsOpen == 1)
            {
                Close();
                return;
            }
            
            new C172BeforeTakeoffOverlay().Show();
            Close();
        }

        /// <summary>
        /// When the setting equals 1 the user is asked whether to close; otherwise the en-route
        /// climb/cruise window opens and this one closes.
        /// </summary>
        void NextButton_Click(object sender, RoutedEventArgs e)
        {
            if (Settings.Default.FlightChecklistIsOpen == 1)
            {
                var result = MessageBox.Show(
                    "Checklist is complete. Close this panel?",
                    "Checklist Finished",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Information);
 
                if (result == MessageBoxResult.Yes)
                    Close();
                return;
            }

            new C172EnrouteClimbCruiseOverlay().Show();
            Close();
        }
    }
}
