namespace Thinktecture.UIAnnotations
{
    /// <summary>
    /// Represents the horizontal aligment of the validation visual.    
    /// </summary>
    public enum AdornerHorizontalAlignment
    {
        /// <summary>
        /// Aligns the validation visual to the left.
        /// </summary>
        Left,

        /// <summary>
        /// Aligns the validation visual to the center.
        /// </summary>
        Center,

        /// <summary>
        /// Aligns the validation visual to the right.
        /// </summary>
        Right
    }
}
