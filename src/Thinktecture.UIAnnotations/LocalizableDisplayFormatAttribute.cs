using System;
using System.ComponentModel.DataAnnotations;

namespace Thinktecture.UIAnnotations
{
    /// <summary>
    /// A DisplayFormatAttribute whose NullDisplayText is the name of a string resource of
    /// ResourceType; AnnotationReader returns that resource in the current UI culture.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class LocalizableDisplayFormatAttribute : DisplayFormatAttribute
    {
        public Type ResourceType { get; set; }
    }
}
