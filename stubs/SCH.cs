// Stand-in for Altium Designer's SCH SDK: the kinds, interfaces and helpers the plug-in calls,
// written from its calls. The in-memory schematic model that implements them is in SchModel.cs.
using System.Collections.Generic;
using DXP;

namespace SCH
{
    public enum TRotationBy90 { eRotate0, eRotate90, eRotate180, eRotate270 }

    public enum TTextJustification
    {
        eJustify_BottomLeft, eJustify_BottomCenter, eJustify_BottomRight,
        eJustify_CenterLeft, eJustify_Center, eJustify_CenterRight,
        eJustify_TopLeft, eJustify_TopCenter, eJustify_TopRight,
    }

    public enum TPinElectrical
    {
        eElectricInput, eElectricIO, eElectricOutput, eElectricOpenCollector,
        eElectricPassive, eElectricHiZ, eElectricOpenEmitter, eElectricPower,
    }

    public enum TLeftRightSide { eLeftRightSideOnLeft, eLeftRightSideOnRight, eLeftRightSideOnTop, eLeftRightSideOnBottom }

    public enum TPortArrowStyle
    {
        ePortNone_Horizontal, ePortLeft, ePortRight, ePortLeftRight, ePortNone_Vertical, ePortTop, ePortBottom, ePortTopBottom,
    }

    public enum TPortIO { ePortUnspecified, ePortOutput, ePortInput, ePortBidirectional }

    public enum TPowerObjectStyle
    {
        ePowerCircle, ePowerArrow, ePowerBar, ePowerWave, ePowerGndPower, ePowerGndSignal, ePowerGndEarth,
        eGOSTPowerArrow, eGOSTPowerGndPower, eGOSTPowerGndEarth, eGOSTBar,
    }

    public enum TIterationDepth { eIterateFirstLevel, eIterateAllLevels }

    public enum TObjectId
    {
        eSheet, eSchComponent, ePin, eLabel, eParameter, eNetLabel, eWire, eBus, eBusEntry, eJunction,
        ePort, ePowerObject, eSheetSymbol, eSheetEntry, eRectangle, ePolyline, ePolygon, eArc, eEllipse,
    }

    public class TObjectSet
    {
        private readonly HashSet<TObjectId> ids;

        public TObjectSet(params TObjectId[] ids)
        {
            this.ids = new HashSet<TObjectId>(ids);
        }

        public bool Contains(TObjectId id) => ids.Contains(id);
    }

    public interface ISch_Iterator
    {
        void AddFilter_ObjectSet(TObjectSet set);
        void SetState_IterationDepth(TIterationDepth depth);
        ISch_Object FirstSchObject();
        ISch_Object NextSchObject();
    }

    public interface ISch_Object
    {
    }

    public interface ISch_BasicContainer : ISch_Object
    {
        string GetState_Text();
        ISch_Iterator SchIterator_Create();
        void SchIterator_Destroy(ref ISch_Iterator iterator);
    }

    public interface ISch_GraphicalObject : ISch_BasicContainer
    {
        Point GetState_Location();
        CoordRect BoundingRectangle();
        int GetState_OwnerPartId();
        void SetState_xSizeySize();
        void GraphicallyInvalidate();
    }

    public interface ISch_Document : ISch_GraphicalObject
    {
        string GetState_DocumentName();
        void UpdateDisplayForCurrentSheet();
    }

    public interface ISch_Label : ISch_GraphicalObject
    {
        int GetState_FontId();
        TRotationBy90 GetState_Orientation();
        TTextJustification GetState_Justification();
    }

    public interface ISch_Parameter : ISch_Label
    {
        string GetState_Name();
        string GetState_CalculatedValueString();
        string GetState_DisplayString();
        bool GetState_IsHidden();
    }

    public interface ISch_NetLabel : ISch_Label
    {
    }

    public interface ISch_Component : ISch_GraphicalObject
    {
        ISch_Parameter GetState_SchDesignator();
        ISch_Parameter GetState_SchComment();
        string GetState_LibReference();
        bool GetState_IsMirrored();
        TRotationBy90 GetState_Orientation();
        int GetState_PartCountNoPart0();
        int GetState_CurrentPartID();
        void Mirror(Point centre);
        void RotateBy90(Point centre, TRotationBy90 rotation);
    }

