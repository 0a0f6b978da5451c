/*
 * Base for the drawing pieces of a symbol. Each piece reports a location and writes itself with an
 * offset, and Create turns a schematic object into the matching piece.
 */
using System.Text;
using DXP;
using SCH;

namespace Pads.Logic.Exporter
{
    abstract class SchGraphicObject
    {
        public abstract void Write(StringBuilder sb, int dx, int dy);
        
        public abstract Point Location();

        /// <summary>
        /// The drawing kinds that have a piece.
        /// </summary>
        public static readonly TObjectId[] Kinds =
            [TObjectId.ePolyline, TObjectId.ePolygon, TObjectId.eRectangle, TObjectId.eEllipse, TObjectId.eArc];

        /// <summary>
        /// Returns null for any object that is not a rectangle, arc, ellipse, polyline or polygon,
        /// so callers must check the result. A rectangle keeps only its bounding rectangle.
        /// </summary>
        public static SchGraphicObject Create(ISch_Object obj)
        {
            switch (obj)
            {
                case ISch_Rectangle rect: return new SchRect(rect.BoundingRectangle());
                case ISch_Arc arc: return new SchArc(arc);
                case ISch_Ellipse ellipse: return new SchEllipse(ellipse);
                case ISch_Polyline polyline: return new SchLine(polyline);
                case ISch_Polygon polygon: return new SchPolygon(polygon);
                default: return null;
            }
        }
    }
}
