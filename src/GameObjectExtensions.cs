using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// GameObject helpers the engine lacks. Global, so every namespace reaches them.
/// </summary>
public static class GameObjectExtensions
{
    /// <summary>
    /// Puts the object under the parent with no local offset, rotation or scale, as an
    /// instantiated prefab should sit in its parent.
    /// </summary>
    public static void SetParentTransformIdentityLocalTransforms(this GameObject gameObject, Transform parent)
    {
        Transform transform = gameObject.transform;
        transform.parent = parent;
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
        transform.localScale = Vector3.one;
    }

    public static void SetParentTransformIdentityLocalTransforms(this GameObject gameObject, GameObject parent)
    {
        gameObject.SetParentTransformIdentityLocalTransforms(parent.transform);
    }

    /// <summary>
    /// Sets the layer of the object and of everything below it, inactive children included.
    /// </summary>
    public static void SetLayerInChildren(this GameObject gameObject, int layer)
    {
        gameObject.layer = layer;

        Transform transform = gameObject.transform;
        for (int i = 0; i < transform.childCount; ++i)
        {
            transform.GetChild(i).gameObject.SetLayerInChildren(layer);
        }
    }

    /// <summary>
    /// The first T on the object or below it, looking at inactive objects too; null when there is
    /// none.
    /// </summary>
    public static T GetComponentInChildrenIncludeInactive<T>(this GameObject gameObject) where T : Component
    {
        T[] components = gameObject.GetComponentsInChildren<T>(true);
        return components.Length > 0 ? components[0] : null;
    }

    /// <summary>
    /// Fills results (after clearing it) with every T on the object and below it, inactive objects
    /// included.
    /// </summary>
    public static void GetComponentsInChildrenIncludeInactive<T>(this GameObject gameObject, List<T> results) where T : Component
    {
        results.Clear();
        results.AddRange(gameObject.GetComponentsInChildren<T>(true));
    }
}
