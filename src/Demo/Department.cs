/*
 * Plain department with a name, referenced by person metadata.
 */
namespace Demo
{
  public class Department
  {
    public string Name { get; set; }
  }
}
