using System;

namespace Thinktecture.UIAnnotations
{
    /// <summary>
    /// A named UI text of a member, taken from a resource. A member can carry several.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public class UIAttribute : Attribute
    {
        public UIAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public Type ResourceType { get; set; }

        public string ResourceName { get; set; }

        public Type ErrorMessageResourceType { get; set; }

        public string ErrorMessageResourceName { get; set; }
    }
}
