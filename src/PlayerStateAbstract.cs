/*
 * Contract for components that show a player's status. UpdateState receives a UnityPlayer, and the
 * other methods enter states, with matching cancel methods for invincible, lightning, soul swap
 * and fight.
 */
using UnityEngine;

public abstract class PlayerStateAbstract : MonoBehaviour
{
    

    public abstract void UpdateState(UnityPlayer player);

    public abstract void Normal();

    public abstract void Death();

    public abstract void Invincible();

    public abstract void CancelInvincible();

    public abstract void Lightning();
    public abstract void CancelLightning();

    public abstract void SoulSwap();

    public abstract void CancelSoulSwap();

    public abstract void Fight();

    public abstract void CancelFight();
  

}
