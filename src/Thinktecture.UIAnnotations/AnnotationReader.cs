using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace Thinktecture.UIAnnotations
{
    /// <summary>
    /// Reads attributes of a member (property or field) from the type itself and from the buddy
    /// classes that its MetadataType and UIMetadataType attributes name.
    /// </summary>
    public static class AnnotationReader
    {
        private const BindingFlags MemberFlags =
            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        /// <summary>
        /// Returns the named property of the first TAttribute found, or default(TValue) when there
        /// is none. A string is taken as a resource name when the attribute has a ResourceType.
        /// </summary>
        public static TValue GetAttributeValue<TAttribute, TValue>(Type type, string memberName, string propertyName)
            where TAttribute : Attribute
        {
            TAttribute attribute = FindAttribute<TAttribute>(type, memberName);
            if (attribute == null)
                return default(TValue);

            PropertyInfo property = attribute.GetType().GetProperty(propertyName);
            if (property == null)
                return default(TValue);

            object value = property.GetValue(attribute, null);
            if (value is string)
                value = Localize(attribute, (string)value);

            return (TValue)value;
        }

        public static bool GetAttributeExists<TAttribute>(Type type, string memberName)
            where TAttribute : Attribute
        {
            return FindAttribute<TAttribute>(type, memberName) != null;
        }

        private static TAttribute FindAttribute<TAttribute>(Type type, string memberName)
            where TAttribute : Attribute
        {
            foreach (Type source in GetSourceTypes(type))
            {
                foreach (MemberInfo member in source.GetMember(memberName, MemberTypes.Property | MemberTypes.Field, MemberFlags))
                {
                    var attribute = Attribute.GetCustomAttribute(member, typeof(TAttribute), true) as TAttribute;
                    if (attribute != null)
                        return attribute;
                }
            }

            return null;
        }

        private static IEnumerable<Type> GetSourceTypes(Type type)
        {
            yield return type;

            var metadataType = Attribute.GetCustomAttribute(type, typeof(MetadataTypeAttribute), true) as MetadataTypeAttribute;
            if (metadataType != null)
                yield return metadataType.MetadataClassType;

            var uiMetadataType = Attribute.GetCustomAttribute(type, typeof(UIMetadataTypeAttribute), true) as UIMetadataTypeAttribute;
            if (uiMetadataType != null)
                yield return uiMetadataType.MetadataClassType;
        }

        /// <summary>
        /// Reads the static string property of the attribute's ResourceType that the value names,
        /// public or internal, in the current UI culture. Other values are returned as they are.
        /// </summary>
        private static string Localize(Attribute attribute, string value)
        {
            PropertyInfo resourceTypeProperty = attribute.GetType().GetProperty("ResourceType");
            Type resourceType = resourceTypeProperty == null ? null : resourceTypeProperty.GetValue(attribute, null) as Type;
            if (resourceType == null)
                return value;

            PropertyInfo resource = resourceType.GetProperty(value, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            if (resource == null || resource.PropertyType != typeof(string))
                return value;

            return (string)resource.GetValue(null, null);
        }
    }
}
