/*
 * Demo window that lets the user change the adorner placement settings of one text box at run
 * time. On load, each combo box is filled with the names of one adorner enum and preselected with
 * the value currently attached to textBox1. Each selection handler parses the chosen name back
 * into the enum and writes it to textBox1 through the GenericAdorners attached-property setters.
 * Focus then returns to textBox1, the box whose attached settings these handlers read and write.
 */
using System.Windows;
using System.Windows.Controls;
using Thinktecture.UIAnnotations;

namespace Demo
{
  /// <summary>
  /// Interaction logic for GenericDemoWindow.xaml
  /// </summary>
  public partial class GenericDemoWindow : Window
  {
    public GenericDemoWindow()
    {
      InitializeComponent();
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      // The items are plain strings, so each selection handler must parse them back into enum
      // values.
      verticalAlignmentComboBox.ItemsSource = System.Enum.GetNames(typeof(AdornerVerticalAlignment));
      horizontalAlignmentComboBox.ItemsSource = System.Enum.GetNames(typeof(AdornerHorizontalAlignment));
      placementComboBox.ItemsSource = System.Enum.GetNames(typeof(AdornerPlacement));

      // Assigning SelectedItem here raises SelectionChanged, which writes the same value straight
      // back, so the window opens with no visible change.
      verticalAlignmentComboBox.SelectedItem = GenericAdorners.GetVerticalAlignment(textBox1).ToString();
      horizontalAlignmentComboBox.SelectedItem = GenericAdorners.GetHorizontalAlignment(textBox1).ToString();
      placementComboBox.SelectedItem = GenericAdorners.GetPlacement(textBox1).ToString();

      textBox1.Focus();
    }

    private void verticalAlignmentComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      AdornerVerticalAlignment vert;
      // e.AddedItems[0] is the newly selected name, one of the strings from GetNames, so the parse
      // normally succeeds; if it fails, the current setting is left unchanged.
      if (AdornerVerticalAlignment.TryParse(e.AddedItems[0].ToString(), out vert))
        GenericAdorners.SetVerticalAlignment(textBox1, vert);

      textBox1.Focus();
    }

    private void horizontalAlignmentComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      AdornerHorizontalAlignment hor;
      if (AdornerHorizontalAlignment.TryParse(e.AddedItems[0].ToString(), out hor))
        GenericAdorners.SetHorizontalAlignment(textBox1, hor);

      textBox1.Focus();
    }

    private void placementComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      AdornerPlacement placement;
      if (AdornerPlacement.TryParse(e.AddedItems[0].ToString(), out placement))
        GenericAdorners.SetPlacement(textBox1, placement);

      textBox1.Focus();
    }

    private void closeButton_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }
  }
}
