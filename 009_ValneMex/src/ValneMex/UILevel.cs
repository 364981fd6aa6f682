/*
 * Five ordered UI levels, from no dialogs (1) to full UI (5).
 */
namespace ValneMex
{
  public enum UILevel
  {
    NoDialogs = 1,
    CriticalDialogs = 2,
    MajorDialogs = 3,
    MinorDialogs = 4,
    MaxUI = 5
  }
}
