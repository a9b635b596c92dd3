using System.Windows;
using System.Windows.Controls;

namespace Thinktecture.UIAnnotations
{
	/// <summary>
	/// Extends the FrameworkElement core class.
	/// </summary>
	internal static class FrameworkElementExtensions
	{
		/// <summary>
		/// Tries to find a resource within the visual tree.
		/// If not found, return the application resources.
		/// </summary>
		/// <param name="element">The framework element.</param>
		/// <param name="resourceKey">The resource key to search.</param>
		/// <returns>The resource found for the key.</returns>
		public static object TryFindResource(
			this FrameworkElement element,
			object resourceKey)
		{
			// Walks the logical Parent chain rather than the visual tree. The nearest element that
			// defines the key wins, so inner resources shadow outer ones.
			for (FrameworkElement currentSearchElement = element;
				 currentSearchElement != null;
				 currentSearchElement =
					   currentSearchElement.Parent as FrameworkElement)
			{
				object resource = currentSearchElement.Resources[resourceKey];

				// A key whose stored value is null counts as not found, so the search goes on
				// outward and can end at the application resources.
				if (resource != null)
				{
					return resource;
				}
			}

			//Cannot find resource in the XAML tree, returning app resource
			return Application.Current.Resources[resourceKey];
		}
	}
}
