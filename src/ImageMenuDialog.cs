/*
 * Builds and shows a borderless modal menu entirely in code, then reports which of four actions
 * the user picked. Show assembles a header with a title and a close button above a column of
 * clickable rows, and MakeItem builds each row from an icon, title, subtitle and callback. Each
 * callback, like the close button, writes a captured local result and then closes the window.
 * ShowDialog blocks until that close, so Show can return whatever value the callback stored. The
 * static colors are the palette both methods draw from.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace RenneRia
{
    public static class ImageMenuDialog
    {
        /// <summary>
        /// Result of Show. None comes back when the window closes without a menu row being picked,
        /// including through the close button.
        /// </summary>
        public enum Choice { Logs, Updates, TOC, FlightProcedure, None }

        /// <summary>
        /// The palette is parsed once from hex strings. Brushes are built from these colors per
        /// element, so each control gets its own brush instance.
        /// </summary>
        private static readonly Color BgDeep      = (Color)ColorConverter.ConvertFromString("#12121E");
        private static readonly Color BgCard      = (Color)ColorConverter.ConvertFromString("#1E1E30");
        private static readonly Color BgItem      = (Color)ColorConverter.ConvertFromString("#16162A");
        private static readonly Color BgItemHov   = (Color)ColorConverter.ConvertFromString("#242440");
        private static readonly Color BorderCol   = (Color)ColorConverter.ConvertFromString("#2E2E48");
        private static readonly Color Accent      = (Color)ColorConverter.ConvertFromString("#E8650A");
        private static readonly Color TextPri     = (Color)ColorConverter.ConvertFromString("#E8E8F0");
        private static readonly Color TextMuted   = (Color)ColorConverter.ConvertFromString("#7878A0");

        /// <summary>
        /// Builds a fresh window on every call, so no state carries over between calls. The owner
        /// is passed straight to Owner and may be null.
        /// </summary>
        public static Choice Show(Window? owner = null)
        {
            // Captured by every click lambda below. Only a menu row changes it from None before
            // the window closes.
            var result = Choice.None;
            // Width is fixed at 360 while height follows the content. With no title bar, the
            // header row below stands in for one. WPF allows AllowsTransparency only together with
            // WindowStyle.None, which is what lets the rounded clip show through.
            var dialog = new Window
            {
                Width = 360, SizeToContent = SizeToContent.Height,
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                Background = new SolidColorBrush(BgCard),
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = owner, ResizeMode = ResizeMode.NoResize
            };
            // Rounds the corners with an 8-unit radius on a fixed 360 by 340 rectangle. Anything
            // drawn below 340 units falls outside this clip and is not shown.
            dialog.Clip = new RectangleGeometry(new Rect(0, 0, 360, 340), 8, 8);
            // With no title bar, a left press anywhere on the window starts a drag of the whole
            // window.
            dialog.MouseLeftButtonDown += (s, e) => { if (e.ChangedButton == MouseButton.Left) dialog.DragMove(); };

            var mainGrid = new Grid();
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // ── Header ──
            var header = new Border
            {
                Background      = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#16162A")),
                BorderBrush     = new SolidColorBrush(BorderCol),
                BorderThickness = new Thickness(0, 0, 0, 1),
                Padding         = new Thickness(12, 8, 12, 8)
            };
            Grid.SetRow(header, 0);

            // The star column holds the title and takes the spare width. The auto column keeps the
            // close button at its own 18-unit size against the right edge.
            var headerGrid = new Grid();
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition());
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var titlePanel = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            var dot = new Border { Width = 12, Height = 12, CornerRadius = new CornerRadius(6),
                                   BorderBrush = new SolidColorBrush(Accent), BorderThickness = new Thickness(1.5),
                                   Margin = new Thickness(0, 0, 8, 0) };
            var titleText = new TextBlock
            {
                Text = "DALDATRO", Foreground = new SolidColorBrush(TextMuted),
                FontSize = 11, FontWeight = FontWeights.Medium, VerticalAlignment = VerticalAlignment.Center
            };
            titlePanel.Children.Add(dot);
            titlePanel.Children.Add(titleText);
            Grid.SetColumn(titlePanel, 0);

            var closeBtn = new Border
            {
                Width = 18, Height = 18, CornerRadius = new CornerRadius(3),
                Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#C0392B")),
                Cursor = Cursors.Hand, VerticalAlignment = VerticalAlignment.Center
            };
            var closeX = new TextBlock
            {
                Text = "✕", Foreground = Brushes.White, FontSize = 10,
                HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center
            };
            closeBtn.Child = closeX;
            // Acts on mouse press rather than release. It sets result to None before closing, so
            // the dialog reports no choice.
            closeBtn.MouseLeftButtonDown += (s, ev) => { result = Choice.None; dialog.Close(); };
            Grid.SetColumn(closeBtn, 1);

            headerGrid.Children.Add(titlePanel);
            headerGrid.Children.Add(closeBtn);
            header.Child = headerGrid;

            // ── Menu items ──
            var menuPanel = new StackPanel { Margin = new Thickness(16, 16, 16, 16) };
            Grid.SetRow(menuPanel, 1);

            var menuLabel = new TextBlock
            {
                Text = "What would you like to do?",
                Foreground = new SolidColorBrush(Accent),
                FontSize = 13, FontWeight = FontWeights.Medium,
                Margin = new Thickness(0, 0, 0, 12)
            };
            menuPanel.Children.Add(menuLabel);

            menuPanel.Children.Add(MakeItem("📋", "Logs",
                "Open the error log viewer",
                () => { result = Choice.Logs; dialog.Close(); }));

            menuPanel.Children.Add(MakeItem("ℹ", "Updates",
                "Beta only — G1000 · Trim Wheel · Compass",
                () => { result = Choice.Updates; dialog.Close(); }));

            menuPanel.Children.Add(MakeItem("📄", "Terms & Conditions",
                "Re-show TOC and reset agreement",
                () => { result = Choice.TOC; dialog.Close(); }));

            menuPanel.Children.Add(MakeItem("✈", "Flight Procedure",
                "Show the startup connection guide again",
                () => { result = Choice.FlightProcedure; dialog.Close(); }));

            mainGrid.Children.Add(header);
            mainGrid.Children.Add(menuPanel);
            dialog.Content = mainGrid;
            dialog.ShowDialog();
            return result;
        }

        /// <summary>
        /// Returns one menu row: a rounded border holding a grid, with a fixed 32-unit icon box in
        /// an auto column and a title over a wrapping subtitle in the star column. The hover and
        /// click handlers sit on the row itself. A press on the icon or text bubbles up to the row
        /// and still reaches onClick.
        /// </summary>
        private static Border MakeItem(string icon, string title, string subtitle, Action onClick)
        {
            // The rest brushes are kept so MouseLeave can restore the same instances. The hover
            // border is a new accent brush created on each MouseEnter.
            var bg     = new SolidColorBrush(BgItem);
            var hover  = new SolidColorBrush(BgItemHov);
            var border = new SolidColorBrush(BorderCol);
            var borderHov = new SolidColorBrush(BorderCol);

            var row = new Border
            {
                Background      = bg,
                BorderBrush     = border,
                BorderThickness = new Thickness(1),
                CornerRadius    = new CornerRadius(6),
                Padding         = new Thickness(10, 9, 10, 9),
                Margin          = new Thickness(0, 0, 0, 8),
                Cursor          = Cursors.Hand
            };

            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());

            var iconBox = new Border
            {
                Width = 32, Height = 32, CornerRadius = new CornerRadius(6),
                Background      = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1E1E38")),
                BorderBrush     = new SolidColorBrush(BorderCol),
                BorderThickness = new Thickness(1),
                Margin          = new Thickness(0, 0, 10, 0),
                Child = new TextBlock
                {
                    Text = icon, FontSize = 15,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment   = VerticalAlignment.Center
                }
            };
            Grid.SetColumn(iconBox, 0);

            var textPanel = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            textPanel.Children.Add(new TextBlock
            {
                Text = title, Foreground = new SolidColorBrush(TextPri),
                FontSize = 13, FontWeight = FontWeights.Medium
            });
            textPanel.Children.Add(new TextBlock
            {
                Text = subtitle, Foreground = new SolidColorBrush(TextMuted),
                FontSize = 11, TextWrapping = TextWrapping.Wrap
            });
            Grid.SetColumn(textPanel, 1);

            grid.Children.Add(iconBox);
            grid.Children.Add(textPanel);
            row.Child = grid;

            // Enter and leave swap the background and border between the rest and hover brushes.
            row.MouseEnter += (_, _) => { row.Background = hover; row.BorderBrush = new SolidColorBrush(Accent); };
            row.MouseLeave += (_, _) => { row.Background = bg;    row.BorderBrush = border; };
            // Fires on press, so a row acts as soon as the button goes down. The lambda ignores
            // sender and args and just runs the callback.
            row.MouseLeftButtonDown += (_, _) => onClick();

            return row;
        }
    }
}
