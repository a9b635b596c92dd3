using System.Windows;
using System.Windows.Controls;

namespace Thinktecture.UIAnnotations.Behaviors
{
    /// <summary>
    /// Represents the button. Used to determine when to execute the command.
    /// </summary>    
    public enum ButtonType
    {
        /// <summary>
        /// None button type is not used.
        /// </summary>
        None,

        /// <summary>
        /// Represents Ok button type.
        /// </summary>
        Ok,

        /// <summary>
        /// Represents Cancel button type.
        /// </summary>
        Cancel,

        /// <summary>
        /// Represents Close button type.
        /// </summary>
        Close
    }
}
