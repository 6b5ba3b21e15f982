/*
 * Drives one player's character animation from messages. It listens for UI-state and live-state
 * messages and ignores those for other player ids; state requests go to the animator's state
 * integer but are throttled by timeCount, and alive or dead switches swap the mesh materials.
 * Update also falls back to idle after minTime and to scratch after maxTime.
 */
using UnityEngine;

public class CandyCharacterUIState : MonoBehaviour
{
    const int idle = 0;
    const int cry = 1;
    const int hello = 2;
    const int scratch = 3;

    /// <summary>
    /// 状态切换最短时间
    /// </summary>
    float minTime = 2;

    /// <summary>
    /// 随机做动作时间
    /// </summary>
    float maxTime = 5;

    Animator animator;

    int currentState = 0;

    float timeCount = 0;

    public int PlayerId;

    public Material dead_m, normal_m;

    SkinnedMeshRenderer[] skinnedMeshRenderers;

    bool isDead;

    bool CanChangeState()
    {
        return timeCount >= minTime;
    }

    private void Awake()
    {
        animator = GetComponent<Animator>();
        skinnedMeshRenderers = GetComponentsInChildren<SkinnedMeshRenderer>(true);
        isDead = false;
    }

    void Start()
    {
        // Registered in Start and removed in OnDestroy; the null-conditional skips unregistering
        // when Instance is null.
        SingletonMonobehaviour<MessageCenter>.Instance.RegisterMessage("characterUIState", OnStateMessage);
        SingletonMonobehaviour<MessageCenter>.Instance.RegisterMessage("characterLiveState", OnLiveStatusMessage);
    }

    private void OnDestroy()
    {
        SingletonMonobehaviour<MessageCenter>.Instance?.UnRegisterMessage("characterUIState", OnStateMessage);
        SingletonMonobehaviour<MessageCenter>.Instance?.UnRegisterMessage("characterLiveState", OnLiveStatusMessage);
    }

    void OnStateMessage(UnityMessageBase message)
    {
        var msg = message as CharacterUIStateMessage;
        if (msg != null && msg.PlayerId == PlayerId)
        {
            ChangeState(msg.CharacterUIState);
        }
    }

    void OnLiveStatusMessage(UnityMessageBase message)
    {
        var msg = message as CharacterLiveStateMessage;
        if(msg!=null && msg.PlayerId == PlayerId)
        {
            // Any status other than alive counts as dead.
            switch(msg.PlayerStatus)
            {
                case PlayerStatus.PlayerStatusAlive:
                    ALive();
                    break;
                default:
                    Dead();
                    break;
            }
        }
    }

    private void ALive()
    {
        // The isDead guard makes repeated alive or dead messages skip the material loop.
        if(isDead)
        {
            isDead = false;
            for (int i = 0; i < skinnedMeshRenderers.Length; i++)
            {
                if (skinnedMeshRenderers[i].sharedMaterial != normal_m)
                {
                    skinnedMeshRenderers[i].sharedMaterial = normal_m;
                }
            }
        }
    }

    private void Dead()
    {
        if(!isDead)
        {
            isDead = true;
            for (int i = 0; i < skinnedMeshRenderers.Length; i++)
            {
                if (skinnedMeshRenderers[i].sharedMaterial != dead_m)
                {
                    skinnedMeshRenderers[i].sharedMaterial = dead_m;
                }
            }
        }
    }

    void ChangeState(int state)
    {
        // A change needs at least minTime seconds since the last one and a different state; a
        // rejected request is dropped, not queued.
        if (CanChangeState() && currentState != state)
        {
            animator.SetInteger("state", state);
            currentState = state;
            timeCount = 0;
        }
    }

    public void Idle()
    {

        ChangeState(idle);
    }

    public void Cry()
    {

        ChangeState(cry);
    }

    public void Hello()
    {
        ChangeState(hello);
    }

    public void Scratch()
    {
        ChangeState(scratch);
    }

    private void Update()
    {
        timeCount += Time.deltaTime;
        // Example: scratch is set and timeCount resets; at 2 s Idle switches back and resets
        // again; idle then holds until 5 s, when Scratch fires. Idle leaves timeCount running when
        // already idle, which is what lets it reach maxTime.
        if (timeCount >= minTime)
        {
            Idle();
        }

        if (timeCount >= maxTime)
        {
            Scratch();
        }
    }
}
