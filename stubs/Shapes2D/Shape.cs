// Stand-in for Shapes2D's Shape component: holds the shape settings as set; nothing is drawn.
using System;
using UnityEngine;

namespace Shapes2D
{
    public enum ShapeType { Rectangle, Ellipse, Polygon, Triangle }
    public enum FillType { SolidColor, Gradient, CheckerBoard, Grid, Stripes, Texture }
    public enum GradientType { Linear, Radial }
    public enum GradientAxis { Horizontal, Vertical }
    public enum PolygonPreset { Triangle, Square, Pentagon, Hexagon, Octagon }

    public partial class Shape : MonoBehaviour
    {
        [Serializable]
        public partial class UserProps
        {
            public ShapeType shapeType = ShapeType.Rectangle;
            public PolygonPreset polygonPreset = PolygonPreset.Triangle;
            public FillType fillType = FillType.SolidColor;
            public Color fillColor = Color.white;
            public Color fillColor2 = Color.black;
            public Texture2D fillTexture;
            public Vector2 fillOffset = Vector2.zero;
            public Vector2 fillScale = Vector2.one;
            public float fillRotation;
            public GradientType gradientType = GradientType.Linear;
            public GradientAxis gradientAxis = GradientAxis.Horizontal;
            public float gridSize = 0.5f;
            public float lineSize = 0.1f;
            public float outlineSize;
            public Color outlineColor = Color.black;
            public float roundness;
            public bool roundnessPerCorner;
            public float roundnessTopLeft, roundnessTopRight, roundnessBottomLeft, roundnessBottomRight;
            public float startAngle;
            public float endAngle = 360f;
        }

        public UserProps settings = new UserProps();

        // Nothing is drawn here, so there is nothing to recompute.
        public void ComputeAndApply(bool forceUpdate = false) { }
    }
}
