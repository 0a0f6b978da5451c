/*
 * Represents a schematic wire as a polyline of vertices, with optional connection objects at its
 * start (EndA) and its end (EndB). The ConnectedTo overloads test geometry and attach ends.
 * ConnectedTo(SchWire) returns a code that Concatenate uses to merge two wires, after which the
 * merged wire's ends are re-attached. Interception and Split break a wire where another wire's end
 * lands inside one of its segments. Write emits the end names and the vertices in mils after the
 * base class output.
 */
using System;
using System.Text;
using DXP;
using SCH;
using static Pads.Logic.Exporter.Utils;
using static SCH.ISch_GraphicalObjectHelper;
using static SCH.ISch_PolygonHelper;
using static SCH.ISch_WireHelper;

namespace Pads.Logic.Exporter
{
    class SchWire : SchWiredObject
    {
        /// <summary>
        /// Static counter shared by all wires. Each constructor increments it and takes the new
        /// value as WireID, so IDs start at 1 and stay unique only while the counter is not reset.
        /// </summary>
        public static int WireCnt { get; set; }

        /// <summary>
        /// A unique ID of the wire in a target design.
        /// </summary>
        public readonly int WireID;

        /// <summary>
        /// Returns tie dot if one is positioned on one of the wire ends
        /// </summary>
        public SchTieDot TieDot { get; set; }

        public SchWire(ISch_Wire wire)
            : base()
        {
            Location = GetState_Location(wire);
            Vertices = [];
            // The document API indexes vertices from 1, so the loop runs from 1 to the vertex
            // count and copies each vertex into a new Point.
            for (int i = 1; i <= wire.GetState_VerticesCount(); i++)
            {
                Vertices.Add(new Point(GetState_Vertex(wire, i)));
            }
            WireCnt++;
            WireID = WireCnt;
        }

        public SchWire()
        {
            Vertices = [];
            WireCnt++;
            WireID = WireCnt;
        }

        public SchWire(Point p1, Point p2)
        {
            Vertices = [new Point(p1), new Point(p2)];
            WireCnt++;
            WireID = WireCnt;
        }

        private ConnectObject endA;
        public ConnectObject EndA
        {
            get { return endA; }
            // Attaching a port object also links that port back to this wire and gives the wire
            // the port's net name. Any other object, or null, only sets the field.
            set
            {
                endA = value;
                if (endA is SchPortObject)
                {
                    ((SchPortObject)EndA).Wire = this;
                    ConnectedNetName = endA.ConnectedNetName;
                }
            }
        }

        private ConnectObject endB;
        public ConnectObject EndB
        {
            get { return endB; }
            set
            {
                endB = value;
                if (endB is SchPortObject)
                {
                    ((SchPortObject)EndB).Wire = this;
                    ConnectedNetName = endB.ConnectedNetName;
                }
            }
        }

        public override void Write(StringBuilder sb, int dx, int dy)
        {
            base.Write(sb, dx, dy);

            string startSymId = string.Empty;
            string endSymId = string.Empty;

            if (EndA != null)
            {
                startSymId = EndA.Name;
            }

            if (EndB != null)
            {
                endSymId = EndB.Name;
            }

            // Writes one line with the start and end names (empty when an end is unset), the
            // vertex count and a fixed 0, followed by one line per vertex.
            sb.AppendLine(string.Format("{0,-12} {1,-12} {2,-2} {3,-1}", startSymId, endSymId, Vertices.Count, 0));

            foreach (Point p in Vertices)
            {
                sb.AppendLine(string.Format("{0,-6} {1,-6}", Utils.CoordToMil(p.X), Utils.CoordToMil(p.Y)));
            }
        }

        /// <summary>
        /// True when pt lies on any segment. The wire needs at least one vertex, and a one-vertex
        /// wire never matches.
        /// </summary>
        public override bool ConnectedTo(Point pt)
        {
            bool result = false;
            Point bp = Vertices[0];
            for (int i = 1; i < Vertices.Count; i++)
            {
                Point ep = Vertices[i];
                if (Utils.PointOnLine(pt.X, pt.Y, bp.X, bp.Y, ep.X, ep.Y))
                {
                    result = true;
                    break;
                }
                bp = ep;
            }
            return result;
        }

