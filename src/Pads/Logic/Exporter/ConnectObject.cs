/*
 * Models the schematic objects that take part in connectivity for the PADS Logic export: component
 * and sheet-entry pins, buses, ports, power ports and junctions. Each object is built from an
 * Altium schematic object, takes a generated name made of a fixed prefix plus an index, and stores
 * its location in schematic coordinates. ConnectedTo tests whether a point lands on the object's
 * connection spot, and Write appends the object's record lines to a StringBuilder, converting
 * coordinates with CoordToMil. The base class supplies empty defaults, so unless a class overrides
 * them, Write adds nothing and ConnectedTo and Locked answer false.
 */
using DXP;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using EDP;
using SCH;

namespace Pads.Logic.Exporter
{
    abstract class ConnectObject
    {
        public String Name { get; set; }
        public String ConnectedNetName { get; set; }

        public DXP.Point Location { get; set; }

        public ConnectObject()
        {
            // Starting from an empty string rather than null means SchBus.Write's null check
            // passes for objects that were never assigned a net.
            ConnectedNetName = "";
        }

        public virtual bool Locked()
        {
            return false;
        }

        public virtual bool ConnectedTo(DXP.Point pt)
        {
            return false;
        }

        /// <summary>
        /// The base writer appends nothing; the overrides call it first and then add their own
        /// lines.
        /// </summary>
        public virtual void Write(StringBuilder sb, int dx, int dy)
        { }
    }

    class SchPin : ConnectObject
    {
        public readonly String DecalName;
        public readonly String Caption;
        public readonly String Designator;
        public readonly TPinElectrical ElectricalType;
        public readonly int FontId;
        public readonly DXP.Point Location0;
        public readonly int Length;
        public readonly int Mirror;
        public readonly int Rotation;

        public TRotationBy90 Orientation { get; set; }
        public bool IsConnected { get; set; }

        public SchPin(String partName,
            ISch_Pin pin, int index)
        {
            Name = Utils.GetPinName(partName, pin.GetState_Designator(), index);

            // A pin without a name falls back to its designator for the caption.
            Caption = (pin.GetState_Name() ?? pin.GetState_Designator()).ToPadsName();
            // Designator is whatever follows the first dot in Name; for example, U1.5 gives 5. A
            // name without a dot keeps its full text, because IndexOf returns -1 and nothing is
            // removed.
            Designator = Name.Remove(0, Name.IndexOf(".") + 1);
            ElectricalType = pin.GetState_Electrical();
            FontId = pin.GetState_Designator_CustomFontID();
            DecalName = ElectricalType.PinElectricalToDecal();

            // Location0 keeps the pin's own location, while Location is a separate point that the
            // switch below shifts and that Write and ConnectedTo use.
            Location0 = new DXP.Point(pin.GetState_Location());
            Location = new DXP.Point(Location0);

            Orientation = pin.GetState_Orientation();
            IsConnected = false;

            Length = (int)pin.GetState_PinLength();

            Mirror = 0;
            // Location is moved 1000000 coordinate units along the pin's orientation, regardless
            // of Length. At 0 it moves +X; at 180 it moves -X with Mirror 1; at 90 it moves +Y
            // with Rotation 90; at 270 it moves -Y with Mirror 2 and Rotation 90. For example, a
            // 0-degree pin at (2000000, 500000) ends at (3000000, 500000).
            switch (Orientation)
            {
                case TRotationBy90.eRotate0:
                    Mirror = 0;
                    Location.X += 1000000;
                    break;
                case TRotationBy90.eRotate180:
                    Location.X -= 1000000;
                    Mirror = 1;
                    break;
                case TRotationBy90.eRotate90:
                    Location.Y += 1000000;
                    Mirror = 0;
                    Rotation = 90;
                    break;
                case TRotationBy90.eRotate270:
                    Location.Y -= 1000000;
                    Mirror = 2;
                    Rotation = 90;
                    break;
                default: break;
            }
        }

