using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Thinktecture.UIAnnotations
{
    public static class TreeHelper
    {
        /// <summary>
        /// Walks parents up to the topmost visual ancestor. Returns null when the element has no
        /// parent, or when the top is not a FrameworkElement.
        /// </summary>
        public static FrameworkElement GetRootElement(FrameworkElement element)
        {
            DependencyObject parent = VisualTreeHelper.GetParent(element);
            DependencyObject returnValue = parent;

            while (parent != null)
            {
                returnValue = parent;
                parent = VisualTreeHelper.GetParent(parent);
            }

            return returnValue as FrameworkElement;
        }

        /// <summary>
        /// Depth-first search over the descendants only, using a stack; the element itself is never
        /// matched. Returns the first element with that Name, or null.
        /// </summary>
        public static FrameworkElement FindDescendent(FrameworkElement element, String name)
        {
            var elements = new Stack<FrameworkElement>();

            for (int n = 0; n < VisualTreeHelper.GetChildrenCount(element); n++)
            {
                elements.Push(VisualTreeHelper.GetChild(element, n) as FrameworkElement);
            }

            while (elements.Count > 0)
            {
                FrameworkElement frameworkElement = elements.Pop();

                // Non-FrameworkElement children are pushed as null and skipped here.
                if (frameworkElement != null && string.Equals(frameworkElement.Name, name))
                {
                    return frameworkElement;
                }

                // Non-FrameworkElement children, such as the line visuals of a TextBox, have no
                // children to search.
                for (int m = 0; frameworkElement != null && m < VisualTreeHelper.GetChildrenCount(frameworkElement); m++)
                {
                    elements.Push(VisualTreeHelper.GetChild(frameworkElement, m) as FrameworkElement);
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the element itself or its nearest visual, or else logical, ancestor whose type
        /// or one of its base types has the given name, so that a ChildWindow subclass is found as
        /// "ChildWindow", also by a behavior attached to the window itself.
        /// </summary>
        public static DependencyObject FindAncestor(string typeName, DependencyObject element)
        {
            DependencyObject parent = element;

            while (parent != null)
            {
                for (Type type = parent.GetType(); type != null; type = type.BaseType)
                {
                    if (type.Name == typeName)
                        return parent;
                }

                parent = GetParent(parent);
            }

            return null;
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            DependencyObject parent = element is Visual ? VisualTreeHelper.GetParent(element) : null;
            return parent ?? LogicalTreeHelper.GetParent(element);
        }
    }
}
