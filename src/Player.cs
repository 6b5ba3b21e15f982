/*
 * Grid-based player piece. Each frame it rounds its local x and z to grid cells stored in Pos, and
 * it asks LevelManager for a bomb when its input says so. Hit turns its meshes black and stops
 * movement for two seconds, after which EnableMove restores both.
 */
using UnityEngine;



/// <summary>
/// 玩家类
/// </summary>
public class Player : MapGameObject
{
    public TeamType teamType;

    [HideInInspector]
    public IPlayerInput playerInput;

    [HideInInspector]
    public PlayerMoveController MoveController;

    private LevelManager levelManager;

    void Start()
    {
        levelManager = FindFirstObjectByType<LevelManager>();
    }


    void Update()
    {
        CheckSelfPos();
        if (playerInput.CreateBoom())
        {
          levelManager.CreateBoom(this);
        }
    }

    void CheckSelfPos()
    {
        Vector3 p = transform.localPosition;

        // Adding 0.5 before truncating rounds to the nearest cell for non-negative coordinates:
        // 2.6 gives 3, and 2.4 gives 2.
        Pos.x = (int)(p.x + 0.5f);
        Pos.y = (int)(p.z + 0.5f);
 
    }

    public void Hit()
    {
        foreach (SkinnedMeshRenderer item in GetComponentsInChildren<SkinnedMeshRenderer>())
        {
            item.material.color = Color.black;
        }

        this.MoveController.CanMove = false;
        this.MoveController.moveS = 0;

        // Cancelling first restarts the two-second timer when the player is hit again while
        // already stunned.
        CancelInvoke("EnableMove");
        Invoke("EnableMove", 2);
    }

    public void EnableMove()
    {
        this.MoveController.CanMove = true;
        foreach (SkinnedMeshRenderer item in GetComponentsInChildren<SkinnedMeshRenderer>())
        {
            item.material.color = Color.white;
        }
    }
    
}
