/*
 * Turns a player's status snapshot into visuals on the character model. UpdateState sets the dead
 * flag from the main status, toggles the invincible, lightning, soul-swap and fight effects from
 * the extra statuses, then picks one material for all skinned meshes. Each effect method acts only
 * when its flag changes, so repeated calls with the same status only redo the material check.
 * Effect objects other than soul swap are created once and then shown or hidden.
 */
using UnityEngine;

public class CandyCharacterState : PlayerStateAbstract
{
    /// <summary>
    /// These flags mirror which effects are currently shown and gate each show and cancel method,
    /// so repeated calls do nothing.
    /// </summary>
    bool isDead, isInvincible, isLightning, isSoulSwap, isFight;
    public Material M_Normal, M_Dead, M_Invincible, M_Lightning;
    SkinnedMeshRenderer[] meshes;

    GameObject lightningGO, invincibleGO, soulSwapGO, fightGO;
    private void Awake()
    {
        meshes = this.GetComponentsInChildren<SkinnedMeshRenderer>();
    }

    public override void UpdateState(UnityPlayer player)
    {
        // A null extra_status list counts as no extra statuses, so every effect gets cancelled.
        bool CheckExtraStatus(PlayerExtraStatus status)
        {
            return player.extra_status != null && player.extra_status.Contains(status);
        }

        switch (player.status)
        {
            case PlayerStatus.PlayerStatusAlive:
                Normal();
                break;
            case PlayerStatus.PlayerStatusDead:
                Death();
                // Tells the UI character with this player id to switch to state 1, its cry state;
                // this is sent on every dead update, and the receiver ignores a state it is
                // already in.
                SingletonMonobehaviour<MessageCenter>.Instance.SendMessage(new CharacterUIStateMessage()
                {
                    CharacterUIState = 1,
                    PlayerId = player.id
                });
                break;
            default:
                Normal();
                break;
        }

        if (CheckExtraStatus(PlayerExtraStatus.PlayerStatusInvincible))
        {
            Invincible();
        }
        else
        {
            CancelInvincible();
        }

        if (CheckExtraStatus(PlayerExtraStatus.PlayerStatusLighting))
        {
            Lightning();
        }
        else
        {
            CancelLightning();
        }

        if (CheckExtraStatus(PlayerExtraStatus.PlayerStatusSoulSwap))
        {
            SoulSwap();
        }
        else
        {
            CancelSoulSwap();
        }

        if (CheckExtraStatus(PlayerExtraStatus.PlayerStatusFight))
        {
            Fight();
        }
        else
        {
            CancelFight();
        }

        // Material priority: dead beats lightning, which beats normal; invincible, soul swap and
        // fight change only effect objects, not the material. Assigning only on change avoids
        // needless material writes.
        for (int i = 0; i < meshes.Length; i++)
        {
            if (isDead)
            {
                if (meshes[i].sharedMaterial != M_Dead)
                {
                    meshes[i].sharedMaterial = M_Dead;
                }
            }
            else if (isLightning)
            {
                if (meshes[i].sharedMaterial != M_Lightning)
                {
                    meshes[i].sharedMaterial = M_Lightning;
                }
            }
            else
            {
                if (meshes[i].sharedMaterial != M_Normal)
                {
                    meshes[i].sharedMaterial = M_Normal;
                }
            }
            }
    }

    /// <summary>
    /// Normal only clears the dead flag; the material change happens at the end of UpdateState.
    /// </summary>
    public override void Normal()
    {
        isDead = false;
    }

    public override void Death()
    {
        isDead = true;
    }

    public override void Invincible()
    {
        if (!isInvincible)
        {
            isInvincible = true;
            if (invincibleGO == null)
            {
                // Created as a child at the character's origin so it follows the character; later
                // activations reuse it.
                invincibleGO = Instantiate(Resources.Load<GameObject>("Particles/Shield_gold"), transform);
                invincibleGO.transform.localPosition = Vector3.zero;
            }
            else
            {
                if (!invincibleGO.activeSelf)
                {
                    invincibleGO.SetActive(true);
                }
            }
        }
    }

    public override void CancelInvincible()
    {
        if (isInvincible)
        {
            isInvincible = false;
            if (invincibleGO != null)
            {
                invincibleGO.SetActive(false);
            }
        }
    }

    public override void Lightning()
    {
        if (!isLightning)
        {
            isLightning = true;
            if (lightningGO == null)
            {
                lightningGO = Instantiate(Resources.Load<GameObject>("Particles/Lightning"), transform);
                lightningGO.transform.localPosition = new Vector3(0, -0.7f, 0);
            }
            else
            {
                if (!lightningGO.activeSelf)
                {
                    lightningGO.SetActive(true);
                }
            }
        }
    }

    public override void CancelLightning()
    {
        if (isLightning)
        {
            isLightning = false;
            if (lightningGO != null && lightningGO.activeSelf)
            {
                lightningGO.SetActive(false);
            }
        }
    }

    public override void SoulSwap()
    {
        if (!isSoulSwap)
        {
            isSoulSwap = true;
            // Unlike the other effects, soul swap is not parented: it spawns at the character's
            // current position and stays there, and cancel destroys it rather than hiding it, so
            // each activation makes a new instance.
            soulSwapGO = GameObject.Instantiate(Resources.Load<GameObject>("Particles/soulswap"));
            soulSwapGO.transform.position = transform.position;
        }
    }

    public override void CancelSoulSwap()
    {
        if(isSoulSwap)
        {
            isSoulSwap = false;
            if(soulSwapGO != null)
            {
                Destroy(soulSwapGO);
                soulSwapGO = null;
            }
        }
    }

    public override void Fight()
    {
        if (!isFight)
        {
            isFight = true;
            if (fightGO == null)
            {
                // Placed 0.7 units above the origin, where the lightning effect sits 0.7 below.
                fightGO = Instantiate(Resources.Load<GameObject>("Particles/fight"), transform);
                fightGO.transform.localPosition = new Vector3(0, 0.7f, 0);
            }
            else
            {
                if (!fightGO.activeSelf)
                {
                    fightGO.SetActive(true);
                }
            }
        }
    }

    public override void CancelFight()
    {
        if (isFight)
        {
            isFight = false;
            if (fightGO != null)
            {
                fightGO.SetActive(false);
            }
        }
    }
}
