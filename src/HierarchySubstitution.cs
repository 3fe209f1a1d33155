/*
 * Pairs a hierarchy with a physics clone so that one is shown while the other moves.
 * DuplicateHierarchy must run first, because the other methods use the two caches and roots it
 * creates.
 */
using UnityEngine;

public class HierarchySubstitution
{
    GameObject originalRoot;
    GameObject duplicateRoot;
    public HierarchyCache OriginalCache;
    public HierarchyCache DuplicateCache;

    public enum Cache { Original, Duplicate };


    public HierarchySubstitution()
    {

    }

    public void DuplicateHierarchy(GameObject gameObject)
    {
        OriginalCache = new HierarchyCache();
        OriginalCache.SaveHierarchyCache(gameObject);
        originalRoot = gameObject;

        DuplicateCache = new HierarchyCache();
        duplicateRoot = DuplicateCache.DuplicateHierarchyCache(gameObject);

        // Both copies start frozen with the original visible; callers enable the clone's physics
        // and visibility when needed.
        SetSimulatingPhysics(Cache.Duplicate, false);
        SetSimulatingPhysics(Cache.Original, false);

        SetVisible(Cache.Original);
    }

    public void UpdateCache(Cache cache)
    {
    }

    public void LerpToOriginalCache(float lerp)
    {
        // The duplicate cache is keyed by original transforms, so walking the original root finds
        // each clone and its target.
        DuplicateCache.LerpDuplicatedObjectsToOriginal(lerp, originalRoot);
    }

    public void SetSimulatingPhysics(Cache cache, bool simulating)
    {
        switch (cache)
        {
            case Cache.Original:
                OriginalCache.simulatingPhysics = simulating;
                break;
            case Cache.Duplicate:
                DuplicateCache.simulatingPhysics = simulating;
                break;
        }
    }

    /// <summary>
    /// After either case, exactly one of the two copies has its renderers enabled.
    /// </summary>
    public void SetVisible(Cache cache)
    {
        switch (cache)
        {
            case Cache.Original:
                DuplicateCache.visible = false;
                OriginalCache.visible = true;
                break;
            case Cache.Duplicate:
                DuplicateCache.visible = true;
                OriginalCache.visible = false;
                break;
        }
    }

    public void DestroyDuplicates()
    {
        // Destroying the root removes the whole clone, and the cache is emptied so its entries are
        // not used afterwards.
        GameObject.Destroy(duplicateRoot);
        DuplicateCache.DestroyCache();
    }
}
