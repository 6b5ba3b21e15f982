/*
 * Turns a player's directional input into facing and motion through a CharacterController while
 * CanMove is true. Each frame it picks one of eight yaw angles, rotates the object and moves it
 * forward at moveS. When moveS changes, it switches the dust particles and the animator between
 * idle and the team's run flag. Player.Hit zeroes moveS and clears CanMove, and Reset returns the
 * visuals to idle.
 */
using UnityEngine;



public class PlayerMoveController : MonoBehaviour
{
    public bool CanMove = false;
    public float moveSpeed;

    public Player Owner;
    MoveParticle moveParticle;

    Vector3 fowardDir;
    CharacterController cc;

    /// <summary>
    /// Speed applied this frame: moveSpeed while a direction is held, otherwise 0.
    /// </summary>
    internal float moveS;

    Animator animator;

    private void Awake()
    {
        cc = GetComponent<CharacterController>();
        animator = GetComponent<Animator>();
        moveParticle = gameObject.AddComponent<MoveParticle>();
        ParticleSystem p = Instantiate(Resources.Load<GameObject>("particles/movePaticle"), transform).GetComponent<ParticleSystem>();
        moveParticle.p = p;
        moveParticle.timeSpine = 0.2f;
        p.transform.localPosition = Vector3.zero;
        p.transform.localEulerAngles = new Vector3(0, 90, 0);
        // Owner is read from this same GameObject, so Player and this controller must sit on one
        // object.
        Owner = GetComponent<Player>();

        // This overrides any moveSpeed value set in the inspector.
        moveSpeed = 2f;
    }

    /// <summary>
    /// -1 matches no real speed, so the first update with CanMove set applies the idle or run
    /// visuals.
    /// </summary>
    float lastMoves = -1;

    void Update()
    {
        if (CanMove)
        {
            // Yaw 0 faces +z for Up and 90 faces right, with diagonals at 45 and 135. Left is
            // tested first, so Left with Right stops only while Up and Down are both released, and
            // with a side key Up wins over Down.
            if (Owner.playerInput.Left())
            {
                if (Owner.playerInput.Up())
                {
                    this.fowardDir = new Vector3(0, -45, 0);

                    moveS = moveSpeed;
                }
                else if (Owner.playerInput.Down())
                {
                    this.fowardDir = new Vector3(0, -135, 0);
                    moveS = moveSpeed;
                }
                else if (Owner.playerInput.Right())
                {
                    // Opposite keys cancel out. fowardDir keeps its last value, so the player
                    // keeps facing the same way.
                    moveS = 0;
                }
                else
                {
                    this.fowardDir = new Vector3(0, -90, 0);
                    moveS = moveSpeed;
                }

            }
            else if (Owner.playerInput.Right())
            {
                if (Owner.playerInput.Up())
                {
                    this.fowardDir = new Vector3(0, 45, 0);
                    moveS = moveSpeed;
                }
                else if (Owner.playerInput.Down())
                {
                    this.fowardDir = new Vector3(0, 135, 0);
                    moveS = moveSpeed;
                }
                else
                {
                    this.fowardDir = new Vector3(0, 90, 0);
                    moveS = moveSpeed;
                }


            }
            else if (Owner.playerInput.Up())
            {
                if (Owner.playerInput.Down())
                {

                    moveS = 0;
                }
                else
                {
                    this.fowardDir = new Vector3(0, 0, 0);

                    moveS = moveSpeed;
                }


            }
            else if (Owner.playerInput.Down())
            {
                this.fowardDir = new Vector3(0, 180, 0);

                moveS = moveSpeed;
            }
            else
            {
                moveS = 0;
            }

            transform.localRotation = Quaternion.Euler(this.fowardDir);
            // SimpleMove applies gravity and takes a speed in units per second, so a moveS of 2
            // covers about two units each second.
            cc.SimpleMove(transform.forward * moveS);

            // The visuals switch only when the speed changes, not on every frame.
            if (lastMoves != moveS)
            {
                lastMoves = moveS;
                if (moveS > 0)
                {
                    moveParticle.Open = true;

                    animator?.SetBool("idle", false);
                    // P1 uses the run1 flag, and any other team uses run3.
                    animator?.SetBool((Owner.teamType == TeamType.P1 ? "run1" : "run3"), true);
                }
                else
                {
                    
                    moveParticle.Open = false;
                    animator?.SetBool("idle", true);
                    animator?.SetBool((Owner.teamType == TeamType.P1 ? "run1" : "run3"), false);

                    
                }
            }
        }



    }

    /// <summary>
    /// Stops the player in the idle state; lastMoves is set to that stop, so moving again turns the
    /// particles and run animation back on.
    /// </summary>
    public void Reset()
    {
        this.CanMove = false;
        this.moveParticle.Open = false;
        this.animator?.SetBool("idle", true);
        this.animator?.SetBool((Owner.teamType == TeamType.P1 ? "run1" : "run3"), false);
        this.lastMoves = 0;
    }



}
