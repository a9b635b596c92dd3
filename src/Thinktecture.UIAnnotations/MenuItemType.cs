namespace Thinktecture.UIAnnotations
{
    /// <summary>
    /// Represents the type of a menu item.
    /// </summary>
    public enum MenuItemType
    {
        /// <summary>
        /// Normal menu item. No special presentation defined.
        /// </summary>
        Normal,

        /// <summary>
        /// Menu item that contains a value that can be checked.
        /// </summary>
        CheckedItem,

        /// <summary>
        /// Menu item that contains a value that can be selected.
        /// </summary>
        RadioItem
    }
}
