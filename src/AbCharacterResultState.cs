/*
 * Base component for a character's reaction to a match win or defeat.
 */
using UnityEngine;

public abstract class AbCharacterResultState : MonoBehaviour
{
    public abstract void Win();
    public abstract void Defeat();
}
