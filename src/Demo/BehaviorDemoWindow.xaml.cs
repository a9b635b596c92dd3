/*
 * Child window that is its own data context and exposes an OK command, always executable, that
 * closes it by setting DialogResult to true. Once loaded it focuses the browser plug-in when the
 * HTML bridge is enabled, then itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Browser;
using Thinktecture.UIAnnotations;

namespace Demo
{
  public partial class BehaviorDemoWindow : ChildWindow
  {
    #region Members

    private DelegateCommand _okCommand;

    #endregion

    #region Constructors

    public BehaviorDemoWindow()
    {
      // The command is set before DataContext is assigned, because the property raises no change
      // notification.
      this.OkCommand = new DelegateCommand(this.CanExecuteOkCommand, this.ExecuteOkCommand);

      this.InitializeComponent();
      this.DataContext = this;

      this.Loaded += this.OnLoaded;
    }

    #endregion

    #region Properties

    public DelegateCommand OkCommand
    {
      get { return _okCommand; }
      set { _okCommand = value; }
    }

    #endregion

    #region Methods

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      if (HtmlPage.IsEnabled)
        HtmlPage.Plugin.Focus();

      this.Focus();
    }

    private bool CanExecuteOkCommand(object parameter)
    {
      return true;
    }

    private void ExecuteOkCommand(object parameter)
    {
      DialogResult = true;
    }

    #endregion
  }
}
