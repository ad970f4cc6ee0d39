/*
 * Classifies a drag into left, right, up or down. Init records the start position and time, and
 * CheckDirection is then called with each new position. Once the straight-line distance exceeds
 * intervalLenght within one second of Init, the dominant axis fixes the direction. That direction
 * stays latched until the next Init. N means no direction has been decided yet.
 */
using UnityEngine;

public static class Direction
{
    public enum EDirection
    {
        N = 0,
        L,
        R,
        U,
        D
    }

    private static EDirection direction = EDirection.N;
    private static Vector3 initPosition;
    private static float initClickTime;
    public static float intervalLenght;

    public static void Init(Vector3 position)
    {
        direction = EDirection.N;
        initPosition = position;
        initClickTime = Time.realtimeSinceStartup;

        // The threshold is computed as 2 millimetres on the scene camera only while it is not
        // already positive.
        if (intervalLenght <= 0)
        {
            intervalLenght = PriveLio.BMTool.ConvertMillimeterToWorldLength(Scene.SceneCamera, 2);
        }
    }

    public static EDirection CheckDirection(Vector3 position)
    {
        if (direction == EDirection.N)
        {
            var xLength = Mathf.Pow(initPosition.x - position.x, 2);
            var yLength = Mathf.Pow(initPosition.y - position.y, 2);
            var straightLineLength = Mathf.Sqrt(xLength + yLength);
            var duringTime = Time.realtimeSinceStartup - initClickTime;

            // Time is measured in real seconds since Init. After one second no new direction is
            // chosen, but a latched one is still returned.
            if (straightLineLength > intervalLenght && duringTime <= 1)
            {
                // Ties go to the horizontal axis. For example, a move of (3, 3) has distance about
                // 4.24 and equal squared lengths, so it becomes L or R.
                if (xLength >= yLength) // x direction
                {
                    if (initPosition.x > position.x) // move to left
                        direction = EDirection.L;
                    else // move to right
                        direction = EDirection.R;
                }
                else // y direction
                {
                    if (initPosition.y > position.y) // move to down
                        direction = EDirection.D;
                    else // move to up
                        direction = EDirection.U;
                }
            }
        }
        return direction;
    }
}