        public SchPin(String partName, ISch_SheetEntry s, int index, String decalName)
        {
            // Sheet-entry pins are numbered by index after the part name, so part S1 with index 3
            // gives S1.3 and designator 3. They are always passive, with font 1 and a fixed Length
            // of 3200000.
            Name = partName + "." + index;
            DecalName = decalName;
            Designator = index.ToString();
            Caption = s.GetState_Name().ToPadsName();
            ElectricalType = TPinElectrical.eElectricPassive;
            FontId = 1;
            Location0 = new DXP.Point(s.GetState_Location());
            // Unlike a component pin, a sheet entry's location is not shifted.
            Location = new DXP.Point(Location0);
            IsConnected = false;
            Length = 3200000;

            // The entry's side picks the orientation and mirror. Left gives 0 with Mirror 0, right
            // gives 180 with Mirror 1, bottom gives 270 with Mirror 2, and top gives 90 with
            // Mirror 0. Bottom and top set Rotation 90, while left and right leave it at 0.
            switch (s.GetState_Side())
            {
                case TLeftRightSide.eLeftRightSideOnLeft:
                    Mirror = 0;
                    Orientation = TRotationBy90.eRotate0;
                    break;
                case TLeftRightSide.eLeftRightSideOnRight:
                    Mirror = 1;
                    Orientation = TRotationBy90.eRotate180;
                    break;
                case TLeftRightSide.eLeftRightSideOnBottom:
                    Mirror = 2;
                    Rotation = 90;
                    Orientation = TRotationBy90.eRotate270;
                    break;
                case TLeftRightSide.eLeftRightSideOnTop:
                    Mirror = 0;
                    Rotation = 90;
                    Orientation = TRotationBy90.eRotate90;
                    break;
            }
        }

        public override void Write(StringBuilder sb, int dx, int dy)
        {
            // The record position is Location minus dx and dy, so the caller's origin offset is
            // removed before conversion to mils.
            var pt = new DXP.Point(Location);
            pt.X -= dx;
            pt.Y -= dy;
            Int32 rot = 0;
            Int32 just = 0;
            // GetTextParams derives the text rotation and justification codes from the pin
            // orientation, and both codes appear twice in the T line.
            Utils.GetTextParams(Orientation, TTextJustification.eJustify_BottomCenter, ref rot, ref just);

            // Each pin gives two lines: a T line with position, rotation, mirror, text settings
            // and decal name, then a P line of fixed values.
            sb.AppendLine(string.Format("T{0,-5} {1,-5} {2} {3} {4} {5} {6} {7} {8} {9} {10} {11} {12}",
                                    pt.X.CoordToMil(), pt.Y.CoordToMil(),
                                    Rotation, Mirror, 60, 10, rot, just, 140, 10, rot, just, DecalName));
            sb.AppendLine(string.Format("P{0} {1} {2} {3} {4} {5} {6} {7} {8}",
                                     0, 0, 0, 0, 0, 0, 0, 0, 192));
        }

        public override bool ConnectedTo(DXP.Point pt)
        {
            bool res = false;

            // Only an exact match with the shifted Location counts. A match sets IsConnected, and
            // this method never clears it again.
            var point = Location;
            res = (point.X == pt.X && point.Y == pt.Y);
            if (!res)
                switch (Orientation)
                {
                    case TRotationBy90.eRotate0:
                        res = (point.X == pt.X && point.Y == pt.Y);
                        break;
                    case TRotationBy90.eRotate90:
                        res = (point.X == pt.X && point.Y == pt.Y);
                        break;
                    case TRotationBy90.eRotate180:
                        res = (point.X == pt.X && point.Y == pt.Y);
                        break;
                    case TRotationBy90.eRotate270:
                        res = (point.X == pt.X && point.Y == pt.Y);
                        break;
                }
            if (res)
            {
                IsConnected = true;
            }
            return res;
        }
    }

    class SchWiredObject : ConnectObject
    {
        /// <summary>
        /// Vertices is not set by this constructor; derived classes fill it.
        /// </summary>
        public List<DXP.Point> Vertices { get; set; }

        public SchWiredObject()
        {
        }
    }

    /// <summary>
    /// Record in sch file: 
    /// Sheet Name: 
    /// DRAW BUS heading:
    /// {Object Name}{Connected Net Name}{Vertices Count}
    /// :
    /// {Vertex Coordinates}
    /// DRAW PORT record
    /// ENDSHEET
    /// </summary>
    class SchBus : SchWiredObject
    {
        public readonly List<SchPort> Items;

        public void CreateName(int index)
        {
            // Bus names are @@@B plus an index padded to two digits; for example, index 7 gives
            // @@@B07. SchPort.Write writes any port whose symbol name starts with @@ as a bus
            // port.
            Name = "@@@B" + index.ToString("D2");
        }

