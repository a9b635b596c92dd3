/*
 * Child window that fills the department combo box with three fixed departments and binds the form
 * to a sample person. Its menu handlers report a check or click in a message box, or flip the
 * sender's checked state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using Thinktecture.UIAnnotations;
using MenuItem = Thinktecture.UIAnnotations.MenuItem;

namespace Demo
{
  public partial class AdornerBehaviorsWindow : ChildWindow
  {
    public AdornerBehaviorsWindow()
    {
      this.InitializeComponent();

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
      
      this.departmentComboBox.ItemsSource = departments;

      // The person's department is the list's own third object, not a new Department, so it is the
      // same instance the combo box holds.
      this.DataContext = new Person()
      {
        Id = 1,
        Name = "Erik Sommer",
        Birthday = new DateTime(1971, 7, 20),
        Department = departments[2],
      };
    }
    private void MenuItem_CheckedChanged(object sender, EventArgs e)
    {
      // The direct cast expects a MenuItem sender and throws InvalidCastException for anything
      // else.
      MessageBox.Show(((MenuItem)sender).Content + " checked!");
    }

    private void MenuItem_Click(object sender, EventArgs e)
    {
      MessageBox.Show(((MenuItem)sender).Content + " clicked!");
    }

    private void MenuItem_Click_1(object sender, EventArgs e)
    {
      MenuItem menuItem = sender as MenuItem;

      menuItem.IsChecked = !menuItem.IsChecked;
    }
  }
}
