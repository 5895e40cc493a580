/*
 * Builds a UI mesh that draws a hand-inked closed outline: either a filled crown shape or a
 * rounded rectangle with a slightly wobbly edge. OnPopulateMesh first collects the outline points
 * for the chosen shape and then strokes them with two vertices per point, joined by quads. Sine
 * terms offset by Seed vary the wobble and the stroke width, so the same settings redraw the same
 * outline. The stroke uses the graphic's color, and only the crown fill uses Fill.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ChiikawaAdventure
{
    [RequireComponent(typeof(CanvasRenderer))]
    public sealed class ChiikawaCertificateInk : MaskableGraphic
    {
        public float Radius = 20f;
        /// <summary>
        /// Each side of the centre line gets between 0.435 and 0.545 of this, so the total width
        /// stays near Thickness.
        /// </summary>
        public float Thickness = 3.5f;
        public int Seed = 3;
        public bool Crown;
        public Color Fill = Color.white;

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();

            var r = rectTransform.rect;
            // A zero-sized rect leaves the mesh empty.
            if (r.width <= 0f || r.height <= 0f) return;

            var points = new List<Vector2>();
            if (Crown)
            {
                // The y values run downward from the top edge.
                foreach (var normalised in new[]
                {
                    new Vector2(0.04f, 0.08f), new Vector2(0.23f, 0.43f),
                    new Vector2(0.50f, 0.03f), new Vector2(0.74f, 0.43f),
                    new Vector2(0.96f, 0.08f), new Vector2(0.84f, 0.91f),
                    new Vector2(0.16f, 0.91f)
                })
                {
                    points.Add(new Vector2(
                        r.xMin + normalised.x * r.width,
                        r.yMax - normalised.y * r.height));
                }

                int center = vh.currentVertCount;
                // The fan centre sits 70% of the way down, inside the crown, so each fan triangle
                // stays within the shape.
                AddVertex(vh, new Vector2(r.center.x, r.yMax - r.height * 0.7f), Fill);
                foreach (var point in points)
                    AddVertex(vh, point, Fill);
                for (int i = 0; i < points.Count; i++)
                    vh.AddTriangle(center, center + 1 + i, center + 1 + (i + 1) % points.Count);
            }
            else
            {
                // For a 100 by 60 rect: inset = min(3.5, 4.8) = 3.5, and radius = clamp(20, 1,
                // 26.5) = 20.
                float inset = Mathf.Min(3.5f, Mathf.Min(r.width, r.height) * 0.08f);
                float radius = Mathf.Clamp(Radius, 1f,
                    Mathf.Min(r.width, r.height) * 0.5f - inset);
                // These are the arc centres, ordered top-right, bottom-right, bottom-left,
                // top-left, so the outline runs clockwise.
                var corners = new[]
                {
                    new Vector2(r.xMax - inset - radius, r.yMax - inset - radius),
                    new Vector2(r.xMax - inset - radius, r.yMin + inset + radius),
                    new Vector2(r.xMin + inset + radius, r.yMin + inset + radius),
                    new Vector2(r.xMin + inset + radius, r.yMax - inset - radius)
                };

                for (int side = 0; side < 4; side++)
                {
                    for (int segment = 0; segment <= 12; segment++)
                    {
                        // Each corner sweeps 90 degrees in 12 steps of 7.5, which gives 13 points
                        // per corner and 52 points in all.
                        float angle = (90 - side * 90 - segment * 7.5f) * Mathf.Deg2Rad;
                        int serial = side * 13 + segment;
                        var point = corners[side] + new Vector2(
                            Mathf.Cos(angle), Mathf.Sin(angle)) * radius;
                        // A 60-high rect gives a wobble of 0.78, and the 0.95 cap applies from
                        // about 73 high.
                        float wobble = Mathf.Min(0.95f, r.height * 0.013f);
                        point += new Vector2(
                            Mathf.Sin(serial * 1.27f + Seed),
                            Mathf.Cos(serial * 1.61f + Seed)) * wobble;
                        points.Add(point);
                    }
                }
            }

            // The stroke indices start after any fill vertices, and the stroke is added after the
            // fill so it draws on top.
            int vertex = vh.currentVertCount;
            int count = points.Count;
            for (int i = 0; i < count; i++)
            {
                // The tangent is taken from both neighbours, with wrapping, so the first and last
                // points join smoothly.
                var tangent = (points[(i + 1) % count] - points[(i + count - 1) % count]).normalized;
                var normal = new Vector2(-tangent.y, tangent.x);
                float width = Thickness * (0.49f + 0.055f * Mathf.Sin(i * 1.73f + Seed));
                AddVertex(vh, points[i] + normal * width, color);
                AddVertex(vh, points[i] - normal * width, color);
            }

            for (int i = 0; i < count; i++)
            {
                int a = vertex + i * 2;
                int b = vertex + ((i + 1) % count) * 2;
                vh.AddTriangle(a, b, b + 1);
                vh.AddTriangle(a, b + 1, a + 1);
            }
        }

        private static void AddVertex(VertexHelper vh, Vector2 point, Color tint)
        {
            var vertex = UIVertex.simpleVert;
            vertex.position = point;
            vertex.color = tint;
            vh.AddVert(vertex);
        }
    }
}
