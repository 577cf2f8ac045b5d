/*
 * Reuses finished effects from a stack and instantiates the prefab only when the stack is empty;
 * effects push themselves back after finishing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EffectPool : MonoBehaviour {
    private Stack<EffectManager> effectStack = new Stack<EffectManager>();

    public GameObject effectPrefab;

	public EffectManager GetEffect(Vector3 position)
    {
        EffectManager effect;
        if (effectStack.Count > 0)
        {
            effect = effectStack.Pop();
            effect.transform.position = position;
        }
        else {
            // New instances are parented under the pool and linked to it so that they can return;
            // the prefab must carry an EffectManager.
            effect = ((GameObject)Instantiate(effectPrefab)).GetComponent<EffectManager>();
            effect.pool = this;
            effect.transform.parent = transform;
            effect.transform.position = position;
        }
        effect.Play();
        return effect;
    }

    public void PoolEffect(EffectManager effect){
        effectStack.Push(effect);
    }

    public int GetPoolCount()
    {
        return effectStack.Count;
    }
}