        /// <summary>
        /// Connects wire to specified connection
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        public bool ConnectedTo(ConnectObject c)
        {
            // Returns true if c is already an end. Otherwise c is attached to the first free end
            // it touches, with the start vertex tried before the last, so a single call fills at
            // most one end.
            Point bp = Vertices[0];
            Point ep = Vertices[Vertices.Count - 1];

            if (EndA == c || EndB == c) { return (true); }

            if (EndA == null)
            {
                if (c.ConnectedTo(bp))
                {
                    EndA = c;
                    return (true);
                }
            }

            if (EndB == null)
            {
                if (c.ConnectedTo(ep))
                {
                    EndB = c;
                    return (true);
                }
            }

            return (false);
        }

        /// <summary>
        /// Zero length means exactly two equal vertices; a wire with more vertices all at one point
        /// does not count.
        /// </summary>
        private bool IsZeroLength()
        {
            if ((Vertices.Count == 2) && (PointEqual(Vertices[0], Vertices[1])))
            {
                return (true);
            }
            return (false);
        }

        /// <summary>
        /// Return codes: 0 means no join. Codes 1 to 4 mean this start meets w's start, this start
        /// meets w's end, this end meets w's start, and this end meets w's end. Codes 5 and 6 mean
        /// a zero-length w sits at this wire's start or end. Codes 1 to 4 require that this wire's
        /// other end is attached and that both touching ends are free.
        /// </summary>
        public int ConnectedTo(SchWire w)
        {
            //
            // Zero length wire inserted in Altium to
            // Tie 2 nets
            //
            if (w.IsZeroLength())
            {
                // A tie dot at the touching end of the longer wire gives 0.
                if (!IsZeroLength())
                {
                    if (PointEqual(w.Vertices[0], Vertices[0]))
                    {
                        if (!(EndA is SchTieDot)) { return (5); }
                        return (0);
                    }

                    if (PointEqual(w.Vertices[0], Vertices[Vertices.Count - 1]))
                    {
                        if (!(EndB is SchTieDot)) { return (6); }
                        return (0);
                    }
                }
                else
                {
                    if (PointEqual(w.Vertices[0], Vertices[0]))
                    {
                        // When both wires are zero length at the same point, code 5 is returned
                        // only if none of the four ends is a tie dot.
                        if (!(EndA is SchTieDot)
                        && !(EndB is SchTieDot)
                        && !(w.EndA is SchTieDot)
                        && !(w.EndB is SchTieDot))
                        {
                            return (5);
                        }
                        return (0);
                    }
                }
            }

            // If no zero-length case returned a code, the check falls through to endpoint
            // matching.
            if (EndA == null && EndB != null)
            {
                Point bp = Vertices[0];

                if (w.EndA == null)
                {
                    Point wbp = w.Vertices[0];

                    if (PointEqual(bp, wbp))
                    {
                        return (1);
                    }
                }

                if (w.EndB == null)
                {
                    Point wep = w.Vertices[w.Vertices.Count - 1];

                    if (PointEqual(bp, wep))
                    {
                        return (2);
                    }
                }
            }

            if (EndB == null && EndA != null)
            {
                Point ep = Vertices[Vertices.Count - 1];

                if (w.EndA == null)
                {
                    Point wbp = w.Vertices[0];

                    if (PointEqual(ep, wbp))
                    {
                        return (3);
                    }
                }

                if (w.EndB == null)
                {
                    Point wep = w.Vertices[w.Vertices.Count - 1];

                    if (PointEqual(ep, wep))
                    {
                        return (4);
                    }
                }
            }
            return (0);
        }

