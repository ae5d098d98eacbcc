using System.Windows;
using System.Windows.Media;

namespace RenneRia
{
    /// <summary>
    /// Visual-tree look-ups shared by the checklist overlays.
    /// </summary>
    public static class VisualTreeSearch
    {
        /// <summary>
        /// Depth-first search below parent; returns the first descendant of type T, or null.
        /// </summary>
        public static T? FindInVisualTree<T>(DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found) return found;
                var nested = FindInVisualTree<T>(child);
                if (nested != null) return nested;
            }
            return null;
        }

        /// <summary>
        /// Walks up the visual tree from child; returns the nearest ancestor of type T, or null.
        /// </summary>
        public static T? FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            var parent = VisualTreeHelper.GetParent(child);
            while (parent != null && parent is not T)
                parent = VisualTreeHelper.GetParent(parent);
            return parent as T;
        }
    }
}
