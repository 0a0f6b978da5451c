// Stand-in for Altium Designer's schematic editor: a plain in-memory schematic model that implements
// the SCH interfaces, so that a program or a test can build a schematic in code and the plug-in reads it.
// Coordinates are Altium's: 10 000 units a mil. A component is built unrotated, then placed by
// RotateBy90 and Mirror, which move its children about a point.
using System.Collections.Generic;
using DXP;

namespace SCH
{
    public abstract class GraphicalObject : ISch_GraphicalObject
    {
        public readonly TObjectId ObjectId;
        public readonly List<GraphicalObject> Children = [];

        public Point Location { get; set; }
        public TRotationBy90 Orientation { get; set; }
        public string Text { get; set; }
        public int OwnerPartId { get; set; }

        protected GraphicalObject(TObjectId objectId, Point location, string text = "")
        {
            ObjectId = objectId;
            Location = location;
            Text = text;
        }

        public void Add(params GraphicalObject[] children)
        {
            Children.AddRange(children);
        }

        public virtual string GetState_Text() => Text;

        public Point GetState_Location() => new(Location);

        public TRotationBy90 GetState_Orientation() => Orientation;

        public int GetState_OwnerPartId() => OwnerPartId;

        public virtual CoordRect BoundingRectangle() => new(Location.X, Location.Y, Location.X, Location.Y);

        public void SetState_xSizeySize()
        {
        }

        /// <summary>
        /// This does nothing in this stub, whereas Altium marks the object for redrawing.
        /// </summary>
        public void GraphicallyInvalidate()
        {
        }

        public ISch_Iterator SchIterator_Create() => new SchIterator(this);

        public void SchIterator_Destroy(ref ISch_Iterator iterator)
        {
            iterator = null;
        }

        /// <summary>Mirrors across the vertical line through centre, or turns by quarters anticlockwise.</summary>
        protected internal virtual void Transform(Point centre, bool mirror, int quarters)
        {
            Location = Move(Location, centre, mirror, quarters);
            Orientation = (TRotationBy90)((mirror ? 6 - (int)Orientation : (int)Orientation + quarters) % 4);
            foreach (GraphicalObject child in Children)
            {
                child.Transform(centre, mirror, quarters);
            }
        }

        protected static Point Move(Point point, Point centre, bool mirror, int quarters)
        {
            int x = point.X - centre.X;
            int y = point.Y - centre.Y;
            if (mirror)
            {
                x = -x;
            }
            for (int i = 0; i < quarters; i++)
            {
                (x, y) = (-y, x);
            }
            return new Point(centre.X + x, centre.Y + y);
        }
    }

    /// <summary>
    /// Walks an object's children in the order they were added, every level unless told the first only,
    /// keeping the kinds of the filter (all kinds without one); null after the last.
    /// </summary>
    public class SchIterator : ISch_Iterator
    {
        private readonly GraphicalObject owner;
        private TObjectSet filter;
        private TIterationDepth depth = TIterationDepth.eIterateAllLevels;
        private readonly List<GraphicalObject> found = [];
        private int next;

        public SchIterator(GraphicalObject owner)
        {
            this.owner = owner;
        }

        public void AddFilter_ObjectSet(TObjectSet set)
        {
            filter = set;
        }

        public void SetState_IterationDepth(TIterationDepth depth)
        {
            this.depth = depth;
        }

        public ISch_Object FirstSchObject()
        {
            found.Clear();
            Collect(owner);
            next = 0;
            return NextSchObject();
        }

        public ISch_Object NextSchObject() => next < found.Count ? found[next++] : null;

        private void Collect(GraphicalObject parent)
        {
            foreach (GraphicalObject child in parent.Children)
            {
                if (filter == null || filter.Contains(child.ObjectId))
                {
                    found.Add(child);
                }
                if (depth == TIterationDepth.eIterateAllLevels)
                {
                    Collect(child);
                }
            }
        }
    }

    public class FontManager : ISch_FontManager
    {
        private readonly List<(string Name, int Size, bool Bold, bool Italic)> fonts = [("Times New Roman", 10, false, false)];

