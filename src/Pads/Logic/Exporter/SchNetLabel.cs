/*
 * Models the net labels that tie wires to nets in the exported design. A label built from a
 * schematic net label stays unlocked. A label built for a port or power port is locked and linked
 * back to that object. An unlocked label is matched to the nearest pin, port, power port or wire
 * end through the AddClosestPin overloads, which share one running minimum distance so the closest
 * candidate across all calls wins. ConnectedTo tests whether the label sits on a wire.
 */
using System;
using System.Linq;
using DXP;
using SCH;
using static Pads.Logic.Exporter.Utils;
using static DXP.Utils;
using static SCH.ISch_BasicContainerHelper;
using static SCH.ISch_GraphicalObjectHelper;
using static SCH.ISch_LabelHelper;

namespace Pads.Logic.Exporter
{
    class SchNetLabel : ConnectObject
    {
        public string ItemName { get; set; }
        public Point ItemLoc { get; set; }
        private readonly TRotationBy90 orientation;
        private readonly TTextJustification justification;
        private readonly bool locked;
        /// <summary>
        /// Running minimum distance shared by both AddClosestPin overloads. It starts at
        /// int.MaxValue, so the first candidate is always taken, and it is never reset.
        /// </summary>
        private int maxDistance = int.MaxValue;

        public SchNetLabel(ISch_NetLabel net)
        {
            Name = Utils.ToPadsName(net.GetState_Text());
            Location = GetState_Location(net);
            orientation = GetState_Orientation(net);
            justification = GetState_Justification(net);
            // A name containing "[", "]" and "..", such as "D[0..7]", is treated as a bus and
            // rewritten by ToBusName.
            if (Name.Contains('[') && Name.Contains(']') && Name.Contains(".."))
            {
                Name = Utils.ToBusName(Name);
            }
        }

        /// <summary>
        /// Places a locked label beside a port and links the port back to it; AddClosestPin then
        /// leaves this label's target unchanged. The offsets below move the label in document
        /// units, depending on the arrow style and mirroring.
        /// </summary>
        public SchNetLabel(SchPort port)
        {
            Name = port.ConnectedNetName;
            Location = new(port.Location);
            ItemLoc = port.Location;
            ItemName = port.Name;
            int width = port.Width;
            int spacer = 3100000;
            int portLength = 2000000;

            //
            // Net label location adjustments.
            // The most tedious part...
            //
            port.NetLabel = this;
            locked = true;

            // Horizontal styles keep rotation 0 and shift X; vertical styles turn the label 90 or
            // 270 degrees and shift Y. For example, ePortLeft with Mirror() of 0 and a width of
            // 5000000 moves X left by 5000000 + 3100000 = 8100000. ePortNone_Horizontal uses the
            // opposite mirror test from ePortLeft, and any unlisted style leaves the location at
            // the port.
            switch (port.Style)
            {
                case TPortArrowStyle.ePortNone_Horizontal:
                    orientation = TRotationBy90.eRotate0;
                    if (port.Mirror() == 1)
                    {
                        Location.X -= width + spacer;
                    }
                    else
                    {
                        Location.X += spacer;
                    }
                    break;
                case TPortArrowStyle.ePortLeft:
                case TPortArrowStyle.ePortLeftRight:
                    orientation = TRotationBy90.eRotate0;
                    if (port.Mirror() == 0)
                    {
                        Location.X -= width + spacer;
                    }
                    else
                    {
                        Location.X += spacer;
                    }
                    break;
                case TPortArrowStyle.ePortRight:
                    orientation = TRotationBy90.eRotate0;
                    if (port.Mirror() == 0)
                    {
                        Location.X -= width + portLength;
                    }
                    else
                    {
                        Location.X += spacer;
                    }
                    break;
                case TPortArrowStyle.ePortTop:
                case TPortArrowStyle.ePortTopBottom:
                    orientation = TRotationBy90.eRotate90;
                    if (port.Mirror() == 0)
                    {
                        Location.Y -= width + spacer;
                    }
                    else
                    {
                        Location.Y += spacer;
                    }
                    break;
                case TPortArrowStyle.ePortNone_Vertical:
                case TPortArrowStyle.ePortBottom:
                    orientation = TRotationBy90.eRotate270;
                    if (port.Mirror() == 0)
                    {
                        Location.Y -= port.Width + portLength;
                    }
                    else
                    {
                        Location.Y += spacer;
                    }
                    break;
            }
        }

        public TRotationBy90 Orientation() { return (orientation); }

        public TTextJustification Justification() { return(justification); }

