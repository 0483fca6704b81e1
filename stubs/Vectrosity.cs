// Stand-in for Vectrosity, the line renderer (it can't be had here). Nothing is rendered: each line
// keeps what its last Draw would have drawn, and the live lines are listed in VectorLine.Lines.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
    public enum LineType { Continuous, Discrete, Points }
    public enum Joins { Fill, Weld, None }

    public class VectorLine
    {
        static readonly List<VectorLine> lines = new List<VectorLine>();

        static VectorLine()
        {
            EngineHost.OnReset += lines.Clear;
        }

        public static IReadOnlyList<VectorLine> Lines { get { return lines; } }

        public string name;
        public Vector2[] points2;   // the very array handed over; the game writes into it
        public Color color;
        public Material material;
        public float lineWidth;
        public LineType lineType;
        public Joins joins;
        public int maxDrawIndex;
        public bool active = true;
        public int layer;
        public float textureScale;
        public float textureOffset;

        // Points drawn by the last Draw (0 before any).
        public int DrawnPoints { get; private set; }

        public VectorLine(string name, Vector2[] points, Color color, Material material, float width, LineType lineType, Joins joins)
        {
            this.name = name;
            points2 = points;
            this.color = color;
            this.material = material;
            lineWidth = width;
            this.lineType = lineType;
            this.joins = joins;
            maxDrawIndex = points.Length - 1;
            lines.Add(this);
        }

        // Nothing is rendered, so no camera is needed.
        public static void SetCamera(Camera camera, bool useOrtho)
        {
        }

        public static void Destroy(ref VectorLine line)
        {
            if (line == null) return;
            lines.Remove(line);
            line = null;
        }

        // Points 0..maxDrawIndex would be drawn; an inactive line is hidden and Draw does nothing.
        public void Draw()
        {
            if (!active) return;
            DrawnPoints = Math.Clamp(maxDrawIndex + 1, 0, points2.Length);
        }

        public float GetLength()
        {
            float length = 0f;
            for (int i = 1; i < points2.Length; i++)
                length += Vector2.Distance(points2[i - 1], points2[i]);
            return length;
        }
    }
}
