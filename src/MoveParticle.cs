/*
 * Replays particle system p every timeSpine seconds while Open is set; closing resets the timer,
 * so reopening waits a full interval.
 */
using UnityEngine;

public class MoveParticle : MonoBehaviour
{
    [Range(0,0.2f)]
    public float timeSpine;
    public ParticleSystem p;

    private float time;

    public bool Open;

    // Update is called once per frame
    void Update()
    {
        if (Open)
        {
            time+=Time.deltaTime;
            if (time > timeSpine)
            {
                p.Play();
                time = 0;
            }
        }
        else
        {
            time = 0;
        }

    }

    public void SetPSize(int size)
    {
        // MainModule is a struct view onto p, so setting the copy still changes p.
        var main = p.main;
        main.startSize = size;
    }

    public void SetPLife(float life)
    {
        var main = p.main;
        main.startLifetime = life;
    }
}
