namespace Thinktecture.UIAnnotations.Behaviors
{
    /// <summary>
    /// Represents what action must be performed on the target element when the command can not be executed.
    /// </summary>
    public enum CommandAction
    {
        /// <summary>
        /// Do not do anything.
        /// </summary>
        None,

        /// <summary>
        /// Disables the target element when the command can not be executed.
        /// </summary>
        Disable,

        /// <summary>
        /// Hides the target element when the command can not be executed.
        /// </summary>
        Hide
    }
}
