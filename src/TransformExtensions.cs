using UnityEngine;

/// <summary>
/// Transform helpers the engine lacks. Global, so every namespace reaches them.
/// </summary>
public static class TransformExtensions
{
    /// <summary>
    /// The first transform below this one with the given name: the direct children first, then
    /// their children in order. Null when there is none.
    /// </summary>
    public static Transform GetNamedChildTransform(this Transform transform, string name)
    {
        for (int i = 0; i < transform.childCount; ++i)
        {
            Transform child = transform.GetChild(i);
            if (child.name == name)
            {
                return child;
            }
        }

        for (int i = 0; i < transform.childCount; ++i)
        {
            Transform found = transform.GetChild(i).GetNamedChildTransform(name);
            if (found != null)
            {
                return found;
            }
        }

        return null;
    }
}
