/*
 * Reads a schematic font's style flags and name from the font manager and renders them as a
 * comma-separated font description for exported text. Flags that are not set stay as empty
 * strings, so GetText skips them.
 */
using System;
using System.Text;
using SCH;

namespace Pads.Logic.Exporter
{
    class SchFontInfo
    {
        public readonly string FontName;
        public readonly string IsBold;
        public readonly string IsItalic;
        public readonly string IsUnderline;
        public readonly int FontSize;
        public readonly int FontRot;

        public double Height { get; set; }
        public double Width { get; set; }

        public SchFontInfo(ISch_FontManager fontManager, int fontId)
        {
            bool ul = false;
            bool it = false;
            bool bo = false;
            bool st = false;
            fontManager.GetFontSpec(fontId, ref FontSize, ref FontRot, ref ul, ref it, ref bo, ref st, ref FontName);

            IsUnderline = string.Empty;
            IsItalic = string.Empty;
            IsBold = string.Empty;
            if (ul) { IsUnderline = "Underline";}
            if (it) { IsItalic = "Italic";}
            if (bo) { IsBold = "Bold";}
            // Font ids of 1 or less, and the name Times New Roman compared without case, are both
            // reported as "Default Font".
            if (fontId <= 1 
                || FontName.Equals("Times New Roman", StringComparison.InvariantCultureIgnoreCase))
            {
                // Default font name
                FontName = "Default Font";
            }
        }

        /// <summary>
        /// Styles come first in the fixed order Bold, Italic, Underline, each followed by a comma,
        /// then the font name. A bold italic Arial font gives "Bold,Italic,Arial"; a plain one
        /// gives just "Arial".
        /// </summary>
        public string GetText()
        {
            string t = string.Empty;
            if (IsBold != string.Empty)
            {
                t+= IsBold;
                t+= ",";
            }
            if (IsItalic != string.Empty)
            {
                t+= IsItalic;
                t+= ",";
            }
            if (IsUnderline != string.Empty)
            {
                t+= IsUnderline;
                t+= ",";
            }
            t += FontName;
            return t;
        }

        public void Write(StringBuilder sb)
        {
            sb.AppendLine(this.GetText());
        }
    }
}
