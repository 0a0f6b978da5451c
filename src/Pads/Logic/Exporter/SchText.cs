using System.Text;
using DXP;
using SCH;
using static SCH.ISch_GraphicalObjectHelper;
using static SCH.ISch_LabelHelper;

namespace Pads.Logic.Exporter
{
    class SchText
    {
        /// <summary>
        /// The label's text; null when it has none.
        /// </summary>
        public readonly string Caption;
        private readonly Point location;
        private readonly TRotationBy90 rotation;
        private readonly TTextJustification justification;
        private readonly SchFontInfo font;

        public SchText(ISch_Label label, ISch_FontManager fontManager)
        {
            string text = label.GetState_Text();
            Caption = string.IsNullOrEmpty(text) ? null : text;
            location = GetState_Location(label);
            rotation = GetState_Orientation(label);
            justification = GetState_Justification(label);
            font = new SchFontInfo(fontManager, label.GetState_FontId());
        }

        /// <summary>
        /// One *TEXT* item: x y rot just height linewidth flag "font", then the text.
        /// The font size in points gives the height in mils.
        /// </summary>
        public void Write(StringBuilder sb, int dx, int dy)
        {
            int rot = 0;
            int just = 0;
            Utils.GetTextParams(rotation, justification, ref rot, ref just);
            sb.AppendLine(string.Format("{0,-6} {1,-6} {2} {3} {4} {5} {6} \"{7}\"",
                (location.X - dx).CoordToMil(), (location.Y - dy).CoordToMil(),
                rot, just, font.FontSize * 1000 / 72, 10, 0, font.GetText()));
            sb.AppendLine(Caption);
        }
    }
}
