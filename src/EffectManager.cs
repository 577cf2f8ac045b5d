/*
 * Drives one pooled animated effect: Play activates it, its animator follows the game's pause and
 * speed, and once OnAnimationEnd or Finished is called it deactivates and returns itself to its
 * pool.
 */
using UnityEngine;
using System.Collections;

public class EffectManager : MonoBehaviour {
    private Animator animator;

    [System.NonSerialized]
    public EffectPool pool;

    void Awake()
    {
        animator = GetComponent<Animator>();
    }

    void Update()
    {
        // The animator is frozen while paused unless a single step is requested.
        if (GameSpace.instance.paused && !GameSpace.instance.step)
        {
            animator.speed = 0;
        }
        else
        {
            animator.speed = GameSpace.instance.SPEED_MULTIPLE;
        }
    }

    public void Play()
    {
        gameObject.SetActive(true);
        animator.Play("Animation");
    }

    public void Finished()
    {
        OnAnimationEnd();
    }

    public void OnAnimationEnd()
    {
        StartCoroutine("Delay");
    }

    IEnumerator Delay()
    {
        // Deactivation waits for the end of the frame; pool is set by EffectPool when it creates
        // the effect.
        yield return new WaitForEndOfFrame();
        gameObject.SetActive(false);
        pool.PoolEffect(this);
    }
}
