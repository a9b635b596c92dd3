using System;
using System.ComponentModel.DataAnnotations;
using Demo.Properties;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using Thinktecture.UIAnnotations;


namespace Demo
{
	/// <summary>
	/// Form texts and validation live in two separate classes. Their member names must match
	/// Person's properties for the annotations to apply.
	/// </summary>
	[UIMetadataType(typeof(PersonUIMetadata))]
	[MetadataType(typeof(PersonMetadata))]
	public class Person
	{
		public int Id
		{
			get;
			set;
		}

		public String Name
		{
			get;
			set;
		}

		public DateTimeOffset? Birthday
		{
			get;
			set;
		}

		public Department Department
		{
			get;
			set;
		}

		public BitmapSource Image
		{
			get;
			set;
		}

	}


	/// <summary>
	/// These fields exist only to carry attributes, and their values are never read. Only Name and
	/// Department are required; Id, Birthday and Image have no rule.
	/// </summary>
	public class PersonMetadata
	{
		/// <summary>
		/// The message is looked up by name in Resources, so renaming the resource entry breaks the
		/// lookup.
		/// </summary>
		[Required(ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = "PersonValidationNameMandatory")]
		public String Name;


		[Required(ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = "PersonValidationDepartmentMandatory")]
		public Department Department;
	}


	public sealed class PersonUIMetadata : UIMetadata<Person>
	{
		/// <summary>
		/// Only Id supplies a default status text. The other members supply texts for an empty
		/// value instead.
		/// </summary>
		[DataType(DataType.Text)]
		[UIHint("TEXTBOX")]
		[UIAttribute("UIAttribute_DefaultStatusText", ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = "PersonDefaultStatusText")]
		[Display(ResourceType = typeof(Resources), Name = "PersonIdLabel", Description = "PersonIdDescription")]
		public String Id;


		[DataType(DataType.Text)]
		[UIHint("TEXTBOX")]
		[Display(ResourceType = typeof(Resources), Name = "PersonNameLabel", Description = "PersonNameDescription")]
		[UIAttribute("UIAttribute_NullDisplayText", ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = "PersonNameNullDisplayText")]
		public String Name;


		/// <summary>
		/// The DATEPICKER hint and Date type fit the DatePicker bound to Birthday in
		/// UIAnnotationsWindow.
		/// </summary>
		[DataType(DataType.Date)]
		[UIHint("DATEPICKER")]
		[Display(ResourceType = typeof(Resources), Name = "PersonBirthdayLabel", Description = "PersonBirthdayDescription")]
		[UIAttribute("UIAttribute_NullDisplayText", ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = "PersonBirthdayNullDisplayText")]
		public DateTimeOffset? Birthday;


		[DataType(DataType.Text)]
		[UIHint("COMBOBOX")]
		[Display(ResourceType = typeof(Resources), Name = "PersonDepartmentLabel", Description = "PersonDepartmentDescription")]
		[UIAttribute("UIAttribute_NullDisplayText", ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = "PersonDepartmentNullDisplayText")]
		public Department Department;


		/// <summary>
		/// The image texts use ResourceType and ResourceName rather than the ErrorMessage form, but
		/// they still name entries in Resources.
		/// </summary>
		[DataType(DataType.ImageUrl)]
		[UIHint("IMAGE")]
		[Display(ResourceType = typeof(Resources), Name = "PersonImageLabel", Description = "PersonImageDescription")]
		[UIAttribute("UIAttribute_NullText", ResourceType = typeof(Resources), ResourceName = "PersonSelectImageText")]
		[UIAttribute("UIAttribute_DialogText", ResourceType = typeof(Resources), ResourceName = "PersonSelectImageDialogText")]
		[UIAttribute("UIAttribute_Filter", ResourceType = typeof(Resources), ResourceName = "PersonSelectImageDialogFilter")]
		public BitmapSource Image;
	}
}
