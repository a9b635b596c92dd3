/*
 * Attaches metadata to Person through two buddy classes: MetadataType names PersonMetadata and
 * UIMetadataType names PersonUIMetadata. AnnotationReader searches Person, then the MetadataType
 * class, then the UIMetadataType class, and returns the first attribute of the requested type it
 * meets, so an attribute on Person or PersonMetadata wins over one declared here.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Demo.Properties;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using Thinktecture.UIAnnotations;


namespace Demo
{
	[UIMetadataType(typeof(PersonUIMetadata))]
	[MetadataType(typeof(PersonMetadata))]
	public partial class Person
	{
	}


	/// <summary>
	/// AnnotationReader finds attributes by member name, so each field's name must match the Person
	/// member it describes; the field values themselves are never read.
	/// </summary>
	public sealed class PersonUIMetadata : UIMetadata<Person>
	{
		/// <summary>
		/// Read through AnnotationReader, Display's Name and Description are resource names looked
		/// up on Resources, since the attribute has a ResourceType.
		/// </summary>
		[DataType(DataType.Text)]
		[UIHint("TEXTBOX")]
		[UIAttribute("UIAttribute_DefaultStatusText", ErrorMessageResourceType = typeof(Properties.Resources), ErrorMessageResourceName = "PersonDefaultStatusText")]
		[Display(ResourceType = typeof(Properties.Resources), Name = "PersonIdLabel", Description = "PersonIdDescription")]
		public String Id;


		[DataType(DataType.Text)]
		[UIHint("TEXTBOX")]
		[Display(ResourceType = typeof(Properties.Resources), Name = "PersonNameLabel", Description = "PersonNameDescription")]
		[UIAttribute("UIAttribute_NullDisplayText", ErrorMessageResourceType = typeof(Properties.Resources), ErrorMessageResourceName = "PersonNameNullDisplayText")]
		public String Name;


		/// <summary>
		/// Nullable, so a person without a birthday is a valid value.
		/// </summary>
		[DataType(DataType.Date)]
		[UIHint("DATEPICKER")]
		[Display(ResourceType = typeof(Properties.Resources), Name = "PersonBirthdayLabel", Description = "PersonBirthdayDescription")]
		[UIAttribute("UIAttribute_NullDisplayText", ErrorMessageResourceType = typeof(Properties.Resources), ErrorMessageResourceName = "PersonBirthdayNullDisplayText")]
		public DateTimeOffset? Birthday;


		[DataType(DataType.Text)]
		[UIHint("COMBOBOX")]
		[Display(ResourceType = typeof(Properties.Resources), Name = "PersonDepartmentLabel", Description = "PersonDepartmentDescription")]
		[UIAttribute("UIAttribute_NullDisplayText", ErrorMessageResourceType = typeof(Properties.Resources), ErrorMessageResourceName = "PersonDepartmentNullDisplayText")]
		public Department Department;


		/// <summary>
		/// These three UIAttributes name their resource with ResourceType and ResourceName, not the
		/// ErrorMessage pair the other fields use.
		/// </summary>
		[DataType(DataType.ImageUrl)]
		[UIHint("IMAGE")]
		[Display(ResourceType = typeof(Properties.Resources), Name = "PersonImageLabel", Description = "PersonImageDescription")]
		[UIAttribute("UIAttribute_NullText", ResourceType = typeof(Properties.Resources), ResourceName = "PersonSelectImageText")]
		[UIAttribute("UIAttribute_DialogText", ResourceType = typeof(Properties.Resources), ResourceName = "PersonSelectImageDialogText")]
		[UIAttribute("UIAttribute_Filter", ResourceType = typeof(Properties.Resources), ResourceName = "PersonSelectImageDialogFilter")]
		public BitmapSource Image;
	}
}
