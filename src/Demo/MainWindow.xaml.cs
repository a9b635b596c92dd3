using System.Windows;
using System.Windows.Controls;

namespace Demo
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// The startup window, opened through StartupUri in App.xaml.
		/// </summary>
		public MainWindow()
		{
			InitializeComponent();
		}
	}
}
