/*
 * Shows one server player as a character. UpdatePlayer stores the data, sets the target position
 * and facing, passes the data to the state component and sizes the movement particles. Update then
 * eases the object toward the target each frame and switches the idle and run animations. player
 * must be set through UpdatePlayer before the first Update reads its team.
 */
using UnityEngine;

public class NetPlayer : MapGameObject
{
    public UnityPlayer player;
    private Vector3 targetPostion;

    /// <summary>
    /// Server (x, y) maps to world (x - 0.5, 0, y - 0.5): position (3, 4) targets (2.5, 0, 3.5).
    /// </summary>
    private Vector3 offset = new Vector3(-0.5f, 0, -0.5f);

    private float moveSpeed = 10;

    private Animator animator;
    private PlayerStateAbstract playerState;
    private SkinnedMeshRenderer[] meshs;
    private MoveParticle moveP;

    private void Awake()
    {
        animator = GetComponent<Animator>();
        meshs = GetComponentsInChildren<SkinnedMeshRenderer>();
        playerState = GetComponent<PlayerStateAbstract>();
        moveP = Instantiate(Resources.Load<GameObject>("MoveP"), transform).GetComponent<MoveParticle>();
    }

    public void UpdatePlayer(UnityPlayer player)
    {
        this.player = player;
        UpdateTransform();
        UpdateAnimator();
        playerState.UpdateState(player);
        UpdateMoveParticle();
    }

    public void UpdateTransform()
    {
        targetPostion.x = player.position.x;
        targetPostion.y = 0;
        targetPostion.z = player.position.y;
        targetPostion += offset;
        // DirectionNone and unlisted values keep the current facing.
        switch (player.direction)
        {
            case Direction.DirectionNone:
                break;
            case Direction.DirectionUp:
                transform.forward = Vector3.forward;
                break;
            case Direction.DirectionDown:
                transform.forward = Vector3.back;
                break;
            case Direction.DirectionLeft:
                transform.forward = Vector3.left;

                break;
            case Direction.DirectionRight:
                transform.forward = Vector3.right;

                break;
            default:
                break;
        }
    }

    public void UpdateAnimator()
    {
    }


    Vector3 lastFPos;
    Vector3 nextFPos;

    private void Update()
    {

        float distance = Vector3.Distance(transform.localPosition, targetPostion);
        // Gaps of 2 units or more snap at once, as do gaps of 0.01 or less, so the approach ends
        // instead of shrinking forever.
        if (distance >= 2 || distance <= 0.01f)
        {
            nextFPos = targetPostion;
        }
        else
        {
            // Each frame covers deltaTime times 10 of the remaining gap, about a sixth at 60
            // frames per second.
            nextFPos = Vector3.Lerp(transform.localPosition, targetPostion, Time.deltaTime * moveSpeed);
        }
        // A position unchanged since last frame means idle; the run flag is run1 for blue and run3
        // for any other team.
        if (lastFPos == nextFPos)
        {
            moveP.Open = false;
            animator?.SetBool("idle", true);
            animator?.SetBool(player.team==Team.TeamBlue?"run1":"run3", false);
        }
        else
        {
            moveP.Open = true;
            animator?.SetBool("idle", false);
            animator?.SetBool(player.team==Team.TeamBlue?"run1":"run3", true);
        }
        lastFPos = nextFPos;
        transform.localPosition = nextFPos;
    }


    public void UpdateMoveParticle()
    {
        // The boots count sets particle size: 0 or less gives 0, 1 to 4 gives 1, and 5 or more
        // gives 2.
        if (player.agilitybootscount <= 0)
        {
            moveP.SetPSize(0);
            return;
        }
        if (player.agilitybootscount < 5)
        {
            moveP.SetPSize(1);
            moveP.SetPLife(0.5f);
        }
        else
        {
            moveP.SetPSize(2);
            moveP.SetPLife(0.5f);
        }
    }
}