        /// <summary>
        /// Label for a power port, locked and linked back as in the port case. Only rotations 0 and
        /// 90 get an orientation and offset; any other value leaves the location at the port
        /// position.
        /// </summary>
        public SchNetLabel(SchPowerPort port)
        {
            Name = port.ConnectedNetName;
            Location = new(port.Location);
            ItemLoc = port.Location;
            ItemName = port.Name;
            port.NetLabel = this;
            locked = true;

            switch (port.Rotation)
            {
                // At rotation 0 the label moves vertically by a constant minus the port height, in
                // the direction chosen by Mirror, and moves 1000000 to the left. For example, a
                // Height of 500000 with Mirror 0 gives Y -= 2500000.
                case 0:
                    orientation = TRotationBy90.eRotate0;
                    if (port.Mirror == 0)
                    {
                        Location.Y -= 3000000 - port.Height;
                    }
                    else
                    {
                        Location.Y += 2200000 - port.Height;
                    }
                    Location.X -= 1000000;
                    break;
                case 90:
                    orientation = TRotationBy90.eRotate90;
                    if (port.Mirror == 0)
                    {
                        Location.X += 3000000 - port.Height;
                    }
                    else
                    {
                        Location.X -= 2200000 - port.Height;
                    }
                    Location.Y -= 1000000;
                    break;
            }
        }


        /// <summary>
        /// True when the label location lies on any segment between consecutive wire vertices; a
        /// wire with only one vertex never matches.
        /// </summary>
        public bool ConnectedTo( SchWire wire)
        {
            Point j = wire.Vertices[0];
            for (int i = 1; i < wire.Vertices.Count; i++)
            {
                Point k = wire.Vertices[i];
                if (Utils.PointOnLine(Location.X, Location.Y, j.X, j.Y, k.X, k.Y))
                {
                    return (true);
                }
                j = k;
            }
            return (false);
        }
       
        /// <summary>
        /// Considers one connection object as the label's target. Locked labels never change
        /// target, and port objects that already have a label are skipped. Only objects whose net
        /// name equals the label name count. Among pins, ports and power ports, a strictly nearer
        /// object replaces the current target, so a tie keeps the earlier one.
        /// </summary>
        public void AddClosestPin(ConnectObject conn)
        {
            if (this.locked)
            {
                return;
            }

            if ((conn is SchPortObject)
                && ((SchPortObject)conn).NetLabel != null)
            {
                return;
            }

            if (conn.ConnectedNetName == Name)
            {
                Point pt = new(Location);

                if (conn is SchPin)
                {
                    Point c = ((SchPin)conn).Location;
                    int dist = Utils.LineDistance(pt.X, pt.Y, c.X, c.Y);
                    if (dist < maxDistance)
                    {
                        maxDistance = dist;
                        ItemName = conn.Name;
                        ItemLoc = c;
                    }
                }

                if (conn is SchPort)
                {
                    Point c = ((SchPort)conn).Location;
                    int dist = Utils.LineDistance(pt.X, pt.Y, c.X, c.Y);
                    if (dist < maxDistance)
                    {
                        maxDistance = dist;
                        ItemName = conn.Name;
                        ItemLoc = c;
                    }
                }

                if (conn is SchPowerPort)
                {
                    // For a power port, the distance uses the location of its underlying schematic
                    // object.
                    Point c = GetState_Location(((SchPowerPort)conn).Port);
                    int dist = Utils.LineDistance(pt.X, pt.Y, c.X, c.Y);
                    if (dist < maxDistance)
                    {
                        maxDistance = dist;
                        ItemName = conn.Name;
                        ItemLoc = c;
                    }
                }
            }
        }

        /// <summary>
        /// Runs the same search over a wire's two ends, skipping missing ends, tie dots and locked
        /// ends. Unlike the other overload, it does not compare net names.
        /// </summary>
        public void AddClosestPin(SchWire wire)
        {
            if (locked)
            {
                return;
            }

            Point p = new Point(Location);

            if (wire.EndA != null
                && !(wire.EndA is SchTieDot)
                && !wire.EndA.Locked())
            {
                Point c = wire.EndA.Location;
                int dist = Utils.LineDistance(p.X, p.Y, c.X, c.Y);
                if (dist < maxDistance)
                {
                    maxDistance = dist;
                    ItemName = wire.EndA.Name;
                    ItemLoc = c;
                }
            }

            if (wire.EndB != null
                && !(wire.EndB is SchTieDot)
                && !wire.EndB.Locked())
            {
                Point c = wire.EndB.Location;
                int dist = Utils.LineDistance(p.X, p.Y, c.X, c.Y);
                if (dist < maxDistance)
                {
                    maxDistance = dist;
                    ItemName = wire.EndB.Name;
                    ItemLoc = c;
                }
            }
        }
    }
}
