using UnityEngine;

// Moves the mouse pointer (a device here: the position is only recorded).
public static class CursorControl
{
    public static Vector2 LastLocalCursorPos { get; private set; }

    public static void SetLocalCursorPos(Vector2 pos)
    {
        LastLocalCursorPos = pos;
    }
}