        public SchBus(int index, ISch_Bus bus)
        {
            CreateName(index);

            Location = bus.GetState_Location();

            Items = new List<SchPort>();

            Vertices = new List<DXP.Point>();
            // The loop reads vertices 1 through the vertex count inclusive.
            for (var i = 1; i <= bus.GetState_VerticesCount(); i++)
            {
                Vertices.Add(new DXP.Point(bus.GetState_Vertex(i)));
            }
            //Обход ломанной линии шины для корректного отображения на PADS только Г-образных сегментов
            for (int i = 1; i < Vertices.Count - 2; i++)
            {
                // Each window of four consecutive vertices is checked; because i+2 must stay below
                // Count, the first and last vertices never move.
                DXP.Point pt1 = Vertices[i - 1];
                DXP.Point pt2 = Vertices[i];
                DXP.Point pt3 = Vertices[i + 1];
                DXP.Point pt4 = Vertices[i + 2];

                //Prev segment
                if (pt2.X != pt3.X && pt2.Y != pt3.Y)
                {//Not Г-shape segment
                    // A diagonal middle segment is replaced by a corner point. After a vertical
                    // first segment and a horizontal last one, the corner is (pt1.X, pt4.Y); after
                    // a horizontal first segment and a vertical last one, it is (pt4.X, pt1.Y);
                    // other shapes are skipped. For example, (0,0),(0,10),(5,15),(20,15) turns
                    // both middle vertices into (0,15).
                    if (pt1.X == pt2.X && pt3.Y == pt4.Y)
                    {
                        pt2.X = pt1.X;
                        pt2.Y = pt4.Y;
                    }
                    else
                    {
                        if (pt1.Y != pt2.Y || pt3.X != pt4.X)
                            continue;
                        pt2.X = pt4.X;
                        pt2.Y = pt1.Y;
                    }

                    // Setting pt3 equal to pt2 leaves a duplicate vertex, which the removal loop
                    // below deletes.
                    pt3.X = pt2.X;
                    pt3.Y = pt2.Y;

                    Vertices[i] = pt2;
                    Vertices[i+1] = pt3;
                }
            }

            //Проверка на дублирование вершин бус
            for (int i = Vertices.Count - 1; i > 0; i--)
            {
                // Walking backwards keeps RemoveAt from shifting vertices not yet compared, and
                // each vertex equal to its predecessor is dropped.
                if (Utils.PointEqual(Vertices[i], Vertices[i-1]))
                    Vertices.RemoveAt(i);
            }

        }

        /// <summary>
        /// This constructor leaves Name unset; CreateName can assign one.
        /// </summary>
        public SchBus()
        {
            Items = new List<SchPort>();
            Vertices = new List<DXP.Point>();
        }

        public override void Write(StringBuilder sb, int dx, int dy)
        {
            base.Write(sb, dx, dy);
            if ((ConnectedNetName != null))
            {
                // The net name is passed through ToBusName on every call. A header line with name,
                // net and vertex count follows, then one line per vertex in mils.
                ConnectedNetName = ConnectedNetName.ToBusName();
                sb.AppendLine(string.Format("{0,-8} {1} {2}", Name, ConnectedNetName, Vertices.Count));
                for (Int32 i = 0; i < Vertices.Count; i++)
                {
                    var pt = Vertices[i];
                    sb.AppendLine(string.Format("{0,-6} {1,-6}",
                                    pt.X.CoordToMil(), pt.Y.CoordToMil()));
                }
            }
        }

        public override bool ConnectedTo(DXP.Point pt)
        {
            bool res = false;

            //Рисуем шину как набор отрезков
            var p1 = Vertices[0];
            for (var j = 1; j < Vertices.Count; j++)
            {
                var p2 = Vertices[j];
                var line = Utils.PointOnLine(pt.X, pt.Y, p1.X, p1.Y, p2.X, p2.Y);
                if (line)
                {
                    res = true;
                    break;
                }
                else
                    p1 = p2;
            }
            return res;
        }
    }

