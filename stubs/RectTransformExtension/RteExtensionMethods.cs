// Stand-in for the "Rect Transform Extension" (RTE) package: positions and sizes ignoring anchors and pivot, on RectTransform's stored values.
// Positions are of the top-left corner (or of the centre when rtePivotCentered), measured from the top-left of the parent
// (ScreenSpacePixels: of the screen), with y growing downwards; AsChildOfCanvas: of the bottom-left corner (or the centre),
// measured from the root canvas's bottom-left corner, with y growing upwards.
using UnityEngine;

namespace RectTransformExtension { internal class Placeholder { } }

public enum CoordinateSystem { IgnoreAnchorsAndPivot, AsChildOfCanvas, ScreenSpacePixels }

public static partial class RteExtensionMethods
{
    public static RectTransform GetCanvas(this RectTransform transform)
    {
        var c = transform.GetComponentInParent<Canvas>();
        if (c != null && c.rootCanvas != null) return c.rootCanvas.GetComponent<RectTransform>();
        Transform t = transform;
        RectTransform top = transform;
        while (t.parent != null) { t = t.parent; if (t is RectTransform r) top = r; }
        return top;
    }

    // The element's corners (min, max; y up) in the reference space of the coordinate system, and the reference's top-left corner.
    static void Frame(RectTransform t, CoordinateSystem cs, out Vector2 min, out Vector2 max, out Vector2 refTopLeft)
    {
        if (cs == CoordinateSystem.IgnoreAnchorsAndPivot)
        {
            Vector2 lp = t.localPosition;
            Vector2 s = t.localScale;
            var r = t.rect;
            min = lp + Vector2.Scale(r.min, s);
            max = lp + Vector2.Scale(r.max, s);
            if (t.parent is RectTransform p) { var pr = p.rect; refTopLeft = new Vector2(pr.xMin, pr.yMax); }
            else refTopLeft = new Vector2(0, Screen.height);
            return;
        }
        var corners = new Vector3[4];
        t.GetWorldCorners(corners);
        if (cs == CoordinateSystem.ScreenSpacePixels)
        {
            min = corners[0]; max = corners[2];
            refTopLeft = new Vector2(0, Screen.height);
            return;
        }
        var canvas = GetCanvas(t);
        min = canvas.InverseTransformPoint(corners[0]);
        max = canvas.InverseTransformPoint(corners[2]);
        var cr = canvas.rect;
        refTopLeft = new Vector2(cr.xMin, cr.yMax);
    }

    public static Vector2 GetPosition(this RectTransform transform, CoordinateSystem coordinateSystem = CoordinateSystem.IgnoreAnchorsAndPivot, bool rtePivotCentered = false)
    {
        Frame(transform, coordinateSystem, out var min, out var max, out var tl);
        if (coordinateSystem == CoordinateSystem.AsChildOfCanvas)
            return (rtePivotCentered ? (min + max) / 2f : min) - GetCanvas(transform).rect.min;
        Vector2 pt = rtePivotCentered ? (min + max) / 2f : new Vector2(min.x, max.y);
        return new Vector2(pt.x - tl.x, tl.y - pt.y);
    }

    public static void SetPosition(this RectTransform transform, Vector2 position, CoordinateSystem coordinateSystem = CoordinateSystem.IgnoreAnchorsAndPivot, bool rtePivotCentered = false)
    {
        var d = position - GetPosition(transform, coordinateSystem, rtePivotCentered);
        var delta = new Vector3(d.x, coordinateSystem == CoordinateSystem.AsChildOfCanvas ? d.y : -d.y, 0);
        if (coordinateSystem != CoordinateSystem.IgnoreAnchorsAndPivot)
        {
            if (coordinateSystem != CoordinateSystem.ScreenSpacePixels) delta = GetCanvas(transform).TransformVector(delta);
            if (transform.parent != null) delta = transform.parent.InverseTransformVector(delta);
        }
        transform.anchoredPosition += new Vector2(delta.x, delta.y);
    }

    public static void SetPositionX(this RectTransform transform, float x, CoordinateSystem coordinateSystem = CoordinateSystem.IgnoreAnchorsAndPivot, bool rtePivotCentered = false)
    {
        var p = GetPosition(transform, coordinateSystem, rtePivotCentered);
        SetPosition(transform, new Vector2(x, p.y), coordinateSystem, rtePivotCentered);
    }

    public static Vector2 GetSize(this Transform transform, CoordinateSystem coordinateSystem = CoordinateSystem.IgnoreAnchorsAndPivot)
    {
        if (!(transform is RectTransform rt)) return Vector2.zero;
        Frame(rt, coordinateSystem, out var min, out var max, out _);
        return max - min;
    }

    public static void SetSize(this RectTransform transform, Vector2 size, CoordinateSystem coordinateSystem = CoordinateSystem.IgnoreAnchorsAndPivot, bool rtePivotCentered = false)
    {
        Vector2 keep = GetPosition(transform, coordinateSystem, rtePivotCentered);
        Vector2 now = GetSize(transform, coordinateSystem);
        // Ratio between the reference space and the element's own rect (scale along the chain).
        Vector2 own = transform.rect.size;
        Vector2 factor = new Vector2(own.x == 0 ? 1 : now.x / own.x, own.y == 0 ? 1 : now.y / own.y);
        if (factor.x == 0) factor.x = 1;
        if (factor.y == 0) factor.y = 1;
        transform.sizeDelta += new Vector2((size.x - now.x) / factor.x, (size.y - now.y) / factor.y);
        SetPosition(transform, keep, coordinateSystem, rtePivotCentered);
    }
}
