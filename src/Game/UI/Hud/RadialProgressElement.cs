/*
 * Draws a ring-shaped progress indicator as a custom UI Toolkit element: a faint full circle as
 * the track and a brighter arc over it whose length follows Progress01. Each property setter
 * stores its value and calls MarkDirtyRepaint. The following repaint runs OnGenerateVisualContent,
 * which strokes both shapes as polylines through Painter2D using DrawArc.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace Game.UI.Hud
{
    /// <summary>
    /// Простой radial indicator (кольцо): трек и дуга заполнения по Progress01 (0..1)
    /// </summary>
    public sealed class RadialProgressElement : VisualElement
    {
        /// <summary>
        /// Number of points used for a full circle; shorter arcs get proportionally fewer, with a
        /// minimum of two.
        /// </summary>
        private const int Segments = 64;

        private float _progress01;
        private Color _trackColor = new Color(1f, 1f, 1f, 0.25f);
        private Color _fillColor = new Color(1f, 1f, 1f, 0.9f);
        private float _thickness = 3f;

        public float Progress01
        {
            get => _progress01;
            set
            {
                // Out-of-range input is clamped, so 1.4 draws a full ring and -0.2 draws only the
                // track. A value approximately equal to the current one skips the repaint.
                float clamped = Mathf.Clamp01(value);
                if (Mathf.Approximately(_progress01, clamped))
                    return;
                _progress01 = clamped;
                MarkDirtyRepaint();
            }
        }

        public Color TrackColor
        {
            get => _trackColor;
            set
            {
                _trackColor = value;
                MarkDirtyRepaint();
            }
        }

        public Color FillColor
        {
            get => _fillColor;
            set
            {
                _fillColor = value;
                MarkDirtyRepaint();
            }
        }

        public float Thickness
        {
            get => _thickness;
            set
            {
                // The stroke is never thinner than one unit.
                _thickness = Mathf.Max(1f, value);
                MarkDirtyRepaint();
            }
        }

        public RadialProgressElement()
        {
            // Ignoring picking keeps the ring from catching pointer events meant for elements
            // beneath it.
            pickingMode = PickingMode.Ignore;
            generateVisualContent += OnGenerateVisualContent;
        }

        private void OnGenerateVisualContent(MeshGenerationContext ctx)
        {
            Rect r = contentRect;
            float size = Mathf.Min(r.width, r.height);
            // The ring fits the smaller side of the content box; a box of one unit or less draws
            // nothing.
            if (size <= 1f)
                return;

            var center = r.center;
            // The radius is pulled in by half the stroke width so the line stays inside the box.
            // Example: a 40×30 box with thickness 3 gives size 30 and radius 13.5.
            float radius = (size * 0.5f) - (_thickness * 0.5f);
            if (radius <= 0.5f)
                return;

            var painter = ctx.painter2D;
            painter.lineWidth = _thickness;

            // Track circle
            DrawArc(painter, center, radius, 0f, 360f, _trackColor);

            // Fill arc
            if (_progress01 > 0f)
            {
                // Example: progress 0.25 gives 90 degrees, drawn from -90 to 0.
                float a1 = _progress01 * 360f;
                // Start from the top (North) and go clockwise.
                DrawArc(painter, center, radius, -90f, a1 - 90f, _fillColor);
            }
        }

        private static void DrawArc(Painter2D painter, Vector2 center, float radius, float startDeg, float endDeg, Color color)
        {
            float a0 = startDeg;
            float a1 = endDeg;

            painter.strokeColor = color;
            painter.BeginPath();

            // Example: a 90-degree arc gets ceil(90 / 360 * 64) = 16 points, and the full track
            // gets 64.
            int segments = Mathf.Max(2, Mathf.CeilToInt(Mathf.Abs(a1 - a0) / 360f * Segments));
            for (int i = 0; i < segments; i++)
            {
                // Dividing by segments - 1 puts the last point exactly on endDeg, so the full
                // track ends where it started and the circle closes.
                float t = i / (float)(segments - 1);
                float angRad = Mathf.Lerp(a0, a1, t) * Mathf.Deg2Rad;
                // UI Toolkit's y axis points down, so -90 degrees lands at the top and increasing
                // angles run clockwise on screen.
                var p = new Vector2(center.x + Mathf.Cos(angRad) * radius, center.y + Mathf.Sin(angRad) * radius);
                if (i == 0)
                    painter.MoveTo(p);
                else
                    painter.LineTo(p);
            }

            painter.Stroke();
        }
    }
}