    /// <summary>
    /// Port in sch this record:
    /// NetRec nn to nn.[nn]
    /// DRAW PORT Record: name, signal name, location x y, symbol name, rot mir.
    /// PORT flow, style
    /// ENDSHEET
    /// </summary>
    class SchPortObject : ConnectObject
    {
        /// <summary>
        /// NetLabel and Wire are assigned after construction; Locked reads NetLabel and
        /// SchPort.Mirror reads Wire.
        /// </summary>
        public SchNetLabel NetLabel { get; set; }
        public SchWire Wire { get; set; }

        public override bool Locked()
        {
            return NetLabel != null;
        }

        public SchPortObject()
        {
        }
    }

    class SchPort : SchPortObject
    {
        private readonly TPortIO portIOType;
        /// <summary>
        /// Ports built from the schematic keep this default symbol; the bus-port constructor
        /// replaces it with the bus name.
        /// </summary>
        private String symbolName = "$OSR_SYMS";
        public readonly Int32 Width;
        public readonly TPortArrowStyle Style;

        public SchPort(Int32 index, ISch_Port port)
        {
            Name = "@@@O" + index.ToString("D");
            ConnectedNetName = port.GetState_Text().ToPadsName();
            Location = port.GetState_Location();
            Width = port.GetState_Width();
            Style = port.GetState_Style();
            portIOType = port.GetState_IOType();
        }

        /// <summary>
        /// In the bus-port constructor, Width, Style and the IO type keep their default values.
        /// </summary>
        public SchPort(Int32 index, DXP.Point loc, String netName, String busName)
        {
            Name = "@@@O" + index.ToString("D");
            symbolName = busName;
            ConnectedNetName = netName;
            Location = loc;
        }

        /// <summary>
        /// Horizontal arrow styles give rotation 0 and vertical ones give 90; any other style stays
        /// at 0.
        /// </summary>
        private Int32 Rotation()
        {
            var rotation = 0;
            switch (Style)
            {
                case TPortArrowStyle.ePortNone_Horizontal:
                case TPortArrowStyle.ePortLeft:
                    rotation = 0;
                    break;
                case TPortArrowStyle.ePortRight:
                case TPortArrowStyle.ePortLeftRight:
                    rotation = 0;
                    break;
                case TPortArrowStyle.ePortNone_Vertical:
                    rotation = 90;
                    break;
                case TPortArrowStyle.ePortTop:
                    rotation = 90;
                    break;
                case TPortArrowStyle.ePortBottom:
                case TPortArrowStyle.ePortTopBottom:
                    rotation = 90;
                    break;
            }
            return rotation;
        }

        public Int32 Mirror()
        {
            var result = 0;
            var rotation = Rotation();
            // With an attached wire, the reference point is the midpoint of the wire segment at
            // the port's end: the first segment if the port touches the first vertex, otherwise
            // the last. The wire needs at least two vertices, and ConnectedTo only changes a point
            // it builds itself, so this check does not move the port.
            if (Wire != null)
            {
                var p = new DXP.Point();
                if (ConnectedTo(Wire.Vertices[0]))
                {
                    p.X = (Wire.Vertices[0].X + Wire.Vertices[1].X) / 2;
                    p.Y = (Wire.Vertices[0].Y + Wire.Vertices[1].Y) / 2;
                }
                else
                {
                    p.X = (Wire.Vertices[Wire.Vertices.Count - 1].X + Wire.Vertices[Wire.Vertices.Count - 2].X) / 2;
                    p.Y = (Wire.Vertices[Wire.Vertices.Count - 1].Y + Wire.Vertices[Wire.Vertices.Count - 2].Y) / 2;

                }
                // Mirror 1 for horizontal or 2 for vertical ports is chosen when the port location
                // is at or beyond that midpoint; for example, a port at X 1000 with a midpoint at
                // X 600 gives 1.
                switch (rotation)
                {
                    case 0:
                        if (Location.X >= p.X)
                            result = 1;
                        break;
                    case 90:
                        if (Location.Y >= p.Y)
                            result = 2;
                        break;

                }

            }

            // Unspecified, bidirectional and output ports invert the choice: 0 becomes 1 for
            // horizontal or 2 for vertical ports, 1 becomes 2, and 2 becomes 1. Input ports keep
            // it. For example, the port above ends with 2 if it is an output.
            switch (portIOType)
            {
                case TPortIO.ePortUnspecified:
                case TPortIO.ePortBidirectional:
                    switch (result)
                    {
                        case 0:
                            if (Rotation() == 0)
                                result = 1;
                            else
                                result = 2;
                            break;
                        case 1:
                            result = 2;
                            break;
                        case 2:
                            result = 1;
                            break;
                    }
                    break;
                case TPortIO.ePortOutput:
                    switch (result)
                    {
                        case 0:
                            if (Rotation() == 0)
                                result = 1;
                            else
                                result = 2;
                            break;
                        case 1:
                            result = 2;
                            break;
                        case 2:
                            result = 1;
                            break;
                    }
                    break;
            }
            return result;
        }

