using System;

namespace Thinktecture.UIAnnotations
{
    /// <summary>
    /// Names the buddy class that carries the UI attributes of the class it is put on, the way
    /// MetadataTypeAttribute names the one for data annotations.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class UIMetadataTypeAttribute : Attribute
    {
        public UIMetadataTypeAttribute(Type metadataClassType)
        {
            MetadataClassType = metadataClassType;
        }

        public Type MetadataClassType { get; private set; }
    }
}
