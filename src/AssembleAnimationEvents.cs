/*
 * Forwards the assembling animator's AssembleAnimationFinished animation event to subscribers of
 * OnAssembleAnimationFinished.
 */
using System;
using UnityEngine;

public class AssembleAnimationEvents : MonoBehaviour
{
    public EventHandler OnAssembleAnimationFinished = delegate
    { };

    private void AssembleAnimationFinished()
    {
        OnAssembleAnimationFinished(this, new EventArgs());
    }
}