        public override void Write(StringBuilder sb, Int32 dx, Int32 dy)
        {
            base.Write(sb, dx, dy);
            // Bus ports, whose symbol name starts with @@, are written with rotation 0, mirror 0
            // and type -1. Other ports use the IO type code (3 unspecified, 2 bidirectional, 0
            // input, 1 output) together with the computed Rotation and Mirror.
            if (symbolName.StartsWith("@@"))
            {
                sb.AppendLine(string.Format("{0,-9} {1} {2} {3,-6} {4,-6} {5} {6} {7}",
                                    Name, ConnectedNetName, symbolName, Location.X.CoordToMil(), Location.Y.CoordToMil(), 0, 0, -1));
            }
            else
            {
                int type = 0;
                switch (portIOType)
                {
                    case TPortIO.ePortUnspecified:
                        type = 3;
                        break;
                    case TPortIO.ePortBidirectional:
                        type = 2;
                        break;
                    case TPortIO.ePortInput:
                        type = 0;
                        break;
                    case TPortIO.ePortOutput:
                        type = 1;
                        break;
                }

                sb.AppendLine(string.Format("{0,-9} {1} {2} {3,-6} {4,-6} {5} {6} {7}",
                                    Name, ConnectedNetName, symbolName, Location.X.CoordToMil(), Location.Y.CoordToMil(), Rotation(), Mirror(), type));
            }
        }

        /// <summary>
        /// A point connects only on the port's centre line. For horizontal styles it must share the
        /// Y and sit at Location.X minus Width, Location.X plus Width, or exactly Location.X;
        /// vertical styles apply the same rule to Y. For example, Location (1000,500) with Width
        /// 300 accepts (700,500), (1300,500) and (1000,500) but not (800,500).
        /// </summary>
        public override bool ConnectedTo(DXP.Point pt)
        {
            bool res = false;

            var port = new DXP.Point(Location);
            switch (Style)
            {
                case TPortArrowStyle.ePortNone_Horizontal:
                case TPortArrowStyle.ePortLeft:
                case TPortArrowStyle.ePortRight:
                case TPortArrowStyle.ePortLeftRight:
                    if (port.Y == pt.Y)
                        if (pt.X < port.X)
                        {
                            if ((res = (pt.X == (port.X - Width))) == true)
                                port.X -= Width;
                        }
                        else if (pt.X > port.X)
                        {
                            if ((res = (pt.X == (port.X + Width))) == true)
                                port.X += Width;
                        }
                        else
                            res = (pt.X == port.X);
                    break;
                case TPortArrowStyle.ePortNone_Vertical:
                case TPortArrowStyle.ePortTop:
                case TPortArrowStyle.ePortBottom:
                case TPortArrowStyle.ePortTopBottom:
                    if (port.X == pt.X)
                        if (pt.Y < port.Y)
                        {
                            if ((res = (pt.Y == (port.Y - Width))) == true)
                                port.Y -= Width;
                        }
                        else
                            if (pt.Y > port.Y)
                        {
                            if ((res = (pt.Y == (port.Y + Width))) == true)
                                port.Y += Width;
                        }
                        else
                            res = (pt.Y == port.Y);
                    break;
                default: break;
            }
            return res;
        }
    }

    class SchPowerPort : SchPortObject
    {
        public readonly ISch_PowerObject Port;
        public readonly Int32 Rotation;
        public readonly Int32 Mirror;
        private readonly String typeName;
        private readonly Int32 altDecal;

        public Int32 Height { get; set; }

