/// <summary>
/// Input action ids. Each equals the id of the touch controller element that drives it, and the
/// accelerometer tilt is written to element 1, Horizontal.
/// </summary>
public enum DefaultActionId
{
    Vertical = 0,
    Horizontal = 1,
    Jump = 2,
    Cancel = 3,
    Restart = 4
}
