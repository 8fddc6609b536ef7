/// <summary>
/// Four-way direction values, in declared order Up, Down, Left, Right.
/// </summary>
public enum Direction
{
    Up, Down, Left, Right
}
