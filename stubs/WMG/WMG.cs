// Stand-in for Graph Maker (WMG_*): the graph, axes, series and nodes hold what is set; each series keeps one clickable node per point.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public partial class WMG_List<T> : List<T>
{
    internal Action Changed;

    public void SetList(IEnumerable<T> list)
    {
        Clear();
        AddRange(list);
        Changed?.Invoke();
    }
}

public partial class WMG_Events : MonoBehaviour
{
    public delegate void WMG_Click_H(WMG_Series aSeries, WMG_Node aNode, PointerEventData pointerEventData);
    public event WMG_Click_H WMG_Click;

    internal void RaiseClick(WMG_Series series, WMG_Node node, PointerEventData data) { WMG_Click?.Invoke(series, node, data); }
}

public partial class WMG_Graph_Tooltip : MonoBehaviour
{
    public delegate string TooltipLabeler(WMG_Series aSeries, WMG_Node aNode);
    public TooltipLabeler tooltipLabeler;
}

public partial class WMG_Axis : MonoBehaviour
{
    public enum labelTypes { ticks, ticks_center, groups, manual }
    public delegate string AxisLabelLabeler(WMG_Axis axis, int labelIndex);

    public AxisLabelLabeler axisLabelLabeler;
    public string AxisTitleString = "";
    public Vector2 AxisTitleOffset;
    public Font AxisLabelFont;
    public Color AxisLabelColor = Color.white;
    public int AxisLabelSize = 12;
    public GameObject AxisLine;
    public bool hideTicks;
    public labelTypes LabelType = labelTypes.ticks;
    public float AxisMinValue;
    public float AxisMaxValue = 100;
    public int AxisNumTicks = 5;
    public readonly WMG_List<string> axisLabels = new WMG_List<string>();

    // One label per tick, through the labeler when one is set.
    internal void UpdateLabels()
    {
        int n = Mathf.Max(0, AxisNumTicks);
        if (axisLabels.Count != n) axisLabels.SetList(new string[n]);
        for (int i = 0; i < n; i++)
            axisLabels[i] = axisLabelLabeler != null ? axisLabelLabeler(this, i)
                : (AxisMinValue + (n > 1 ? i * (AxisMaxValue - AxisMinValue) / (n - 1) : 0)).ToString();
    }
}

public partial class WMG_Node : MonoBehaviour, IPointerClickHandler
{
    internal WMG_Series series;

    public void OnPointerClick(PointerEventData eventData)
    {
        if (series != null && series.theGraph != null) series.theGraph.RaiseClick(series, this, eventData);
    }
}

public partial class WMG_Series : MonoBehaviour
{
    public delegate string SeriesDataLabeler(WMG_Series aSeries, float val, int ptNumber);

    public SeriesDataLabeler seriesDataLabeler;
    public string seriesName = "";
    public WMG_Axis_Graph theGraph;
    public bool usePointColors;
    public readonly WMG_List<Vector2> pointValues = new WMG_List<Vector2>();
    public readonly WMG_List<Color> pointColors = new WMG_List<Color>();
    readonly List<WMG_Node> nodes = new List<WMG_Node>();

    public Vector2 getNodeValue(WMG_Node aNode)
    {
        SyncNodes();
        int i = nodes.IndexOf(aNode);
        return i >= 0 && i < pointValues.Count ? pointValues[i] : Vector2.zero;
    }

    internal void SyncNodes()
    {
        pointValues.Changed = SyncNodes;
        nodes.RemoveAll(n => n == null);
        while (nodes.Count < pointValues.Count)
        {
            var go = new GameObject("Node" + nodes.Count, typeof(RectTransform));
            go.transform.SetParent(transform, false);
            var node = go.AddComponent<WMG_Node>();
            node.series = this;
            nodes.Add(node);
        }
        while (nodes.Count > pointValues.Count)
        {
            var last = nodes[nodes.Count - 1];
            nodes.RemoveAt(nodes.Count - 1);
            Destroy(last.gameObject);
        }
    }

    void Update() { SyncNodes(); }
}

public partial class WMG_Axis_Graph : WMG_Events
{
    public WMG_Axis xAxis;
    public WMG_Axis yAxis;
    public WMG_Graph_Tooltip theTooltip;
    public GameObject graphBackground;
    public GameObject graphTitle;
    public string graphTitleString = "";
    public bool tooltipDisplaySeriesName;
    public bool useGroups;
    public readonly WMG_List<string> groups = new WMG_List<string>();
    public readonly List<GameObject> lineSeries = new List<GameObject>();

    T Part<T>(T current, string name) where T : Component
    {
        if (current != null) return current;
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(transform, false);
        return go.AddComponent<T>();
    }

    GameObject Part(GameObject current, string name)
    {
        if (current != null) return current;
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(transform, false);
        return go;
    }

    public void Init()
    {
        xAxis = Part(xAxis, "xAxis");
        yAxis = Part(yAxis, "yAxis");
        foreach (var axis in new[] { xAxis, yAxis })
        {
            if (axis.AxisLine != null) continue;
            axis.AxisLine = new GameObject("AxisLine", typeof(RectTransform));
            axis.AxisLine.transform.SetParent(axis.transform, false);
        }
        theTooltip = Part(theTooltip, "theTooltip");
        graphBackground = Part(graphBackground, "graphBackground");
        graphTitle = Part(graphTitle, "graphTitle");
        lineSeries.RemoveAll(s => s == null);
        Update();
    }

    void Update()
    {
        if (xAxis != null) xAxis.UpdateLabels();
        if (yAxis != null) yAxis.UpdateLabels();
    }

    public WMG_Series addSeries()
    {
        var go = new GameObject("Series" + lineSeries.Count, typeof(RectTransform));
        go.transform.SetParent(transform, false);
        var s = go.AddComponent<WMG_Series>();
        s.theGraph = this;
        s.pointValues.Changed = s.SyncNodes;
        lineSeries.Add(go);
        return s;
    }

    public void deleteSeries()
    {
        if (lineSeries.Count == 0) return;
        var last = lineSeries[lineSeries.Count - 1];
        lineSeries.RemoveAt(lineSeries.Count - 1);
        if (last != null) Destroy(last);
    }
}
