/*
 * Switches an animated object between animation and physics, and blends back smoothly. In
 * whole-hierarchy mode the animator is disabled, the pose is snapshotted and physics is enabled;
 * blending back freezes physics, then lerps from the current pose to that snapshot before
 * re-enabling the animator. In substitution mode each listed transform gets a physics clone shown
 * in its place, which is later lerped onto the original and hidden. Both blends run as coroutines
 * over the given number of seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PhysicsAnimationBlender : MonoBehaviour
{

    
    HierarchyCache animationHierarchy;


    public Transform[] substitutions;
    Dictionary<Transform, HierarchySubstitution> substitutionsMap;
    
    [SerializeField] Animator animator;

    void Awake ()
    {
        animationHierarchy = new HierarchyCache();
        // This initial snapshot gives BlendAllChildrenToAnimation a target even if physics mode
        // was never entered.
        animationHierarchy.SaveHierarchyCache(gameObject);
        substitutionsMap = new Dictionary<Transform, HierarchySubstitution>();

    }

    public void SetAllSubstitutionsToSimulatePhysics()
    {
        foreach (var t in substitutions)
        {
            HierarchySubstitution sub;
            // A clone is made once per transform and reused on later calls; blending back hides it
            // but does not destroy it.
            if (!substitutionsMap.TryGetValue(t, out sub))
            {
                sub = new HierarchySubstitution();
                sub.DuplicateHierarchy(t.gameObject);
                substitutionsMap.Add(t, sub);
            }

            sub.SetSimulatingPhysics(HierarchySubstitution.Cache.Duplicate, true);
            sub.SetVisible(HierarchySubstitution.Cache.Duplicate);
        }
    }

    public void BlendAllSubstitutionsToAnimation(float time)
    {
        StartCoroutine(LerpAllSubstitutionsToAnimation(time));
    }

    public void SetAllChildrenToSimulatePhysics()
    {
        animator.enabled = false;

        // Taken after the animator stops, this snapshot holds the pose animation left behind,
        // which the later blend returns to.
        animationHierarchy = new HierarchyCache();
        animationHierarchy.SaveHierarchyCache(gameObject);

        animationHierarchy.simulatingPhysics = true;
        animationHierarchy.visible = true;
    }

    public void BlendAllChildrenToAnimation(float blendTime)
    {
        animationHierarchy.simulatingPhysics = false;
        animationHierarchy.visible = true;

        StartCoroutine(LerpAllChildrenToAnimation(blendTime));
    }


    IEnumerator LerpAllSubstitutionsToAnimation(float time)
    {
        foreach (var entry in substitutionsMap)
        {
            var sub = entry.Value;
            // The clones are frozen first so physics does not fight the interpolation.
            sub.SetSimulatingPhysics(HierarchySubstitution.Cache.Duplicate, false);
        }


        float current = 0;
        while (current < 1)
        {
            // current passes 1 after about time seconds; with time 0 and a nonzero deltaTime it
            // becomes infinite, so the blend finishes in one clamped step.
            current += Time.deltaTime / time;

            foreach (var entry in substitutionsMap)
            {
                var sub = entry.Value;
                sub.LerpToOriginalCache(current);
            }

            yield return null;
        }


        // The originals are shown only after the clones have reached them.
        foreach (var entry in substitutionsMap)
        {
            var sub = entry.Value;
            sub.SetVisible(HierarchySubstitution.Cache.Original);
        }
    }

    IEnumerator LerpAllChildrenToAnimation(float time)
    {
        HierarchyCache currentHierarchy = new HierarchyCache();
        // The blend starts from wherever physics left the bodies.
        currentHierarchy.SaveHierarchyCache(gameObject);

        float current = 0;
        while (current < 1)
        {
            current += Time.deltaTime / time;
            currentHierarchy.LerpAndApplyHierarchy(animationHierarchy, current, gameObject);
            yield return null;
        }
        // Animation resumes only after the blend completes.
        animator.enabled = true;
    }
}
