/*
 * A templatable control that takes its look from the default style keyed to its own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace Thinktecture.UIAnnotations
{
    public class Separator : Control
    {
        public Separator()
            : base()
        {
            DefaultStyleKey = typeof(Separator);
        }
    }
}
