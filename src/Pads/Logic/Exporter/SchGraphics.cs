/*
 * Turns schematic polylines, polygons, rectangles, ellipses and arcs into PADS Logic drawing
 * pieces. SchLine keeps a piece type and a list of points and writes them. SchPolygon, SchRect and
 * SchEllipse only choose the type and build the point list before handing it to SchLine. SchArc
 * instead keeps a centre, a radius and two angles, and works out its two points only when it is
 * written. Each Write shifts every point by dx and dy before converting Altium coordinates to
 * mils, so the caller chooses the origin.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DXP;
using SCH;

namespace Pads.Logic.Exporter
{
    /// <summary>
    /// A piece made of points (OPEN polyline): TYPE ncoords width style, then the points.
    /// </summary>
    class SchLine : SchGraphicObject
    {
        private readonly string pieceType;
        private readonly List<Point> points;

        /// <summary>
        /// The list is stored by reference, not copied; Location and Write both need it to hold at
        /// least one point.
        /// </summary>
        protected SchLine(string pieceType, List<Point> points)
        {
            this.pieceType = pieceType;
            this.points = points;
        }

        public SchLine(ISch_Polygon polyline)
            : this("OPEN", Vertices(polyline))
        {
        }

        protected static List<Point> Vertices(ISch_Polygon polygon)
        {
            var vertices = new List<Point>();
            // The polygon numbers its vertices from 1 up to the count, so a polygon with no
            // vertices gives an empty list.
            for (int i = 1; i <= polygon.GetState_VerticesCount(); i++)
            {
                vertices.Add(polygon.GetState_Vertex(i));
            }
            return vertices;
        }

        public override Point Location()
        {
            return points[0];
        }

        public override void Write(StringBuilder sb, int dx, int dy)
        {
            // The count in the header is the number of point lines that follow, one line per
            // point.
            sb.AppendLine(string.Format("{0,-6} {1} {2} {3}", pieceType, points.Count, 10, 255));
            foreach (Point p in points)
            {
                // Each point is moved by the caller's offset before rounding, so (p - dx) is
                // converted and not p alone.
                sb.AppendLine(string.Format("{0,-6} {1,-6}", (p.X - dx).CoordToMil(), (p.Y - dy).CoordToMil()));
            }
        }
    }

    /// <summary>
    /// A CLOSED outline: the first point is repeated last.
    /// </summary>
    class SchPolygon : SchLine
    {
        public SchPolygon(ISch_Polygon polygon)
            : this(Vertices(polygon))
        {
        }

        /// <summary>
        /// The first point is appended again, so three vertices write four points; an empty list
        /// throws on points[0].
        /// </summary>
        protected SchPolygon(List<Point> points)
            : base("CLOSED", [.. points, points[0]])
        {
        }
    }

    class SchRect : SchPolygon
    {
        /// <summary>
        /// These four corners become five written points once SchPolygon repeats the first.
        /// </summary>
        public SchRect(CoordRect rect)
            : base([rect.Location1, new Point(rect.Right, rect.Bottom), rect.Location2, new Point(rect.Left, rect.Top)])
        {
        }
    }

    /// <summary>
    /// A CIRCLE (the ends of a diameter); an ellipse that is not round becomes a CLOSED outline.
    /// </summary>
    class SchEllipse : SchLine
    {
        public SchEllipse(ISch_Ellipse ellipse)
            : base(ellipse.GetState_Radius() == ellipse.GetState_SecondaryRadius() ? "CIRCLE" : "CLOSED", Outline(ellipse))
        {
        }

        private static List<Point> Outline(ISch_Ellipse ellipse)
        {
            Point c = ellipse.GetState_Location();
            int rx = ellipse.GetState_Radius();
            int ry = ellipse.GetState_SecondaryRadius();
            // A round ellipse is written as the two ends of its horizontal diameter: centre (0, 0)
            // with radius 100000 gives points at -10 and 10 mils.
            if (rx == ry)
            {
                return [new Point(c.X - rx, c.Y), new Point(c.X + rx, c.Y)];
            }
            var points = new List<Point>();
            // Otherwise 25 points at 15-degree steps are used; the last one, at 360 degrees,
            // rounds back onto the first, which closes the outline without the extra point that
            // SchPolygon would add.
            for (int i = 0; i <= 24; i++)
            {
                double a = i * Math.PI / 12;
                points.Add(new Point(c.X + (int)Math.Round(rx * Math.Cos(a)), c.Y + (int)Math.Round(ry * Math.Sin(a))));
            }
            return points;
        }
    }

    /// <summary>
    /// An OPEN piece of two points; the first line is x y a0 da bx1 by1 bx2 by2: start angle and
    /// anticlockwise sweep in tenths of a degree, then the box of the whole circle.
    /// </summary>
    class SchArc : SchGraphicObject
    {
        private readonly Point centre;
        private readonly int radius;
        private readonly double startAngle;
        private readonly double sweep;

        public SchArc(ISch_Arc arc)
        {
            centre = arc.GetState_Location();
            radius = arc.GetState_Radius();
            // Both angles are brought into the range [0, 360): a start of -90 becomes 270, and a
            // start of 350 with an end of 10 gives a sweep of 20.
            startAngle = (arc.GetState_StartAngle() % 360 + 360) % 360;
            sweep = ((arc.GetState_EndAngle() - startAngle) % 360 + 360) % 360;
            // Equal start and end angles give a sweep of 0, which is written as a full circle
            // rather than as nothing.
            if (sweep == 0)
            {
                sweep = 360;
            }
        }

        public override Point Location()
        {
            return centre;
        }

        private Point PointAt(double angle)
        {
            // Degrees are converted to radians, and the result is rounded to whole Altium units.
            double a = angle * Math.PI / 180;
            return new Point(centre.X + (int)Math.Round(radius * Math.Cos(a)), centre.Y + (int)Math.Round(radius * Math.Sin(a)));
        }

        public override void Write(StringBuilder sb, int dx, int dy)
        {
            Point start = PointAt(startAngle);
            Point end = PointAt(startAngle + sweep);
            sb.AppendLine(string.Format("{0,-6} {1} {2} {3}", "OPEN", 2, 10, 255));
            // The start point's line also carries the start angle and the sweep in tenths of a
            // degree (270 becomes 2700), then the corners of the whole circle's box, which are the
            // centre minus and plus the radius.
            sb.AppendLine(string.Format("{0,-6} {1,-6} {2} {3} {4} {5} {6} {7}",
                (start.X - dx).CoordToMil(), (start.Y - dy).CoordToMil(),
                (int)Math.Round(startAngle * 10), (int)Math.Round(sweep * 10),
                (centre.X - radius - dx).CoordToMil(), (centre.Y - radius - dy).CoordToMil(),
                (centre.X + radius - dx).CoordToMil(), (centre.Y + radius - dy).CoordToMil()));
            // The end point lies at the start angle plus the sweep, so it can pass 360 without
            // harm.
            sb.AppendLine(string.Format("{0,-6} {1,-6}", (end.X - dx).CoordToMil(), (end.Y - dy).CoordToMil()));
        }
    }
}
