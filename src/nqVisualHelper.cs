namespace TubeWorkflowEditor
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media;


    /// <summary>
    /// Class written for searching the user control in a description of the user controls groups 
    /// </summary>
    class nqVisualHelper
    {
        /// <summary>
        /// Depth-first, pre-order: each matching child comes before its own descendants. Only the
        /// visual tree is walked, so items not yet rendered are not found.
        /// </summary>
        public static List<T> FindVisualChildren<T>(DependencyObject obj) where T : DependencyObject
        {
            List<T> t = new List<T>();
            for (int childrenCount = 0; childrenCount < VisualTreeHelper.GetChildrenCount(obj); childrenCount++)
            {
                var child = VisualTreeHelper.GetChild(obj, childrenCount);
                if (child != null)
                {
                    if (child is T)
                        t.Add((T)child);
                    t.AddRange(FindVisualChildren<T>(child));
                }
            }
            return t;
        }

        /// <summary>
        /// To know the type of the element (child,grandgrand...parent) of the given element, call with its grand..., child element as an argument.
        /// </summary>
        public static T FindUpVisualTree<T>(DependencyObject initial) where T : DependencyObject
        {
            DependencyObject dependencyObjectThis = initial;
            // The exact type must match; subclasses of T are passed over. The walk starts with the
            // initial element itself and returns null if no ancestor matches.
            while (!(dependencyObjectThis == null || dependencyObjectThis.GetType() == typeof(T)))
            {
                dependencyObjectThis = VisualTreeHelper.GetParent(dependencyObjectThis);
            }

            return dependencyObjectThis as T;
        }
    }
}
