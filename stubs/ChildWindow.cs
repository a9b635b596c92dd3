// Stand-in for the ChildWindow of the browser plug-in SDK, which WPF does not have: a WPF Window
// whose DialogResult, when set, closes it, also when it was opened with Show().
namespace System.Windows.Controls
{
    public class ChildWindow : Window
    {
        private bool? _dialogResult;

        public new bool? DialogResult
        {
            get { return _dialogResult; }
            set
            {
                _dialogResult = value;
                try
                {
                    // Closes a window opened with ShowDialog.
                    base.DialogResult = value;
                }
                catch (InvalidOperationException)
                {
                    // A window opened with Show has no dialog result of its own.
                    Close();
                }
            }
        }
    }
}
