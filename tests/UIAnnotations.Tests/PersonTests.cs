/*
 * Reads the demo's Person through AnnotationReader and checks the per-column messages from its
 * string indexer and its Error property. Texts that have a resource type change with
 * CurrentUICulture, so those reads go through InCulture. Other values come back exactly as written
 * in the attribute. A member without the requested attribute yields the default of the requested
 * value type, such as null for bool? and int?.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using Demo;
using Thinktecture.UIAnnotations;
using Xunit;

namespace UIAnnotations.Tests
{
    /// <summary>
    /// The demo's Person as Annotations reads it: its attributes stand on the buddy classes that
    /// [MetadataType] and [UIMetadataType] name, their texts in the demo's resources.
    /// </summary>
    public class PersonTests
    {
        /// <summary>
        /// Runs read under the given UI culture and restores the previous culture in finally, so an
        /// exception thrown by read never leaves later tests running in that culture.
        /// </summary>
        private static T InCulture<T>(string culture, Func<T> read)
        {
            CultureInfo before = CultureInfo.CurrentUICulture;
            CultureInfo.CurrentUICulture = new CultureInfo(culture);
            try
            {
                return read();
            }
            finally
            {
                CultureInfo.CurrentUICulture = before;
            }
        }

        [Theory]
        [InlineData("en-US", "The full name of the person.", "Not set")]
        [InlineData("de-DE", "Der vollständige Name der Person.", "Nicht gesetzt")]
        public void ResourceTextsAreReadInTheCurrentUICulture(string culture, string description, string nullText)
        {
            // The same member and property yield English or German text, depending only on the
            // culture set around the read.
            Assert.Equal(description, InCulture(culture, () =>
                AnnotationReader.GetAttributeValue<DisplayAttribute, string>(typeof(Person), "Name", "Description")));
            // LocalizableDisplayFormat is found as the DisplayFormatAttribute that Annotations asks for.
            Assert.Equal(nullText, InCulture(culture, () =>
                AnnotationReader.GetAttributeValue<DisplayFormatAttribute, string>(typeof(Person), "Name", "NullDisplayText")));
        }

        [Fact]
        public void ValuesWithoutAResourceTypeAreReadAsTheyStand()
        {
            // "#{0}", false and 10 are literal attribute values, so no culture is set around these
            // reads.
            Assert.Equal("#{0}", AnnotationReader.GetAttributeValue<DisplayFormatAttribute, string>(typeof(Person), "Id", "DataFormatString"));
            Assert.False(AnnotationReader.GetAttributeValue<EditableAttribute, bool?>(typeof(Person), "Id", "AllowEdit"));
            Assert.Equal(10, AnnotationReader.GetAttributeValue<StringLengthAttribute, int?>(typeof(Person), "Name", "MaximumLength"));
        }

        [Fact]
        public void RequiredStandsOnNameAndNotOnBirthday()
        {
            Assert.True(AnnotationReader.GetAttributeExists<RequiredAttribute>(typeof(Person), "Name"));
            // GetAttributeExists answers per member, so Required on Name does not make it show up
            // for Birthday.
            Assert.False(AnnotationReader.GetAttributeExists<RequiredAttribute>(typeof(Person), "Birthday"));
        }

        [Fact]
        public void TheUIMetadataBuddyIsReadToo()
        {
            // Passes only if the reader also looks into the buddy class that UIMetadataType names,
            // not just the MetadataType one.
            Assert.Equal("DATEPICKER", AnnotationReader.GetAttributeValue<UIHintAttribute, string>(typeof(Person), "Birthday", "UIHint"));
        }

        [Fact]
        public void AMemberWithoutTheAttributeGivesTheDefault()
        {
            // A missing attribute gives null here rather than an exception, because both requested
            // value types are nullable.
            Assert.Null(AnnotationReader.GetAttributeValue<EditableAttribute, bool?>(typeof(Person), "Birthday", "AllowEdit"));
            Assert.Null(AnnotationReader.GetAttributeValue<StringLengthAttribute, int?>(typeof(Person), "Department", "MaximumLength"));
            Assert.False(AnnotationReader.GetAttributeExists<EditableAttribute>(typeof(Person), "Department"));
        }

        [Fact]
        public void EachColumnReportsItsOwnMessage()
        {
            var person = new Person();

            // The messages come from resources, so the expected English texts need en-US.
            // InCulture wants a result, hence the return 0.
            InCulture("en-US", () =>
            {
                Assert.Equal("Enter a positive integer please!", person["Id"]);
                Assert.Equal("Give the person a name please!", person["Name"]);
                Assert.Equal("The person must belong to a department!", person["Department"]);
                // A column with nothing to report answers the empty string, not null.
                Assert.Equal(string.Empty, person["Birthday"]);
                return 0;
            });
        }

        [Fact]
        public void AValidColumnAnswersEmpty()
        {
            // Every column that reported a message for a fresh Person is given a passing value, so
            // nothing is reported and no culture needs to be set.
            var person = new Person { Id = 1, Name = "Alex", Department = new Department() };

            Assert.Equal(string.Empty, person["Name"]);
            Assert.Equal(string.Empty, person.Error);
        }

        [Fact]
        public void ErrorJoinsAllMessagesWithNewLines()
        {
            // Only Id is valid, so Name and Department each add a message. They are joined in that
            // order by Environment.NewLine, with none at the end.
            var person = new Person { Id = 1 };

            string error = InCulture("en-US", () => person.Error);

            Assert.Equal("Give the person a name please!" + Environment.NewLine +
                         "The person must belong to a department!", error);
        }
    }
}
