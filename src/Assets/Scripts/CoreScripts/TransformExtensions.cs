using UnityEngine;

public static class TransformExtensions
{
    // Depth-first search through every descendant for the first one with that name.
    public static Transform FindGrandChild(this Transform pParent, string pName)
    {
        for (int i = 0; i < pParent.childCount; i++)
        {
            Transform child = pParent.GetChild(i);
            if (child.name == pName)
                return child;

            Transform found = child.FindGrandChild(pName);
            if (found != null)
                return found;
        }
        return null;
    }

    // The direct children, in sibling order.
    public static Transform[] GetChildren(this Transform pParent)
    {
        Transform[] children = new Transform[pParent.childCount];
        for (int i = 0; i < children.Length; i++)
            children[i] = pParent.GetChild(i);
        return children;
    }
}
