/*
 * Tutorial steps, with None as the zero default and Completed last.
 */
using UnityEngine;

public enum ETutorialTask {
    None,
    TurnLeft,
    TurnRight,
    Acceleration,
    MealEating,
    EnemyKill,
    Completed,
}
