/*
 * Handlers for the main window's buttons and language selector. Each demo button opens its window
 * as a modal dialog owned by the main window, so the call blocks until that dialog closes. The
 * language selector switches the UI culture of the current thread.
 */
using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using System.Threading;

namespace Demo
{
  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class MainWindow : Window
  {
    private void openAnnotationsButton_Click(object sender, RoutedEventArgs e)
    {
      UIAnnotationsWindow win = new UIAnnotationsWindow();
      // Setting Owner keeps the dialog above the main window and ties it to that window's
      // lifetime.
      win.Owner = this;
      win.ShowDialog();
    }


    private void openGenericAdornerButton_Click(object sender, RoutedEventArgs e)
    {
      GenericDemoWindow win = new GenericDemoWindow();
      win.Owner = this;
      win.ShowDialog();
    }


    private void openBehaviorsButton_Click(object sender, RoutedEventArgs e)
    {
      BehaviorsDemoWindow win = new BehaviorsDemoWindow();
      win.Owner = this;
      win.ShowDialog();
    }


    private void OnLanguageSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Index 0 selects US English, and any other index selects German, so any other entry in the
      // list also gives de-DE. Resource lookups made on this thread after the switch use the new
      // culture.
      if (((ComboBox)sender).SelectedIndex == 0)
        Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
      else
        Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-DE");
    }
  }
}
