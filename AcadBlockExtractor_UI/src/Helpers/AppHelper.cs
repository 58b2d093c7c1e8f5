using Autodesk.AutoCAD.ApplicationServices.Core;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace AcadBlockExtractor_UI.Helpers
{
	internal class AppHelper
	{
		/// <summary>
		/// The empty string means "not yet read", so a missing attribute or an empty product name
		/// makes every get read the assembly again.
		/// </summary>
		private static string productName = string.Empty;

		public static string ProductName
		{
			get
			{
				try
				{
					if (string.IsNullOrEmpty(productName))
					{
						// Retrieve from assembly attribute [AssemblyProduct]
						var assembly = Assembly.GetExecutingAssembly();
						var productAttr = assembly.GetCustomAttribute<AssemblyProductAttribute>();
						if (productAttr != null)
						{
							productName = productAttr.Product;
						}
					}
					// Return the cached value
					return productName;
				}
				catch (Exception ex)
				{
					Application.ShowAlertDialog("Error retrieving product name: " + ex.Message);
				}

				return string.Empty;
			}
		}
	}

	/// <summary>
	/// Only methods may carry this attribute, and derived overrides do not inherit it.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, Inherited = false)]
	public class CommandDescriptionAttribute : Attribute
	{
		public string Description { get; }

		public CommandDescriptionAttribute(string description)
		{
			Description = description;
		}
	}

	/// <summary>
	/// An attached behavior that allows a DataGrid to display the PropertyDescriptor's DisplayName
	/// for each auto-generated column and show its Description in a ToolTip.
	/// </summary>
	public static class DataGridDisplayNameBehavior
	{
		// Attached property to enable/disable this behavior on a DataGrid
		public static readonly DependencyProperty EnableDisplayNameHeadersProperty =
			DependencyProperty.RegisterAttached(
				"EnableDisplayNameHeaders",
				typeof(bool),
				typeof(DataGridDisplayNameBehavior),
				new PropertyMetadata(false, OnEnableDisplayNameHeadersChanged)
			);

		// Setter
		public static void SetEnableDisplayNameHeaders(DependencyObject element, bool value)
		{
			element.SetValue(EnableDisplayNameHeadersProperty, value);
		}

		// Getter
		public static bool GetEnableDisplayNameHeaders(DependencyObject element)
		{
			return (bool)element.GetValue(EnableDisplayNameHeadersProperty);
		}

		// Callback when a DataGrid sets EnableDisplayNameHeaders="True"
		private static void OnEnableDisplayNameHeadersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// Setting the property back to false does not detach the handler, and setting it to
			// true again adds a second handler.
			if (d is DataGrid dataGrid && (bool)e.NewValue)
			{
				// Attach our handler to AutoGeneratingColumn
				dataGrid.AutoGeneratingColumn += (s, args) =>
				{
					// PropertyDescriptor is defined in System.ComponentModel
					if (args.PropertyDescriptor is PropertyDescriptor pd)
					{
						// Show the display name as the column header
						string displayName = pd.DisplayName;
						// The plain string header is kept unless a DescriptionAttribute exists. In
						// that case a TextBlock replaces it, because a string header cannot carry
						// a ToolTip.
						args.Column.Header = displayName;

						// If there's a description, show it as a ToolTip
						if (pd.Attributes[typeof(DescriptionAttribute)] is DescriptionAttribute desc)
						{
							// We can wrap the header in a TextBlock with a ToolTip
							var headerTextBlock = new TextBlock
							{
								Text = displayName
							};
							ToolTipService.SetToolTip(headerTextBlock, desc.Description);

							args.Column.Header = headerTextBlock;
						}
					}
				};
			}
		}
	}
}
