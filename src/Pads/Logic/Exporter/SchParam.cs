/*
 * Holds a text parameter's position, text, orientation, justification, visibility, font and
 * bounding rectangle. These are either read from a schematic parameter or supplied directly for a
 * synthesized label.
 */
using DXP;
using SCH;
using static SCH.ISch_GraphicalObjectHelper;
using static SCH.ISch_LabelHelper;

namespace Pads.Logic.Exporter
{
    class SchParam
    {
        public readonly Point Location;
        public string Name{ get; set;}
        public readonly string Value;
        public readonly TRotationBy90 Rotation;
        public readonly TTextJustification Justification;
        public readonly bool Visible;
        public readonly int FontId;
        public readonly CoordRect Rect;

        public SchParam(ISch_Parameter param)
        {
            Location = GetState_Location(param);
            Name = param.GetState_Name();
            // Value is the calculated value string rather than the raw parameter text.
            Value = param.GetState_CalculatedValueString();
            Rotation = GetState_Orientation(param);
            Justification = GetState_Justification(param);
            FontId = param.GetState_FontId();
            Rect = BoundingRectangle(param);
            Visible = !param.GetState_IsHidden();
        }

        /// <summary>
        /// Synthesized labels always get rotation 0 and bottom-left justification, and they are
        /// always visible. Name is the only member that stays settable.
        /// </summary>
        public SchParam(string name, string text, Point location, int fontId, CoordRect rect)
        {
            Location = location;
            Name = name;
            Value = text;
            Rotation = TRotationBy90.eRotate0;
            Justification = TTextJustification.eJustify_BottomLeft;
            FontId = fontId;
            Rect = rect; 
            Visible = true;
        }
    }
}
