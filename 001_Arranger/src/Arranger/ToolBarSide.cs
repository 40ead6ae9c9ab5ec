/*
 * Declares the three sides a tool bar can take: left, right and bottom.
 */
namespace Arranger
{
  public enum ToolBarSide { Left, Right, Bottom }
}
