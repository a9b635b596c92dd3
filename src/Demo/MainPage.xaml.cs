/*
 * Root page that fixes the UI culture, fills the department combo box and binds the form to a
 * sample person. Its buttons strip adorners from this page or open one of two demo child windows.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Thinktecture.UIAnnotations;
using System.Threading;
using System.Globalization;


namespace Demo
{
  public partial class MainPage : UserControl
  {
    public MainPage()
    {
      // Set before any resource lookup, so ResourceManager calls that pass no culture resolve
      // en-US strings.
      Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");

      InitializeComponent();

      List<Department> departments = new List<Department>
      {
        new Department()
        {
          Name = "Finance"
        },
        new Department()
        {
          Name = "Administration"
        },
        new Department()
        {
          Name = "Development"
        }
      };

      departmentComboBox.ItemsSource = departments;

      // The department is the same object as the third combo box item, not an equal copy.
      this.DataContext = new Person()
      {
        Id = 1,
        Name = "Erik Sommer",
        Birthday = new DateTime(1971, 7, 20),
        Department = departments[2],
      };
    }   

    private void removeAdornersButton_Click(object sender, RoutedEventArgs e)
    {
      // Passes this page as the root whose adorners are removed.
      AdornerDecorator.Remove(this);
    }

    private void behaviorsDemoButton_Click(object sender, RoutedEventArgs e)
    {
      BehaviorDemoWindow demoWindow = new BehaviorDemoWindow();

      // Show does not block, and every click creates and opens another window.
      demoWindow.Show();
    }

    private void adornerBehaviorsDemoButton_Click(object sender, RoutedEventArgs e)
    {
      AdornerBehaviorsWindow window = new AdornerBehaviorsWindow();

      window.Show();
    }
  }
}
