/*
 * Shows a character's end-of-match reaction: Win sets the animator's win flag and hides any cry
 * effect, while Defeat clears the flag and shows a cry particle attached to the head bone.
 */
using UnityEngine;

public class CandyCharacterResultState : AbCharacterResultState
{
    Animator animator;

    GameObject cry;
    public override void Defeat()
    {
        if (animator == null)
        {
            animator = GetComponent<Animator>();
        }
        animator.SetBool("win", false);

        if (cry == null)
        {
            // The cry effect is created on the first defeat and reused afterwards; it is parented
            // to any child named Bip002 Head, and all its parts take this character's layer so
            // they render with it.
            cry = Instantiate(Resources.Load<GameObject>("Particles/CryParticle"));
            Transform[] transforms = this.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < transforms.Length; i++)
            {
                if (transforms[i].name == "Bip002 Head")
                {
                    cry.transform.SetParent(transforms[i]);
                    cry.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
                }
            }
            Transform[] sub_transforms = cry.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < sub_transforms.Length; i++)
            {
                sub_transforms[i].gameObject.layer = this.gameObject.layer;
            }
        }
        cry.SetActive(true);
    }

    public override void Win()
    {
        if (animator == null)
        {
            animator = GetComponent<Animator>();
        }

        animator.SetBool("win", true);
        if (cry != null)
        {
            cry.SetActive(false);
        }
    }
}
