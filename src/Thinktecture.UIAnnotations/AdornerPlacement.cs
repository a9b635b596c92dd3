namespace Thinktecture.UIAnnotations
{
    /// <summary>
    /// Represents placement of the validation visual. Tip: You should always use Inner/Inner placing in optimized templates.
    /// </summary>
    public enum AdornerPlacement
    {
        /// <summary>
        /// Vertical: Innder, Horizontal: Inner.
        /// </summary>
        VerticalInnerHorizontalInner,

        /// <summary>
        /// Vertical: Outer, Horizontal: Outer.
        /// </summary>
        VerticalOuterHorizontalOuter,

        /// <summary>
        /// Vertical: Inner, Horizontal: Outer.
        /// </summary>
        VerticalInnerHorizontalOuter,

        /// <summary>
        /// Vertical: Outer, Horizontal: Inner.
        /// </summary>
        VerticalOuterHorizontalInner
    }
}
