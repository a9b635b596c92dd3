/*
 * Holds one level of undo and redo text in a text box's Tag; null means nothing is stored.
 */
namespace Thinktecture.UIAnnotations
{
  public class UndoContainer
  {
    string _undo;
    string _redo;

    public string UndoText
    {
      set { _undo = value; }
      get { return _undo; }
    }

    public string RedoText
    {
      set { _redo = value; }
      get { return _redo; }
    }
  }
}
