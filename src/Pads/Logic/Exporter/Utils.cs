using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DXP;
using SCH;

namespace Pads.Logic.Exporter
{
    static class Utils
    {
        /// <summary>
        /// Warnings of the export, written to the .log file beside the output.
        /// </summary>
        public static readonly List<string> LogFile = [];

        /// <summary>
        /// A legal PADS name: blanks, quotes, commas and characters outside ASCII become '_'.
        /// </summary>
        public static string ToPadsName(this string name)
        {
            if (name == null)
            {
                return null;
            }
            return new string(name.Select(c => (c <= ' ' || c > '~' || c == '"' || c == ',') ? '_' : c).ToArray());
        }

        /// <summary>
        /// Altium bus name D[0..7] to PADS bus name D[0:7].
        /// </summary>
        public static string ToBusName(this string name)
        {
            return name.Replace("..", ":");
        }

        /// <summary>
        /// Altium coordinate (10 000 units a mil) to mils.
        /// </summary>
        public static int CoordToMil(this int coord)
        {
            return (int)Math.Round(coord / 10000.0);
        }

        public static bool PointEqual(Point p1, Point p2)
        {
            return p1.X == p2.X && p1.Y == p2.Y;
        }

        /// <summary>
        /// True when (px, py) lies on the segment (x1, y1) - (x2, y2), ends included.
        /// </summary>
        public static bool PointOnLine(int px, int py, int x1, int y1, int x2, int y2)
        {
            long cross = (long)(x2 - x1) * (py - y1) - (long)(y2 - y1) * (px - x1);
            return cross == 0
                && px >= Math.Min(x1, x2) && px <= Math.Max(x1, x2)
                && py >= Math.Min(y1, y2) && py <= Math.Max(y1, y2);
        }

        public static int LineDistance(int x1, int y1, int x2, int y2)
        {
            double dx = x2 - x1;
            double dy = y2 - y1;
            return (int)Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// PADS text rotation (degrees) and justification code:
        /// bit 0 right, bit 1 top, bit 2 centred horizontally, bit 3 middle vertically.
        /// </summary>
        public static void GetTextParams(TRotationBy90 rotation, TTextJustification justification, ref int rot, ref int just)
        {
            rot = 90 * (int)rotation;
            just = justification switch
            {
                TTextJustification.eJustify_BottomLeft => 0,
                TTextJustification.eJustify_BottomRight => 1,
                TTextJustification.eJustify_BottomCenter => 4,
                TTextJustification.eJustify_TopLeft => 2,
                TTextJustification.eJustify_TopRight => 3,
                TTextJustification.eJustify_TopCenter => 6,
                TTextJustification.eJustify_CenterLeft => 8,
                TTextJustification.eJustify_CenterRight => 9,
                _ => 12,
            };
        }

        /// <summary>
        /// PADS part rotation (0 or 90) and mirror bits (1 left/right, 2 up/down, after the rotation)
        /// of an Altium part turned by orientation, then mirrored left/right.
        /// </summary>
        public static void GetMirrorParam(TRotationBy90 orientation, bool isMirrored, ref int rotation, ref int mirror)
        {
            rotation = 90 * ((int)orientation % 2);
            mirror = (int)orientation >= 2 ? 3 : 0;
            if (isMirrored)
            {
                mirror ^= 1;
            }
        }

        /// <summary>
        /// REFDES.PIN; the index stands for an empty pin designator.
        /// </summary>
        public static string GetPinName(string partName, string pinDesignator, int index)
        {
            string pin = string.IsNullOrEmpty(pinDesignator) ? index.ToString() : pinDesignator.ToPadsName();
            return partName + "." + pin;
        }

        /// <summary>
        /// PADS pin decal: the short pin for passives, the ordinary pin for the rest.
        /// </summary>
        public static string PinElectricalToDecal(this TPinElectrical electrical)
        {
            return electrical == TPinElectrical.eElectricPassive ? "PINSHORT" : "PIN";
        }

        /// <summary>
        /// Part type name: the component's library reference.
        /// </summary>
        public static string ComponentLibraryName(ISch_Component component)
        {
            return component.GetState_LibReference().ToPadsName();
        }

        /// <summary>
        /// The part types of off-page ports, power and ground objects: the decals in the order
        /// that SchPort (port I/O type) and SchPowerPort (power object style) index them.
        /// </summary>
        public static void WritePORT_SYMSDecal(StringBuilder sb)
        {
            var sets = new[]
            {
                ("$OSR_SYMS", "OFF", new[] { "REFIN S", "REFOUT L", "REFBIDIR B", "REFUNSPEC U" }),
                ("$PWR_SYMS", "PWR", new[] { "PWRCIRCLE P", "PWRARROW P", "PWRWAVE P", "PWRBAR P", "PWRGOSTARROW P", "PWRGOSTBAR P" }),
                ("$GND_SYMS", "GND", new[] { "GNDPOWER G", "GNDEARTH G", "GNDSIGNAL G", "GNDGOSTPOWER G", "GNDGOSTEARTH G" }),
            };
            foreach (var (name, kind, decals) in sets)
            {
                SchPartType.WriteHeader(sb, name, "UND", 0, PartTypeID.ptOffPagePort);
                sb.AppendLine(kind + " " + decals.Length);
                foreach (string decal in decals)
                {
                    sb.AppendLine(decal);
                }
                sb.AppendLine("");
            }
        }
    }
}
