/*
 * Holds a person's id, name, birthday, department and image, and raises PropertyChanged with the
 * property's name on every set, even when the value is unchanged, so bound views refresh. Setters
 * accept any value, and problems are only reported through IDataErrorInfo. The indexer checks Id,
 * Name and Department for one named column, or all three when the column is null or empty. Error
 * reuses that all-columns check.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Windows.Media;


namespace Demo
{
  public partial class Person : INotifyPropertyChanged, IDataErrorInfo
  {
    private int _id;
    public int Id
    {
      get { return _id; }

      set
      {
        _id = value;
        OnPropertyChanged("Id");
      }
    }


    private string _name;
    public string Name
    {
      get { return _name; }

      set
      {
        _name = value;
        OnPropertyChanged("Name");
      }
    }


    private DateTime _birthday;
    public DateTime Birthday
    {
      get { return _birthday; }

      set
      {
        _birthday = value;
        OnPropertyChanged("Birthday");
      }
    }


    private Department _department;
    public Department Department
    {
      get { return _department; }

      set
      {
        _department = value;
        OnPropertyChanged("Department");
      }
    }


    private ImageSource _image;
    public ImageSource Image
    {
      get { return _image; }

      set
      {
        _image = value;
        OnPropertyChanged("Image");
      }
    }

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;
    protected virtual void OnPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }
    #endregion

    #region IDataErrorInfo Members
    
    [Display(AutoGenerateField=false)]
    public string Error
    {
      // Passing the empty string makes the indexer run every check, so Error lists all failures at
      // once.
      get { return this[string.Empty]; }
    }

    [Display(AutoGenerateField=false)]
    public string this[string columnName]
    {
      get
      {
        // Each failing check appends its message plus NewLine; for example, Id = 0 and Name = null
        // with a department set gives the Id message, NewLine, the Name message and NewLine before
        // the trim below.
        string error = string.Empty;

        // Any other column name, such as Birthday or Image, matches none of these checks and
        // yields an empty string.
        if ((string.IsNullOrEmpty(columnName)) || (columnName == "Id"))
        {
          if (Id < 1) error += Properties.Resources.PersonValidationIdMandatory + System.Environment.NewLine;
        }

        if ((string.IsNullOrEmpty(columnName)) || (columnName == "Name"))
        {
          if (string.IsNullOrEmpty(Name)) error += Properties.Resources.PersonValidationNameMandatory + System.Environment.NewLine;
        }

        if ((string.IsNullOrEmpty(columnName)) || (columnName == "Department"))
        {
          if (Department == null) error += Properties.Resources.PersonValidationDepartmentMandatory + System.Environment.NewLine;
        }

        // Drops the trailing NewLine, whatever its length. For example, two failures give
        // "A" + NewLine + "B".
        if (error.Length > 0) error = error.Substring(0, error.Length - System.Environment.NewLine.Length);
        return error;
      }
    }
    #endregion
  }
}