        /// <summary>Registers a font; the answer is its id (the default font is 1).</summary>
        public int AddFont(string name, int size, bool bold, bool italic)
        {
            fonts.Add((name, size, bold, italic));
            return fonts.Count;
        }

        public void GetFontSpec(int fontId, ref int size, ref int rotation, ref bool underline, ref bool italic,
            ref bool bold, ref bool strikeout, ref string fontName)
        {
            // Rotation, underline and strikeout always come back as 0 or false in this stub,
            // whatever font was registered.
            var font = fonts[fontId >= 1 && fontId <= fonts.Count ? fontId - 1 : 0];
            size = font.Size;
            rotation = 0;
            underline = false;
            italic = font.Italic;
            bold = font.Bold;
            strikeout = false;
            fontName = font.Name;
        }
    }

    /// <summary>The SCH server: the schematic documents that are open, found by their path.</summary>
    public class SchServer : ISch_ServerInterface
    {
        public List<SchDocument> Documents { get; } = [];
        public FontManager FontManager { get; } = new();

        /// <summary>
        /// Loading in this stub only looks up documents that were already added to Documents, and
        /// gives null for any other path, whereas Altium opens the file from disk.
        /// </summary>
        public ISch_Document LoadSchDocumentByPath(string path) => GetSchDocumentByPath(path);

        public ISch_Document GetSchDocumentByPath(string path) => Documents.Find(d => d.GetState_DocumentName() == path);

        public ISch_FontManager GetState_FontManager() => FontManager;
    }

    public class SchDocument : GraphicalObject, ISch_Document
    {
        public SchDocument(string path)
            : base(TObjectId.eSheet, new Point(), path)
        {
        }

        public string GetState_DocumentName() => Text;

        /// <summary>
        /// This does nothing in this stub, whereas Altium refreshes the display of the current
        /// sheet.
        /// </summary>
        public void UpdateDisplayForCurrentSheet()
        {
        }
    }

    public class Label : GraphicalObject, ISch_Label
    {
        public int FontId { get; set; } = 1;
        public TTextJustification Justification { get; set; }

        public Label(string text, Point location)
            : this(TObjectId.eLabel, text, location)
        {
        }

        protected Label(TObjectId objectId, string text, Point location)
            : base(objectId, location, text)
        {
        }

        public int GetState_FontId() => FontId;

        public TTextJustification GetState_Justification() => Justification;

        /// <summary>Unrotated, 100 mil high and 60 mil a character.</summary>
        public override CoordRect BoundingRectangle() =>
            new(Location.X, Location.Y, Location.X + Text.Length * 600000, Location.Y + 1000000);
    }

    public class NetLabel : Label, ISch_NetLabel
    {
        public NetLabel(string text, Point location)
            : base(TObjectId.eNetLabel, text, location)
        {
        }
    }

    public class Parameter : Label, ISch_Parameter
    {
        public string Name { get; set; }
        public bool IsHidden { get; set; }

        public Parameter(string name, string text, Point location)
            : base(TObjectId.eParameter, text, location)
        {
            Name = name;
        }

        public string GetState_Name() => Name;

        public string GetState_CalculatedValueString() => Text;

        public string GetState_DisplayString() => Text;

        public bool GetState_IsHidden() => IsHidden;
    }

    public class Component : GraphicalObject, ISch_Component
    {
        public Parameter Designator { get; }
        public Parameter Comment { get; }
        public string LibReference { get; set; }
        public bool IsMirrored { get; private set; }
        public int PartCount { get; set; } = 1;
        public int CurrentPartId { get; set; } = 1;

        public Component(string designator, string libReference, Point location)
            : base(TObjectId.eSchComponent, location)
        {
            Designator = new Parameter("Designator", designator, new Point(location));
            Comment = new Parameter("Comment", libReference, new Point(location));
            LibReference = libReference;
        }

        public ISch_Parameter GetState_SchDesignator() => Designator;

        public ISch_Parameter GetState_SchComment() => Comment;

        public string GetState_LibReference() => LibReference;

        public bool GetState_IsMirrored() => IsMirrored;

