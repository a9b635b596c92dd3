/*
 * Builds a fixed department list for the combo box and a sample person in the third department.
 * That person becomes the DataContext, so the window's bindings read and validate it. Two menu
 * handlers only show a message box. The save handler writes the person's image as a PNG file.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

using Thinktecture.UIAnnotations;
using Demo.Properties;


namespace Demo
{
	/// <summary>
	/// Interaction logic for UIAnnotationsWindow.xaml
	/// </summary>
	public partial class UIAnnotationsWindow : Window
	{		
		private Person _currentPerson;
		

		public UIAnnotationsWindow()
		{
			InitializeComponent();

			List<Department> departments = new List<Department>
			{
				new Department { Name = "Finance" },
				new Department { Name = "Administration" },
				new Department { Name = "Development" }
			};

			departmentComboBox.ItemsSource = departments;

			// Department is the same instance held in the combo box's item list.
			_currentPerson = new Person
			{
				Id = 1,
				Name = "Alex Sample",
				Birthday = new DateTime(1971, 7, 29),
				Department = departments[2]
			};

			DataContext = _currentPerson;
		}


		private void checkNameMenuItem_Click(object sender, RoutedEventArgs e)
		{
			MessageBox.Show("Validate name...");
		}


		private void searchNameMenuItem_Click(object sender, RoutedEventArgs e)
		{
			MessageBox.Show("Search for name...");
		}


		private void saveImageMenuItem_Click(object sender, RoutedEventArgs e)
		{
			SaveFileDialog dialog = new SaveFileDialog();
			dialog.Title = "Save Image...";
			dialog.Filter = "PNG Image|*.png|All Files|*.*";
			dialog.FileName = _currentPerson.Name + ".png";

			// Cancelling returns false, so nothing is written.
			if (dialog.ShowDialog().Value == true)
			{
				var image = _currentPerson.Image as BitmapSource;
				// A null image or one that is not a BitmapSource is skipped silently, even after a
				// file name was chosen.
				if (image != null)
				{
					var encoder = new PngBitmapEncoder();
					encoder.Frames.Add(BitmapFrame.Create(image));
					using (var stream = System.IO.File.Create(dialog.FileName))
						encoder.Save(stream);
				}
			}
		}
	}
}
