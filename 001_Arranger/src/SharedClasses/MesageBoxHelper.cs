/*
 * Declares message box results and button sets, the event delegate for input message boxes, and
 * screen transition states.
 */
namespace SharedClasses
{
  public enum MessageBoxResult
  {
    None,
    OK,
    Cancel,
    Yes,
    No
  }

  public enum MessageBoxButton
  {
    OK,
    OKCancel,
    YesNo,
    YesNoCancel
  }

  public delegate void Input_MessageBoxEventHandler(object sender, Input_MessageBoxEventArgs e);

  public enum ScreenState
  {
    TransitionOn,
    Active,
    TransitionOff,
    Hidden,
  }
}
