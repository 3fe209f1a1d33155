/*
 * Snapshots the local poses and the rigidbody, mesh and renderer of every transform under a root
 * so they can later be restored, blended between two snapshots, or driven toward another
 * hierarchy. Entries are keyed by a source transform: saving keys each transform to itself, while
 * duplicating clones the root and keys each original to its matching clone. The physics and
 * visibility setters act on the stored components of every entry. A key that is seen again is
 * logged and ignored, so the first recorded entry wins.
 */
using System.Collections.Generic;
using UnityEngine;

public class HierarchyCache
{
    Dictionary<Transform, TransformCache> cachedTransforms = new Dictionary<Transform, TransformCache>();

    struct TransformCache
    {
        public Transform duplicate;
        public Vector3 position;
        public Quaternion rotation;
        public Rigidbody rigidbody;
        public MeshFilter meshFilter;
        public Renderer renderer;
    }


    public HierarchyCache()
    {



    }

    /// <summary>
    /// Write-only properties that let callers assign true or false to flip every cached entry.
    /// </summary>
    public bool simulatingPhysics { set { SetSimulatingPhysics(value); } }
    public bool visible { set { SetVisible(value); } }
    
    public void SaveHierarchyCache(GameObject root)
    {
        // GetComponentsInChildren includes the root's own transform.
        Transform[] transforms = root.GetComponentsInChildren<Transform>();
        foreach (var myTransform in transforms)
        {
            AddChildTransformToCache(myTransform, myTransform);
        }
    }

    public GameObject DuplicateHierarchyCache(GameObject root)
    {
        GameObject result = GameObject.Instantiate(root);
        // Putting the clone exactly on the original's pose lets the loop below pair transforms by
        // world pose.
        result.transform.position = root.transform.position;
        result.transform.rotation = root.transform.rotation;

        Transform[] originalTransforms = root.GetComponentsInChildren<Transform>();
        Transform[] duplicateTransforms = result.GetComponentsInChildren<Transform>();

        foreach (var duplicateTransform in duplicateTransforms)
        {
            foreach (var originalTransform in originalTransforms)
            {
                // Unity's == on Vector3 and Quaternion is approximate; an original matched by
                // several clones keeps the first one found.
                if (originalTransform.position == duplicateTransform.position && originalTransform.rotation == duplicateTransform.rotation)
                {
                    AddChildTransformToCache(originalTransform, duplicateTransform);
                }
            }
        }

        return result;
    }
    

    void AddChildTransformToCache(Transform original, Transform child)
    {
        Rigidbody rigidbody = child.GetComponent<Rigidbody>();
        MeshFilter meshFilter = child.GetComponent<MeshFilter>();
        Renderer renderer = child.GetComponent<Renderer>();

        if(cachedTransforms.ContainsKey(original))
        {
            Debug.Log(original.name);
            return;
        }

        // The stored pose is local to the parent and reflects the moment the entry was added.
        cachedTransforms.Add(original,  
            new TransformCache() 
            { duplicate = child, position = child.transform.localPosition, 
                rotation = child.transform.localRotation, 
                rigidbody = rigidbody, 
                meshFilter = meshFilter,
                renderer = renderer
            });
    }


    void SetSimulatingPhysics(bool simulating)
    {
        foreach (var entry in cachedTransforms)
        {
            if (entry.Value.rigidbody != null)
            {
                // When not simulating, bodies become kinematic without gravity and move to the
                // NoCollision layer; simulating restores gravity and the Default layer.
                entry.Value.rigidbody.isKinematic = !simulating;
                entry.Value.rigidbody.useGravity = simulating;
                entry.Value.duplicate.gameObject.layer = simulating ? LayerMask.NameToLayer("Default") : LayerMask.NameToLayer("NoCollision");
            }
        }      
    }

    void SetVisible(bool visible)
    {
        foreach (var entry in cachedTransforms.Values)
        {
            if (entry.renderer != null)
            {
                entry.renderer.enabled = visible;
            }
        }
    }

    public void ApplyHierarchyCache(GameObject root)
    {
        // Enumerating root.transform visits only direct children, so deeper descendants are not
        // restored here.
        foreach (Transform t in root.transform)
        {
            TransformCache cache;
            
            if (cachedTransforms.TryGetValue(t, out cache))
            {
                t.localPosition = cache.position;
                t.localRotation = cache.rotation;
            }
        }
    }

    public void LerpDuplicatedObjectsToOriginal(float lerp, GameObject root)
    {
        Transform[] transforms = root.GetComponentsInChildren<Transform>();
        foreach (var t in transforms)
        {
            TransformCache cache;
            if (cachedTransforms.TryGetValue(t, out cache))
            {
                // Each call starts from the duplicate's current pose rather than the cached one,
                // so calls with rising lerp close the gap faster than linearly, and a lerp of 1
                // lands exactly on the target.
                cache.duplicate.localPosition = Vector3.Lerp(cache.duplicate.localPosition, t.position, lerp);
                cache.duplicate.localRotation = Quaternion.Slerp(cache.duplicate.localRotation, t.rotation, lerp);
            }
        }
    }

    public void LerpAndApplyHierarchy(HierarchyCache other, float lerp, GameObject root)
    {
        Transform[] transforms = root.GetComponentsInChildren<Transform>();
        foreach (var t in transforms)
        {
            TransformCache cache, otherCache;
            // Only transforms present in both snapshots move; lerp 0 gives this cache's pose and
            // lerp 1 gives the other's.
            if (cachedTransforms.TryGetValue(t, out cache) && other.cachedTransforms.TryGetValue(t, out otherCache))
            {
                t.localPosition = Vector3.Lerp(cache.position, otherCache.position, lerp);
                t.localRotation = Quaternion.Slerp(cache.rotation, otherCache.rotation, lerp);
            }
        }
    }

    public void DestroyCache()
    {
        // Only the dictionary is replaced; the objects the cache referred to are left alone.
        cachedTransforms = new Dictionary<Transform, TransformCache>();
    }
}
