using System.Collections.Generic;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine;
using UnityEngine.UI;

namespace RenteVik.DirectConnect.UI;

/// <summary>A vertical range on screen, in the coordinates of the common "space" transform.</summary>
internal struct YRange
{
    public float Min;
    public float Max;

    public YRange(float min, float max)
    {
        Min = min;
        Max = max;
    }

    public float Height => Max - Min;
}

/// <summary>
/// Measures a menu by what is drawn in it, not by the positions of its transforms.
/// </summary>
internal static class UiLayout
{
    /// <summary>
    /// One buffer reused by every OwnRange call, to avoid an allocation per measurement.
    /// </summary>
    private static readonly Il2CppStructArray<Vector3> Corners = new(4);

    /// <summary>Both ends of an element, in <paramref name="space"/>'s coordinates.</summary>
    public static YRange VisualRange(Transform t, Transform space)
    {
        var any = false;
        // Starts inverted so the first graphic sets both ends.
        var range = new YRange(float.MaxValue, float.MinValue);

        // Only active graphics count; with none, the element's own rect is used instead.
        foreach (var graphic in t.GetComponentsInChildren<Graphic>(false))
        {
            var child = OwnRange(graphic.transform, space);
            range.Min = Mathf.Min(range.Min, child.Min);
            range.Max = Mathf.Max(range.Max, child.Max);
            any = true;
        }

        return any ? range : OwnRange(t, space);
    }

    /// <summary>Where the element itself is, without looking into its children.</summary>
    public static YRange OwnRange(Transform t, Transform space)
    {
        var rect = t.GetComponent<RectTransform>();
        if (rect == null)
        {
            // Without a RectTransform the element counts as a point of zero height.
            var y = space.InverseTransformPoint(t.position).y;
            return new YRange(y, y);
        }

        rect.GetWorldCorners(Corners);
        var range = new YRange(float.MaxValue, float.MinValue);
        for (var i = 0; i < 4; i++)
        {
            var y = space.InverseTransformPoint(Corners[i]).y;
            range.Min = Mathf.Min(range.Min, y);
            range.Max = Mathf.Max(range.Max, y);
        }

        return range;
    }

    /// <summary>The element that begins closest below <paramref name="y"/>.</summary>
    public static Transform NearestBelow(Transform container, float y, Transform skip, out YRange range)
    {
        Transform best = null;
        range = default;

        for (var i = 0; i < container.childCount; i++)
        {
            var child = container.GetChild(i);
            if (child == skip || !child.gameObject.activeInHierarchy)
            {
                continue;
            }

            var childRange = VisualRange(child, container);
            // Allows a top up to 1 unit above y to absorb rounding, and keeps the candidate whose
            // top is highest.
            if (childRange.Max <= y + 1f && (best == null || childRange.Max > range.Max))
            {
                best = child;
                range = childRange;
            }
        }

        return best;
    }

    /// <summary>Pushes every element below <paramref name="belowY"/> down by <paramref name="amount"/>.</summary>
    public static void PushDown(Transform parent, float belowY, float amount, params Transform[] skip)
    {
        // Positions are moved in world space, so the local amount is converted first.
        var offset = parent.TransformVector(new Vector3(0f, amount, 0f));

        for (var i = 0; i < parent.childCount; i++)
        {
            var child = parent.GetChild(i);
            if (System.Array.IndexOf(skip, child) >= 0)
            {
                continue;
            }

            // Uses the same 1-unit tolerance as NearestBelow, but inactive children are moved too.
            if (VisualRange(child, parent).Max <= belowY + 1f)
            {
                child.position -= offset;
            }
        }
    }

    /// <summary>
    /// Duplicates an element under an inactive holder and strips the game's localization
    /// components from the copy before it becomes active.
    /// </summary>
    public static GameObject CloneInactive(GameObject source, Transform parent)
    {
        var holder = new GameObject("DirectConnectHolder");
        // Deactivated before cloning, so the copy's scripts do not wake up before the localization
        // components are removed.
        holder.SetActive(false);
        holder.transform.SetParent(parent, false);

        var clone = Object.Instantiate(source, holder.transform, false);

        var toRemove = new List<Component>();
        foreach (var component in clone.GetComponentsInChildren<Component>(true))
        {
            // Under IL2CPP the game's scripts live in a different assembly from our reference
            // assemblies, so the type cannot be reached directly - match it by name instead.
            if (component != null && component.GetIl2CppType().Name.IndexOf("Locali", System.StringComparison.OrdinalIgnoreCase) >= 0)
            {
                toRemove.Add(component);
            }
        }
        foreach (var component in toRemove)
        {
            // Immediate destruction, because Destroy would wait until the end of the frame, after
            // the clone is already active.
            Object.DestroyImmediate(component);
        }

        clone.transform.SetParent(parent, false);
        // The holder is empty once the clone has moved out.
        Object.Destroy(holder);
        return clone;
    }
}