    public interface ISch_Pin : ISch_GraphicalObject
    {
        string GetState_Designator();
        string GetState_Name();
        TPinElectrical GetState_Electrical();
        int GetState_Designator_CustomFontID();
        TRotationBy90 GetState_Orientation();
        int GetState_PinLength();
    }

    public interface ISch_SheetSymbol : ISch_GraphicalObject
    {
        ISch_Parameter GetState_SchSheetFileName();
        ISch_Parameter GetState_SchSheetName();
        string GetState_DesignItemId();
    }

    public interface ISch_SheetEntry : ISch_GraphicalObject
    {
        string GetState_Name();
        TLeftRightSide GetState_Side();
    }

    public interface ISch_Polygon : ISch_GraphicalObject
    {
        int GetState_VerticesCount();
        /// <summary>Vertices are numbered from 1.</summary>
        Point GetState_Vertex(int index);
    }

    public interface ISch_Polyline : ISch_Polygon
    {
    }

    public interface ISch_Wire : ISch_Polyline
    {
    }

    public interface ISch_Bus : ISch_Polyline
    {
    }

    public interface ISch_BusEntry : ISch_GraphicalObject
    {
        Point GetState_Corner();
    }

    public interface ISch_Junction : ISch_GraphicalObject
    {
    }

    public interface ISch_Port : ISch_GraphicalObject
    {
        int GetState_Width();
        TPortArrowStyle GetState_Style();
        TPortIO GetState_IOType();
    }

    public interface ISch_PowerObject : ISch_GraphicalObject
    {
        TRotationBy90 GetState_Orientation();
        TPowerObjectStyle GetState_Style();
    }

    public interface ISch_Rectangle : ISch_GraphicalObject
    {
    }

    public interface ISch_Arc : ISch_GraphicalObject
    {
        int GetState_Radius();
        /// <summary>Degrees, anticlockwise from the start angle to the end angle.</summary>
        double GetState_StartAngle();
        double GetState_EndAngle();
    }

    public interface ISch_Ellipse : ISch_GraphicalObject
    {
        int GetState_Radius();
        int GetState_SecondaryRadius();
    }

    public interface ISch_FontManager
    {
        void GetFontSpec(int fontId, ref int size, ref int rotation, ref bool underline, ref bool italic,
            ref bool bold, ref bool strikeout, ref string fontName);
    }

    public interface ISch_ServerInterface
    {
        ISch_Document LoadSchDocumentByPath(string path);
        ISch_Document GetSchDocumentByPath(string path);
        ISch_FontManager GetState_FontManager();
    }

    public static class ISch_ServerInterfaceHelper
    {
        public static ISch_FontManager GetState_FontManager(ISch_ServerInterface server) => server.GetState_FontManager();
    }

    public static class ISch_BasicContainerHelper
    {
    }

    public static class ISch_GraphicalObjectHelper
    {
        public static Point GetState_Location(ISch_GraphicalObject obj) => obj.GetState_Location();

        public static CoordRect BoundingRectangle(ISch_GraphicalObject obj) => obj.BoundingRectangle();
    }

    public static class ISch_LabelHelper
    {
        public static TRotationBy90 GetState_Orientation(ISch_Label label) => label.GetState_Orientation();

        public static TTextJustification GetState_Justification(ISch_Label label) => label.GetState_Justification();
    }

    public static class ISch_PolygonHelper
    {
        public static Point GetState_Vertex(ISch_Polygon polygon, int index) => polygon.GetState_Vertex(index);
    }

    public static class ISch_WireHelper
    {
    }

    public static class ISch_ComponentHelper
    {
        public static ISch_Parameter GetState_SchDesignator(ISch_Component component) => component.GetState_SchDesignator();

        public static ISch_Parameter GetState_SchComment(ISch_Component component) => component.GetState_SchComment();

        public static TRotationBy90 GetState_Orientation(ISch_Component component) => component.GetState_Orientation();

        public static void RotateBy90(ISch_Component component, Point centre, TRotationBy90 rotation)
        {
            component.RotateBy90(centre, rotation);
        }
    }

    public static class ISch_SheetSymbolHelper
    {
        public static ISch_Parameter GetState_SchSheetFileName(ISch_SheetSymbol symbol) => symbol.GetState_SchSheetFileName();

        public static ISch_Parameter GetState_SchSheetName(ISch_SheetSymbol symbol) => symbol.GetState_SchSheetName();
    }
}
