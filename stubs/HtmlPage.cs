// Stand-in for the browser host of the plug-in version (System.Windows.Browser): a desktop
// program runs outside a browser, so there is no page and no plug-in element to focus.
namespace System.Windows.Browser
{
    public static class HtmlPage
    {
        public static bool IsEnabled
        {
            get { return false; }
        }

        public static HtmlElement Plugin
        {
            get { return new HtmlElement(); }
        }
    }

    public class HtmlElement
    {
        public void Focus()
        {
        }
    }
}
