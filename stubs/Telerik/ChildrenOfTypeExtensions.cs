// Stand-in for Telerik UI for WPF: finds the elements of a type below an element in the visual tree.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Telerik.Windows.Controls
{
    public static class ChildrenOfTypeExtensions
    {
        public static IEnumerable<T> ChildrenOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            var pending = new Stack<DependencyObject>();
            pending.Push(element);
            while (pending.Count > 0)
            {
                var parent = pending.Pop();
                for (int i = VisualTreeHelper.GetChildrenCount(parent) - 1; i >= 0; i--)
                {
                    var child = VisualTreeHelper.GetChild(parent, i);
                    if (child is T)
                    {
                        yield return (T)child;
                    }
                    pending.Push(child);
                }
            }
        }
    }
}
