using System.Reflection;
using System.Windows;
using System.Windows.Data;

namespace Thinktecture.UIAnnotations
{
    /// <summary>
    /// Helpers that rebuild a binding on an element and resolve the object that owns the last
    /// segment of a dotted binding path.
    /// </summary>
    internal static class BindingHelpers
    {
        /// <summary>
        /// Copies the current binding on dp, lets the caller change the copy, then sets it. A
        /// Binding cannot be modified once it is in use, so the copy is required. The element must
        /// already have a binding on dp, or GetBindingExpression returns null and the next line
        /// throws.
        /// </summary>
        public static void ChangeBinding(FrameworkElement element, DependencyProperty dp, System.Action<Binding> action)
        {
            var oldBinding = element.GetBindingExpression(dp).ParentBinding;

            var newBinding = new Binding
            {
                BindsDirectlyToSource = oldBinding.BindsDirectlyToSource,
                Converter = oldBinding.Converter,
                ConverterCulture = oldBinding.ConverterCulture,
                ConverterParameter = oldBinding.ConverterParameter,
                FallbackValue = oldBinding.FallbackValue,
                Mode = oldBinding.Mode,
                NotifyOnValidationError = oldBinding.NotifyOnValidationError,
                Path = oldBinding.Path,
                Source = oldBinding.Source == null ? element.GetValue(FrameworkElement.DataContextProperty) : oldBinding.Source,
                StringFormat = oldBinding.StringFormat,
                TargetNullValue = oldBinding.TargetNullValue,
                UpdateSourceTrigger = oldBinding.UpdateSourceTrigger,
                ValidatesOnDataErrors = oldBinding.ValidatesOnDataErrors,
                ValidatesOnExceptions = oldBinding.ValidatesOnExceptions,
            };

            // The action runs before SetBinding, so its edits apply while the new binding is still
            // unused.
            action(newBinding);

            BindingOperations.SetBinding(element, dp, newBinding);
        }

        /// <summary>
        /// For a path such as "Customer.Address.City" this returns the object held in
        /// source.Customer.Address and sets path to "City". It returns null if a segment is missing
        /// or a value along the way is null. Without a dot, it returns source unchanged and path is
        /// the full path.
        /// </summary>
        public static object GetRealBindingSource(BindingExpression expression, object source, out string path)
        {
            path = string.Empty;

            // Make sure we have a binding, we know how to resolve its source, and the path contains a dot
            if (
                source != null &&
                expression != null && expression.ParentBinding != null &&  expression.ParentBinding.Path != null && 
                !string.IsNullOrEmpty(expression.ParentBinding.Path.Path) && 
                expression.ParentBinding.Path.Path.IndexOf('.') > 0)
            {
                path = expression.ParentBinding.Path.Path;

                // Get the list of properties that we need to drill into
                string[] properties = expression.ParentBinding.Path.Path.Split('.');

                object propertyOwner = source;
                // Ignore the last property since it will be used as display member name
                if (properties.Length > 1)
                {
                    // Replace the binding path with the last property in the list
                    path = properties[properties.Length - 1];

                    // Drill down one level at a time until we get to the owner of the last property in the list
                    for (int i = 0; i < properties.Length - 1; i++)
                    {
                        // Only public instance properties are found, and indexers like "Items[0]"
                        // are not recognized, so such a segment yields null.
                        PropertyInfo pinfo = propertyOwner.GetType().GetProperty(properties[i]);
                        if (pinfo == null)
                        {
                            propertyOwner = null;
                            break;
                        }

                        propertyOwner = pinfo.GetValue(propertyOwner, null);
                        // A null intermediate value ends the walk and null is returned as the
                        // owner.
                        if (propertyOwner == null)
                        {
                            break;
                        }
                    }
                }

                return propertyOwner;
            }

            // Paths starting with a dot, or cases with a null source, fall through here with the
            // original source.
            if (expression != null && expression.ParentBinding != null && expression.ParentBinding.Path != null)
            {
                path = expression.ParentBinding.Path.Path;
            }

            return source;
        }
    }
}
