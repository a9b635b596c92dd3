namespace Thinktecture.UIAnnotations
{
    /// <summary>
    /// Base of a UI buddy class for T. Its members carry attributes for the members of T with the
    /// same names.
    /// </summary>
    public abstract class UIMetadata<T>
    {
    }
}
