/*
 * Runs an ordered checklist window in which each row is a tagged Border in ChecklistPanel and rows
 * must be stamped one at a time in panel order. Mouse clicks, the Skip button and Skip/Back
 * commands from CommandBridge all change the same stamped and active sets and the current index.
 * After each change, UpdateProgress, ApplyLockVisuals and PersistProgress refresh the progress
 * bar, the row dimming and the saved copy of that state. The saved copy lives in static fields, so
 * a later instance restores it in Window_Loaded. Next stays disabled until every row is stamped,
 * and Back and Next either close the window or hand over to the neighbouring checklist window.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Controls;
using RenneRia.Properties;
using MessageBox = System.Windows.MessageBox;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Binding = System.Windows.Data.Binding;
using Button = System.Windows.Controls.Button;
using Color = System.Windows.Media.Color;
using DialogResult = System.Windows.Forms.DialogResult;
using Grid = System.Windows.Controls.Grid;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using ListBox = System.Windows.Controls.ListBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxResult = System.Windows.MessageBoxResult;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;
using Path = System.IO.Path;
using RoutedEventArgs = System.Windows.RoutedEventArgs;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;
using static RenneRia.VisualTreeSearch;

namespace RenneRia.ClassSettings;

public partial class C172EnrouteClimbCruiseOverlay : Window
{
    /// <summary>
    /// Rows at or before the current index are shown at full opacity, and rows after it are dimmed
    /// to 0.35.
    /// </summary>
    private const double OpacityActive = 1.0;
    private const double OpacityLocked = 0.35;
    /// <summary>
    /// Index into _orderedTags of the row that may be stamped next. Each stamp adds one and each
    /// unstamp subtracts one, so it reaches Count when every row is done.
    /// </summary>
    private int _currentIndex;

    // Static — shared across all windows so switching panels preserves state
    private static readonly Color DotRed = Color.FromArgb(0x8D, 0xDC, 0x32, 0x32);
    /// <summary>
    /// Red and green mark the dot of an inactive and an active row. Each Border/Bg pair gives a
    /// faint white default look and a translucent green active look.
    /// </summary>
    private static readonly Color DotGreen = Color.FromArgb(0xBB, 0x4C, 0xAF, 0x50);
    private static readonly Color BorderDefault = Color.FromArgb(0x14, 0xFF, 0xFF, 0xFF);
    private static readonly Color BorderChecked = Color.FromArgb(0x40, 0x4C, 0xAF, 0x50);
    private static readonly Color BgDefault = Color.FromArgb(0x0A, 0xFF, 0xFF, 0xFF);
    private static readonly Color BgChecked = Color.FromArgb(0x12, 0x4C, 0xAF, 0x50);

    private readonly System.Windows.Window _callerWindow;

    /// <summary>
    /// Tags of the rows in panel order. The list stays empty until Window_Loaded fills it.
    /// </summary>
    private List<string> _orderedTags = [];

    /// <summary>
    /// Stamped rows are checked off in sequence. Active rows are the ones drawn green, and clicking
    /// a stamped row toggles it in and out of this set.
    /// </summary>
    private readonly HashSet<string> _stampedItems = [];
    private readonly HashSet<string> _activeItems = [];

    // Restore state on reopen — static survives window close/reopen
    private static readonly HashSet<string> _savedStampedItems = [];
    private static readonly HashSet<string> _savedActiveItems = [];
    private static int _savedCurrentIndex;

    /// <summary>
    /// Screen the window is placed on. It is resolved on first use in PositionOverlay and set again
    /// in Window_Loaded.
    /// </summary>
    private System.Windows.Forms.Screen? _targetScreen;

    /// <summary>
    /// CommandBridge events are static, so the handlers added here hold this window. OnClosed
    /// removes them so a closed window stops reacting to commands.
    /// </summary>
    public C172EnrouteClimbCruiseOverlay()
    {
        InitializeComponent();
        PositionOverlay();
        Settings.Default.RollPitchCalSequence = 3;

        CommandBridge.SkipPanelCheckBox += SkipPanelBox;
        CommandBridge.BackPanelCheckBox += BackPanelBox;
    }

    /// <summary>
    /// Only the "Skip" command acts. Dispatcher.Invoke runs the work on the UI thread because it
    /// touches controls. If every row is stamped, the command works as Next. Otherwise it stamps
    /// and activates the first unstamped row in order. For example, with 5 rows and 2 stamped, the
    /// third row is stamped and progress shows 3 / 5.
    /// </summary>
    private void SkipPanelBox(string command)
    {
        if (command == "Skip")
        {
            Dispatcher.Invoke(() =>
            {
                var next = _orderedTags.FirstOrDefault(t => !_stampedItems.Contains(t));

                // The Count > 0 check stops an empty checklist from moving on to the next window.
                if (_stampedItems.Count == _orderedTags.Count && _orderedTags.Count > 0)
                {
                    NextButton_Click(null!, null!);
                }
                else
                {
                    if (next == null) return;
                    Border stampBorder = GetBorder(next);
                    if (stampBorder == null) return;
                    _stampedItems.Add(next);
                    _currentIndex++;
                    ShowCheckmarkOverlay(stampBorder);
                    // Activate immediately (no second click needed); user can toggle off later if wrong
                    SetActivation(stampBorder, next, true);
                    UpdateProgress();
                    ApplyLockVisuals();
                    PersistProgress();
                }
            });
        }
    }

    /// <summary>
    /// State is saved before the handlers are removed, so a reopened window sees the last stamps.
    /// </summary>
    protected override void OnClosed(EventArgs e)
    {
        PersistProgress();

        CommandBridge.SkipPanelCheckBox -= SkipPanelBox;
        CommandBridge.BackPanelCheckBox -= BackPanelBox;
        base.OnClosed(e);
    }

    /// <summary>
    /// A "Back" command unstamps the last stamped row in checklist order, sets it back to red and
    /// steps the index back. If nothing is stamped, it leaves the window through BackButton_Click
    /// instead.
    /// </summary>
    private void BackPanelBox(string command)
    {
        if (command == "Back") Dispatcher.Invoke(() =>
        {
            // Find the last stamped item in checklist order
            var previousItem = _orderedTags.LastOrDefault(t => _stampedItems.Contains(t));
            
            if (_stampedItems.Count == 0)
            {
                BackButton_Click(null!, null!);
            }
            else
            {
                if (previousItem == null) return;
                Border unstampBorder = GetBorder(previousItem);
                if (unstampBorder == null) return;
                _stampedItems.Remove(previousItem);
                _currentIndex--;
                
                // Hide checkmark overlay
                foreach (var stamp in FindTaggedElements(unstampBorder, "ChkCircle"))
                    stamp.Visibility = Visibility.Collapsed;
                foreach (var check in FindTaggedElements(unstampBorder, "ChkMark"))
                    check.Visibility = Visibility.Collapsed;
                
                // Reset to red (not active)
                SetActivation(unstampBorder, previousItem, false);
                UpdateProgress();
                ApplyLockVisuals();
                PersistProgress();
            }
            });
    }

    /// <summary>
    /// Places the window at the top-right of the screen's work area with a 14 DIP margin. For
    /// example, with a work area right edge of 1920 and a Width of 400, Left = 1920 - 400 - 14 =
    /// 1506.
    /// </summary>
    private void PositionOverlay()
    {
        _targetScreen ??= System.Windows.Forms.Screen.FromHandle(
            new System.Windows.Interop.WindowInteropHelper(this).Handle);
        var workArea = OverlayManager.WorkingAreaInDips(this, _targetScreen);
        double margin = 14;
        double x = workArea.Right - Width - margin;
        double y = workArea.Top + margin;
        Left = x;
        Top = y;
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        // Re-resolve the screen once the window handle exists
        _targetScreen = System.Windows.Forms.Screen.FromHandle(
            new System.Windows.Interop.WindowInteropHelper(this).Handle);

        // Only Borders with a non-empty Tag count as rows, and their order follows the panel's
        // children.
        _orderedTags = ChecklistPanel.Children.OfType<Border>()
            .Select(b => b.Tag?.ToString() ?? "")
            .Where(t => !string.IsNullOrEmpty(t)).ToList();

        // Restore state from previous open
        _currentIndex = _savedCurrentIndex;
        foreach (var tag in _savedStampedItems) _stampedItems.Add(tag);
        foreach (var tag in _savedActiveItems) _activeItems.Add(tag);

        // Show overlays for restored stamped items
        foreach (var tag in _stampedItems)
        {
            var border = GetBorder(tag);
            if (border != null)
            {
                ShowCheckmarkOverlay(border);
                SetActivation(border, tag, _activeItems.Contains(tag));
            }
        }

        UpdateProgress();
        ApplyLockVisuals();
        // The Skip button appears only when DaldatroProperties.PanelSkipEnabled is set.
        SkipBtn.Visibility = DaldatroProperties.PanelSkipEnabled
            ? Visibility.Visible
            : Visibility.Collapsed;
        ((Storyboard)FindResource("FadeIn")).Begin(this);
    }

    //Save checklist state to static fields — survives close/reopen
    private void PersistProgress()
    {
        // The static sets are readonly, so they are cleared and refilled rather than replaced.
        _savedCurrentIndex = _currentIndex;
        _savedStampedItems.Clear();
        foreach (var tag in _stampedItems) _savedStampedItems.Add(tag);
        _savedActiveItems.Clear();
        foreach (var tag in _activeItems) _savedActiveItems.Add(tag);
    }

    /// <summary>
    /// Once the index reaches the row count, no row is current, so a click can no longer stamp
    /// anything.
    /// </summary>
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
        Close();
    }

    /// <summary>
    /// Stamps every remaining row in one pass and marks each one active. For example, with 8 rows
    /// and 3 stamped, 5 more are stamped, the index rises by 5 and Next becomes enabled.
    /// </summary>
    private void SkipButton_Click(object sender, RoutedEventArgs e)
    {
        // Skip = stamp all remaining items
        foreach (var tag in _orderedTags.ToList())
        {
            if (_stampedItems.Contains(tag)) continue;
            Border? border = GetBorder(tag);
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

    private void CheckItem_Click(object sender, MouseButtonEventArgs e)
    {
        // An unstamped row can be stamped only when it is the current row, so clicks out of order
        // do nothing. A stamped row toggles between active and not active.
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
    /// Stamps the row, moves to the next one and refreshes progress, dimming and saved state in
    /// that order.
    /// </summary>
    private void StampAndActivate(Border border, string key)
    {
        _stampedItems.Add(key);
        _currentIndex++;
        ShowCheckmarkOverlay(border);
        SetActivation(border, key, true);
        UpdateProgress();
        ApplyLockVisuals();
        PersistProgress(); // Save state immediately
    }

    private void ToggleActivation(Border border, string key)
    {
        SetActivation(border, key, !_activeItems.Contains(key));
    }

    /// <summary>
    /// The set and the visuals are updated together so the green look always matches _activeItems.
    /// The dot is the first Ellipse found under the row.
    /// </summary>
    private void SetActivation(Border border, string key, bool on)
    {
        if (on) _activeItems.Add(key); else _activeItems.Remove(key);

        var dot = FindInVisualTree<Ellipse>(border);
        if (dot != null)
            dot.Fill = new SolidColorBrush(on ? DotGreen : DotRed);

        border.Background = new SolidColorBrush(on ? BgChecked : BgDefault);
        border.BorderBrush = new SolidColorBrush(on ? BorderChecked : BorderDefault);
    }

    /// <summary>
    /// Shows the elements tagged ChkCircle and ChkMark and hides the ones tagged BlinkText inside
    /// the row.
    /// </summary>
    private void ShowCheckmarkOverlay(Border checklistItem)
    {
        foreach (var stamp in FindTaggedElements(checklistItem, "ChkCircle"))
            stamp.Visibility = Visibility.Visible;
        foreach (var check in FindTaggedElements(checklistItem, "ChkMark"))
            check.Visibility = Visibility.Visible;
        foreach (var hide in FindTaggedElements(checklistItem, "BlinkText"))
            hide.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// For example, with the index at 2, rows 0 to 2 are fully opaque and rows 3 onward are dimmed.
    /// The current row stays readable while later rows look locked.
    /// </summary>
    private void ApplyLockVisuals()
    {
        // Everything past currentIndex is dimmed
        for (int i = 0; i < _orderedTags.Count; i++)
        {
            var tag = _orderedTags[i];
            var border = GetBorder(tag);
            if (border == null) continue;
            border.Opacity = i <= _currentIndex ? OpacityActive : OpacityLocked;
        }
    }

    /// <summary>
    /// Returns the first row whose Tag matches, or null if none matches, so callers test the
    /// result.
    /// </summary>
    private Border GetBorder(string tag) =>
        ChecklistPanel.Children.OfType<Border>().FirstOrDefault(b => b.Tag?.ToString() == tag)!;

    /// <summary>
    /// Progress comes from the stamped count. With 8 rows, 3 stamped gives 0.375, a blue bar 37.5%
    /// of the track's ActualWidth. 4 stamped gives 0.5 and amber, and 8 gives 1.0 and green. An
    /// empty list uses a total of 1 to avoid dividing by zero, so it shows 0 / 1 and Next stays
    /// disabled.
    /// </summary>
    private void UpdateProgress()
    {
        // Use StampedItems.Count instead of CurrentIndex for correct progress during backward/skip
        int stampedCount = _stampedItems.Count;
        int total = _orderedTags.Count > 0 ? _orderedTags.Count : 1;
        var pct = stampedCount / (double)total;
        if (ProgressFill.Parent is Border track)
            ProgressFill.Width = track.ActualWidth * pct;

        Color color;
        if (pct >= 1.0) color = Color.FromRgb(0x4C, 0xAF, 0x50);
        else if (pct >= 0.5) color = Color.FromRgb(0xFF, 0xB7, 0x4D);
        else color = Color.FromRgb(0x64, 0xB5, 0xF6);
        ProgressColor.Color = color;

        ProgressText.Text = $"{stampedCount} / {total}";

        // Only Next is locked until all items are stamped — Reset/Back always work
        bool allDone = stampedCount == total;
        SetNextButtonEnabled(allDone);
    }

    /// <summary>
    /// The enabled button gets a green gradient and white text. The disabled one gets faint
    /// translucent white fills and text.
    /// </summary>
    private void SetNextButtonEnabled(bool enabled)
    {
        NextBtn.IsEnabled = enabled;
        if (enabled)
        {
            NextBtn.Background = new LinearGradientBrush(
                Color.FromRgb(0x2E, 0x7D, 0x32), Color.FromRgb(0x1B, 0x5E, 0x20), 0);
            NextBtn.BorderBrush = new SolidColorBrush(Color.FromArgb(0, 0xFF, 0xFF, 0xFF));
            NextBtn.Foreground = new SolidColorBrush(Colors.White);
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
    /// Clears both the instance state and the static saved state, so a reopened window also starts
    /// blank. Every row goes back to a visible red dot with no checkmark, and with the index at 0
    /// only the first row is undimmed.
    /// </summary>
    private void Reset()
    {
        _stampedItems.Clear();
        _activeItems.Clear();
        _currentIndex = 0;
        _savedStampedItems.Clear();
        _savedActiveItems.Clear();
        _savedCurrentIndex = 0;

        foreach (var border in ChecklistPanel.Children.OfType<Border>())
        {
            var tag = border.Tag?.ToString();
            if (string.IsNullOrEmpty(tag)) continue;

            var dot = FindInVisualTree<Ellipse>(border);
            if (dot != null) { dot.Visibility = Visibility.Visible; dot.Fill = new SolidColorBrush(DotRed); }

            foreach (var stamp in FindTaggedElements(border, "ChkCircle")) stamp.Visibility = Visibility.Collapsed;
            foreach (var check in FindTaggedElements(border, "ChkMark")) check.Visibility = Visibility.Collapsed;

            border.Background = new SolidColorBrush(BgDefault);
            border.BorderBrush = new SolidColorBrush(BorderDefault);
        }

        UpdateProgress();
        ApplyLockVisuals();
    }

    /// <summary>
    /// Walks the visual tree depth-first and lazily, comparing each element's Tag by ToString. It
    /// keeps descending below a match, so nested matches are returned too.
    /// </summary>
    private static IEnumerable<UIElement> FindTaggedElements(DependencyObject parent, string tag)
    {
        int count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
        for (int i = 0; i < count; i++)
        {
            var child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
            if (child is FrameworkElement fe && fe.Tag?.ToString() == tag) yield return fe;
            foreach (var result in FindTaggedElements(child, tag)) yield return result;
        }
    }

    //Go BACK one checklist panel
    private void BackButton_Click(object sender, RoutedEventArgs e)
    {

        //From the Flight Checklist Open On Demand
        if (Settings.Default.FlightChecklistIsOpen == 1)
        {
            //If Open on Demand, from the Flight Checklist Panel, then just close the overlay
            Close();
        }
        else
        {
            // When the checklist is not opened on demand, Back opens the previous checklist window
            // and then closes this one.
            C172NormalTakeoffOverlay backChecklist = new();
            backChecklist.Show();
            Close();
        }
    }

    private void NextButton_Click(object sender, RoutedEventArgs e)
    {
        //From the Flight Checklist Open On Demand; NOT TO BE CONFUSED WITH Flight Advisor
        if (RenneRia.Properties.Settings.Default.FlightChecklistIsOpen == 1)
        {
            // In on-demand mode the window closes only on OK. Otherwise Next opens the
            // before-landing checklist and closes this one.
            var result = MessageBox.Show("Checklist is complete. Close this panel?", "Checklist Finished", MessageBoxButton.OKCancel, MessageBoxImage.Information);
            if (result == MessageBoxResult.OK)
            {
                Close();
            }
            // If Cancel is pressed, do nothing (stay open)
        }
        else
        {
            C172BeforeLandingOverlay beforeLandingChecklist = new();
            beforeLandingChecklist.Show();
            Close();
        }
    }
    }
