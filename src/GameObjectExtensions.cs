/*
 * Extensions that search the other children of a GameObject's parent for a component type. Self is
 * skipped unless includeSelf is set. An object with no parent has no siblings, so the search
 * yields null or an empty array. Children are visited in the parent's child order.
 */
using System.Collections.Generic;
using UnityEngine;

public static class GameObjectExtensions
{
    /// <summary>
    /// Returns the first match in child order, so with several matching siblings, the lowest child
    /// index wins.
    /// </summary>
    public static T GetComponentInSiblings<T>(this GameObject gameObject, bool includeSelf = false) where T : Component
    {
        if (gameObject == null)
        {
            return null;
        }

        Transform parent = gameObject.transform.parent;
        if (parent == null)
        {
            return null;
        }

        for (int i = 0; i < parent.childCount; i++)
        {
            Transform child = parent.GetChild(i);
            // Compares transforms to recognize self, since the loop walks the parent's children
            // rather than GameObjects.
            if (!includeSelf && child == gameObject.transform)
            {
                continue;
            }

            T component = child.GetComponent<T>();
            if (component != null)
            {
                return component;
            }
        }

        return null;
    }

    /// <summary>
    /// Always returns an array, never null. It is empty for a null object, a root object, or when
    /// nothing matches.
    /// </summary>
    public static T[] GetComponentsInSiblings<T>(this GameObject gameObject, bool includeSelf = false) where T : Component
    {
        if (gameObject == null)
        {
            return new T[0];
        }

        Transform parent = gameObject.transform.parent;
        if (parent == null)
        {
            return new T[0];
        }

        List<T> components = new List<T>();

        for (int i = 0; i < parent.childCount; i++)
        {
            Transform child = parent.GetChild(i);
            if (!includeSelf && child == gameObject.transform)
            {
                continue;
            }

            T component = child.GetComponent<T>();
            if (component != null)
            {
                components.Add(component);
            }
        }

        return components.ToArray();
    }
}
