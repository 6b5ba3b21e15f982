/*
 * Holds the two player cards, P1 and P2, for one team's display.
 */
using UnityEngine;

public class TeamInfoUI : MonoBehaviour
{
    public PlayerCardUI P1;
    public PlayerCardUI P2;
}