        public int GetState_PartCountNoPart0() => PartCount;

        public int GetState_CurrentPartID() => CurrentPartId;

        public void Mirror(Point centre)
        {
            TRotationBy90 orientation = Orientation;
            Transform(centre, true, 0);
            Orientation = orientation;
            IsMirrored = !IsMirrored;
        }

        public void RotateBy90(Point centre, TRotationBy90 rotation)
        {
            Transform(centre, false, (int)rotation);
        }

        protected internal override void Transform(Point centre, bool mirror, int quarters)
        {
            base.Transform(centre, mirror, quarters);
            Designator.Transform(centre, mirror, quarters);
            Comment.Transform(centre, mirror, quarters);
        }
    }

    public class Pin : GraphicalObject, ISch_Pin
    {
        public string Designator { get; set; }
        public string Name { get; set; }
        public TPinElectrical Electrical { get; set; } = TPinElectrical.eElectricPassive;
        public int Length { get; set; }

        /// <summary>The pin runs Length from its location (the body end) in the way of its orientation.</summary>
        public Pin(string designator, string name, Point location, TRotationBy90 orientation, int length)
            : base(TObjectId.ePin, location)
        {
            Designator = designator;
            Name = name;
            Orientation = orientation;
            Length = length;
        }

        public string GetState_Designator() => Designator;

        public string GetState_Name() => Name;

        public TPinElectrical GetState_Electrical() => Electrical;

        public int GetState_Designator_CustomFontID() => 1;

        public int GetState_PinLength() => Length;
    }

    public class Polygon : GraphicalObject, ISch_Polygon
    {
        public List<Point> Vertices { get; }

        public Polygon(params Point[] vertices)
            : this(TObjectId.ePolygon, vertices)
        {
        }

        protected Polygon(TObjectId objectId, Point[] vertices)
            : base(objectId, new Point(vertices[0]))
        {
            Vertices = [.. vertices];
        }

        public int GetState_VerticesCount() => Vertices.Count;

        public Point GetState_Vertex(int index) => new(Vertices[index - 1]);

        protected internal override void Transform(Point centre, bool mirror, int quarters)
        {
            base.Transform(centre, mirror, quarters);
            for (int i = 0; i < Vertices.Count; i++)
            {
                Vertices[i] = Move(Vertices[i], centre, mirror, quarters);
            }
        }
    }

    public class Polyline : Polygon, ISch_Polyline
    {
        public Polyline(params Point[] vertices)
            : this(TObjectId.ePolyline, vertices)
        {
        }

        protected Polyline(TObjectId objectId, Point[] vertices)
            : base(objectId, vertices)
        {
        }
    }

    public class Wire : Polyline, ISch_Wire
    {
        public Wire(params Point[] vertices)
            : base(TObjectId.eWire, vertices)
        {
        }
    }

    public class Bus : Polyline, ISch_Bus
    {
        public Bus(params Point[] vertices)
            : base(TObjectId.eBus, vertices)
        {
        }
    }

    public class BusEntry : GraphicalObject, ISch_BusEntry
    {
        public Point Corner { get; set; }

        public BusEntry(Point location, Point corner)
            : base(TObjectId.eBusEntry, location)
        {
            Corner = corner;
        }

        public Point GetState_Corner() => new(Corner);
    }

    public class Junction : GraphicalObject, ISch_Junction
    {
        public Junction(Point location)
            : base(TObjectId.eJunction, location)
        {
        }
    }

    /// <summary>A port runs Width from its location, to the right or upwards as its style says.</summary>
    public class Port : GraphicalObject, ISch_Port
    {
        public int Width { get; set; }
        public TPortArrowStyle Style { get; set; }
        public TPortIO IOType { get; set; }

        public Port(string name, Point location, int width, TPortArrowStyle style, TPortIO ioType)
            : base(TObjectId.ePort, location, name)
        {
            Width = width;
            Style = style;
            IOType = ioType;
        }

        public int GetState_Width() => Width;

        public TPortArrowStyle GetState_Style() => Style;

        public TPortIO GetState_IOType() => IOType;
    }

