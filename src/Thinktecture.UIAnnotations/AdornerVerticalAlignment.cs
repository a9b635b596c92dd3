namespace Thinktecture.UIAnnotations
{
    /// <summary>
    /// Represents vertical aligment of the validation visual.
    /// </summary>
    public enum AdornerVerticalAlignment
    {
        /// <summary>
        /// Aligns the validation visual to the top.
        /// </summary>
        Top,

        /// <summary>
        /// Aligns the validation visual to the center.
        /// </summary>
        Center,

        /// <summary>
        /// Aligns the validation visual to the bottom.
        /// </summary>
        Bottom
    }
}