        public void Concatenate(SchWire w, int position)
        {
            // position must be a code from ConnectedTo(SchWire). Inserting each point at index 0
            // reverses the order: with w = [a, b, c] and this wire starting at a, case 1 yields
            // [c, b, a, a, ...], so w.EndB becomes the new start end. The shared point is kept
            // twice.
            switch (position)
            {
                //
                // endA to start
                //
                case 1:

                    for (int i = 0; i < w.Vertices.Count; i++)
                    {
                        Point wp = w.Vertices[i];
                        Vertices.Insert(0, wp);
                    }
                    EndA = w.EndB;

                    break;

                //
                // endA to end
                //
                case 2:

                    // Case 2 inserts w back to front, giving [a, b, c, c, ...] when this wire
                    // starts at c, so w.EndA becomes the new start end.
                    for (int i = w.Vertices.Count - 1; i >= 0; i--)
                    {
                        Point wp = w.Vertices[i];
                        Vertices.Insert(0, wp);
                    }
                    EndA = w.EndA;

                    break;

                //
                // endB to start
                //
                case 3:

                    // Cases 3 and 4 append to the end, in w's order or reversed, and take w.EndB
                    // or w.EndA respectively as the new end.
                    for (int i = 0; i < w.Vertices.Count; i++)
                    {
                        Point wp = w.Vertices[i];
                        Vertices.Add(wp);
                    }
                    EndB = w.EndB;

                    break;

                //
                // endB to end
                //
                case 4:

                    for (int i = w.Vertices.Count - 1; i >= 0; i--)
                    {
                        Point wp = w.Vertices[i];
                        Vertices.Add(wp);
                    }
                    EndB = w.EndA;

                    break;

                //
                // zero length
                //
                case 5:
                    // Zero-length merges add no vertices; they only copy w's first non-null end
                    // into an empty end.
                    if (EndA == null)
                    {
                        if (w.EndA != null)
                        {
                            EndA = w.EndA;
                        }
                        else if (w.EndB != null)
                        {
                            EndA = w.EndB;
                        }
                    }
                    break;

                //
                // zero length
                //
                case 6:

                    if (EndB == null)
                    {
                        if (w.EndA != null)
                        {
                            EndB = w.EndA;
                        }
                        else if (w.EndB != null)
                        {
                            EndB = w.EndB;
                        }
                    }
                    break;

                default:
                    DXP.Utils.ShowError("Invalid wire contatenation operation!", string.Empty);
                    break;
            }

            // Both ends are cleared and re-attached through ConnectedTo, which keeps an object
            // only if it touches the wire's start or last vertex.
            if (EndA != null)
            {
                ConnectObject ca = EndA;
                EndA = null;
                ConnectedTo(ca);
            }

            if (EndB != null)
            {
                ConnectObject cb = EndB;
                EndB = null;
                ConnectedTo(cb);
            }

        }

        /// <summary>
        /// Cuts this wire at lastPoint inside the segment that ends at Vertices[index]. The new
        /// wire gets lastPoint followed by the vertices from index on, and takes over EndB. This
        /// wire keeps the vertices before index, plus lastPoint. For example, [p0, p1, p2] split at
        /// index 1 with x on p0-p1 leaves this wire as [p0, x] and the new wire as [x, p1, p2].
        /// </summary>
        private SchWire Split(int index, Point lastPoint)
        {
            // The parameterless constructor gives the new wire a fresh WireID.
            SchWire w2 = new SchWire
            {
                Location = new(lastPoint)
            };
            w2.Vertices.Add(new Point(lastPoint));
            for (int i = index; i < this.Vertices.Count; i++)
            {
                w2.Vertices.Add(this.Vertices[i]);
            }

            w2.EndB = this.EndB;
            this.EndB = null;

            for (int i = this.Vertices.Count - 1; i >= index; i--)
            {
                this.Vertices.RemoveAt(i);
            }
            this.Vertices.Add(lastPoint);

            return w2;
        }

        /// <summary>
        /// Runs only when neither end of wire coincides with an end of this one. It walks this
        /// wire's segments in order, testing wire's start and then its end. At the first hit it
        /// splits this wire there and returns the point and the new tail through the ref
        /// parameters; otherwise it returns false and leaves the refs untouched.
        /// </summary>
        public bool Interception(SchWire wire, ref Point interception, ref SchWire newWire)
        {
            bool res = false;
            Point w1s = wire.Vertices[0];
            Point w1e = wire.Vertices[wire.Vertices.Count - 1];

            if (!PointEqual(w1s, this.Vertices[0])
                && !PointEqual(w1s, this.Vertices[this.Vertices.Count - 1])
                && !PointEqual(w1e, this.Vertices[0])
                && !PointEqual(w1e, this.Vertices[this.Vertices.Count - 1]))
            {
                Point bp = this.Vertices[0];

                for (int i = 1; i < this.Vertices.Count; i++)
                {
                    Point ep = this.Vertices[i];

                    if (PointOnLine(w1s.X, w1s.Y, bp.X, bp.Y, ep.X, ep.Y))
                    {
                        res = true;
                        interception = w1s;
                        newWire = Split(i, w1s);
                        break;
                    }

                    if (PointOnLine(w1e.X, w1e.Y, bp.X, bp.Y, ep.X, ep.Y))
                    {
                        res = true;
                        interception = w1e;
                        newWire = Split(i, w1e);
                        break;
                    }

                    bp = ep;
                }
            }
            return res;
        }
    }
}