        public SchPowerPort(Int32 index, ISch_PowerObject port)
        {
            Port = port;
            Name = "@@@O" + index.ToString("D");
            ConnectedNetName = Port.GetState_Text().ToPadsName();
            Location = port.GetState_Location();

            Height = 0;
            // The orientation maps to rotation and mirror: 0 and 180 give rotation 90 with mirror
            // 0 or 1, while 90 and 270 give rotation 0 with mirror 2 or 0.
            switch (port.GetState_Orientation())
             {
                case TRotationBy90.eRotate0:
                    Rotation = 90;
                    Mirror = 0;
                    break;
                case TRotationBy90.eRotate180:
                    Rotation = 90;
                    Mirror = 1;
                    break;
                case TRotationBy90.eRotate90:
                    Rotation = 0;
                    Mirror = 2;
                    break;
                case TRotationBy90.eRotate270:
                    Rotation = 0;
                    Mirror = 0;
                    break;
            }
            // The style picks the symbol family, a variant number and a Height. Ground styles
            // other than signal ground leave Height at 0, and a style not listed here leaves
            // typeName null.
            switch (Port.GetState_Style())
            {
                case TPowerObjectStyle.ePowerCircle:
                    typeName = "$PWR_SYMS"; altDecal = 0; Height = 400000;
                    break;
                case TPowerObjectStyle.ePowerArrow:
                    typeName = "$PWR_SYMS"; altDecal = 1; Height = 400000;
                    break;
                case TPowerObjectStyle.ePowerWave:
                    typeName = "$PWR_SYMS"; altDecal = 2; Height = 800000;
                    break;
                case TPowerObjectStyle.ePowerBar:
                    typeName = "$PWR_SYMS"; altDecal = 3; Height = 1000000;
                    break;
                case TPowerObjectStyle.eGOSTPowerArrow:
                    typeName = "$PWR_SYMS"; altDecal = 4; Height = 1000000;
                    break;
                case TPowerObjectStyle.eGOSTBar:
                    typeName = "$PWR_SYMS"; altDecal = 5; Height = 1000000;
                    break;
                case TPowerObjectStyle.ePowerGndPower:
                    typeName = "$GND_SYMS"; altDecal = 0;
                    break;
                case TPowerObjectStyle.ePowerGndEarth:
                    typeName = "$GND_SYMS"; altDecal = 1;
                    break;
                case TPowerObjectStyle.ePowerGndSignal:
                    typeName = "$GND_SYMS"; altDecal = 2; Height = 500000;
                    break;
                case TPowerObjectStyle.eGOSTPowerGndPower:
                    typeName = "$GND_SYMS"; altDecal = 3;
                    break;
                case TPowerObjectStyle.eGOSTPowerGndEarth:
                    typeName = "$GND_SYMS"; altDecal = 4;
                    break;
            }

        }

        public override void Write(StringBuilder sb, Int32 dx, Int32 dy)
        {
            base.Write(sb, dx, dy);
            // A power port is one line: name, net, symbol family, location in mils, rotation,
            // mirror and variant number.
            sb.AppendLine(string.Format("{0,-9} {1} {2} {3,-6} {4,-6} {5} {6} {7}",
                                Name, ConnectedNetName, typeName, Location.X.CoordToMil(), Location.Y.CoordToMil(), Rotation, Mirror, altDecal));
        }

        public override bool ConnectedTo(DXP.Point pt)
        {
            // Power ports and junctions connect only at their exact location.
            return (Location.X == pt.X && Location.Y == pt.Y);
        }
    }

    class SchTieDot : ConnectObject
    {
        public readonly List<SchWire> WireList;

        public bool IsProcessed { get; set; }

        public SchTieDot(Int32 index, ISch_Junction dot)
        {
            IsProcessed = false;
            Location = dot.GetState_Location();
            Name = "@@@D" + index.ToString("D");
            // WireList starts empty in both constructors.
            WireList = new List<SchWire>();
        }

        public SchTieDot(Int32 index, DXP.Point p)
        {
            Location = p;
            Name = "@@@D" + index.ToString("D");
            WireList = new List<SchWire>();
        }

        public override void Write(StringBuilder sb, Int32 dx, Int32 dy)
        {
            base.Write(sb, dx, dy);
            sb.AppendLine(string.Format("{0,-9} {1,-6} {2,-6}",
                                   Name, Location.X.CoordToMil(), Location.Y.CoordToMil()));
        }

        public override bool ConnectedTo(DXP.Point pt)
        {
            return (Location.X == pt.X && Location.Y == pt.Y);
        }
    }
}
