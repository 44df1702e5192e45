/*
 * Stores a FrameworkElement in an attached property that inherits, so a value set on one element
 * reaches its descendants in the element tree.
 */
using System.Windows;

namespace Xap.Presentation
{
	internal class AdornerHelper
	{
		/// <summary>
		/// The default is null, so elements with no ancestor that sets it read null.
		/// </summary>
		public static readonly DependencyProperty LayoutParentProperty =
			DependencyProperty.RegisterAttached("LayoutParent", typeof(FrameworkElement), typeof(AdornerHelper), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

		public static FrameworkElement GetLayoutParent(DependencyObject obj)
		{
			return (FrameworkElement)obj.GetValue(LayoutParentProperty);
		}

		public static void SetLayoutParent(DependencyObject obj, FrameworkElement value)
		{
			obj.SetValue(LayoutParentProperty, value);
		}
	}
}