    public class PowerObject : GraphicalObject, ISch_PowerObject
    {
        public TPowerObjectStyle Style { get; set; }

        public PowerObject(string net, Point location, TPowerObjectStyle style, TRotationBy90 orientation)
            : base(TObjectId.ePowerObject, location, net)
        {
            Style = style;
            Orientation = orientation;
        }

        public TPowerObjectStyle GetState_Style() => Style;
    }

    /// <summary>A sheet symbol: its location is the top left corner; its text is the sheet name.</summary>
    public class SheetSymbol : GraphicalObject, ISch_SheetSymbol
    {
        public int XSize { get; set; }
        public int YSize { get; set; }
        public Parameter SheetName { get; }
        public Parameter SheetFileName { get; }
        public string DesignItemId { get; set; } = string.Empty;

        public SheetSymbol(string sheetName, string sheetFileName, Point location, int xSize, int ySize)
            : base(TObjectId.eSheetSymbol, location)
        {
            SheetName = new Parameter("SheetName", sheetName, new Point(location));
            SheetFileName = new Parameter("SheetFileName", sheetFileName, new Point(location));
            XSize = xSize;
            YSize = ySize;
        }

        public override string GetState_Text() => SheetName.Text;

        public ISch_Parameter GetState_SchSheetFileName() => SheetFileName;

        public ISch_Parameter GetState_SchSheetName() => SheetName;

        public string GetState_DesignItemId() => DesignItemId;

        public override CoordRect BoundingRectangle() =>
            new(Location.X, Location.Y - YSize, Location.X + XSize, Location.Y);
    }

    public class SheetEntry : GraphicalObject, ISch_SheetEntry
    {
        public TLeftRightSide Side { get; set; }

        public SheetEntry(string name, TLeftRightSide side, Point location)
            : base(TObjectId.eSheetEntry, location, name)
        {
            Side = side;
        }

        public string GetState_Name() => Text;

        public TLeftRightSide GetState_Side() => Side;
    }

    public class Rectangle : GraphicalObject, ISch_Rectangle
    {
        public Point Corner { get; set; }

        public Rectangle(Point location, Point corner)
            : base(TObjectId.eRectangle, location)
        {
            Corner = corner;
        }

        public override CoordRect BoundingRectangle() => new(Location.X, Location.Y, Corner.X, Corner.Y);

        protected internal override void Transform(Point centre, bool mirror, int quarters)
        {
            base.Transform(centre, mirror, quarters);
            Corner = Move(Corner, centre, mirror, quarters);
        }
    }

    public class Arc : GraphicalObject, ISch_Arc
    {
        public int Radius { get; set; }
        public double StartAngle { get; set; }
        public double EndAngle { get; set; }

        public Arc(Point centre, int radius, double startAngle, double endAngle)
            : base(TObjectId.eArc, centre)
        {
            Radius = radius;
            StartAngle = startAngle;
            EndAngle = endAngle;
        }

        public int GetState_Radius() => Radius;

        public double GetState_StartAngle() => StartAngle;

        public double GetState_EndAngle() => EndAngle;

        protected internal override void Transform(Point centre, bool mirror, int quarters)
        {
            base.Transform(centre, mirror, quarters);
            (StartAngle, EndAngle) = mirror ? (180 - EndAngle, 180 - StartAngle) : (StartAngle + 90 * quarters, EndAngle + 90 * quarters);
        }
    }

    public class Ellipse : GraphicalObject, ISch_Ellipse
    {
        public int Radius { get; set; }
        public int SecondaryRadius { get; set; }

        public Ellipse(Point centre, int radius, int secondaryRadius)
            : base(TObjectId.eEllipse, centre)
        {
            Radius = radius;
            SecondaryRadius = secondaryRadius;
        }

        public int GetState_Radius() => Radius;

        public int GetState_SecondaryRadius() => SecondaryRadius;

        protected internal override void Transform(Point centre, bool mirror, int quarters)
        {
            base.Transform(centre, mirror, quarters);
            if (quarters % 2 == 1)
            {
                (Radius, SecondaryRadius) = (SecondaryRadius, Radius);
            }
        }
    }
}
