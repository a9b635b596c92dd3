/*
 * Data-annotation metadata for a person, with Id, Name, Birthday, Department and Image. Labels,
 * descriptions, validation messages and null display texts are given as resource keys that are
 * looked up in Properties.Resources. This lets each text follow the current UI culture.
 */
using System.ComponentModel.DataAnnotations;
using Demo.Properties;
using Thinktecture.UIAnnotations;

namespace Demo
{
  public class PersonMetadata
  {
    /// <summary>
    /// DisplayFormat shows an Id of 42 as "#42".
    /// </summary>
    [DisplayFormat(DataFormatString="#{0}")]
    [Required]
    [Editable(false)]
    [Display(Name="PersonIdLabel",Description="PersonIdDescription",ResourceType=typeof(Properties.Resources))]
    public int Id { get; set; }

    /// <summary>
    /// Name is required, with a localized error message, and may hold at most 10 characters.
    /// </summary>
    [Editable(true)]
    [Required(ErrorMessageResourceType = typeof(Properties.Resources), ErrorMessageResourceName = "PersonValidationNameMandatory")]
    [StringLength(10)]
    [Display(Name="PersonNameLabel",Description="PersonNameDescription",ResourceType=typeof(Properties.Resources))]
    [LocalizableDisplayFormat(NullDisplayText="PersonNameNullDisplayText",ResourceType=typeof(Properties.Resources))]
    public string Name { get; set; }

    [Display(Name="PersonBirthdayLabel",Description="PersonBirthdayDescription",ResourceType=typeof(Properties.Resources))]
    [LocalizableDisplayFormat(NullDisplayText="PersonBirthdayNullDisplayText",ResourceType=typeof(Properties.Resources))]
    public System.DateTime Birthday { get; set; }

    /// <summary>
    /// Links the person to a Department: the key on this side is the Department member, and the key
    /// on the other side is Department's Name.
    /// </summary>
    [Association("Department", "Department", "Name")]
    [LocalizableDisplayFormat(NullDisplayText = "PersonDepartmentNullDisplayText", ResourceType = typeof(Properties.Resources))]
    [Required(ErrorMessageResourceType = typeof(Properties.Resources), ErrorMessageResourceName = "PersonValidationDepartmentMandatory")]
    [Display(Name = "PersonDepartmentLabel", Description = "PersonDepartmentDescription", ResourceType = typeof(Properties.Resources))]
    public Department Department { get; set; }

    /// <summary>
    /// Image has only a display label and description, with no validation rules or null text.
    /// </summary>
    [Display(Name = "PersonImageLabel", Description = "PersonImageDescription", ResourceType = typeof(Properties.Resources))]
    public System.Windows.Media.ImageSource Image { get; set; }

  }
}
