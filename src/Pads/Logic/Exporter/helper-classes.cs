/*
 * Orders schematic ports, tie dots and buses by the integer after the first four characters of
 * each name, so sorting is numeric rather than alphabetical; all three comparers share the same
 * logic.
 */
using System.Collections.Generic;

namespace Pads.Logic.Exporter
{
    class BitHolder
    {
        public int Data { get; set; }
    }

    class PortComparer : IComparer<SchPortObject>
    {
        public int Compare(SchPortObject x, SchPortObject y)
        {
            string xname = x.Name;
            string yname = y.Name;
            // Remove throws when a name is shorter than four characters, and a four-character name
            // leaves an empty string that fails to parse.
            string xnumber = xname.Remove(0, 4);
            string ynumber = yname.Remove(0, 4);
            int xparse;
            int yparse;
            // A suffix that isn't an integer counts as 0, so it sorts alongside a suffix of 0.
            if (!int.TryParse(xnumber, out xparse))
            {
                xparse = 0;
            }
            if (!int.TryParse(ynumber, out yparse))
            {
                yparse = 0;
            }
            // For suffixes 12 and 3 this returns 9, placing 12 after 3, where text order would put
            // it first.
            return xparse - yparse;
        }
    }

    class TieDotComparer : IComparer<SchTieDot>
    {
        public int Compare(SchTieDot x, SchTieDot y)
        {
            string xname = x.Name;
            string yname = y.Name;
            string xnumber = xname.Remove(0, 4);
            string ynumber = yname.Remove(0, 4);
            int xparse;
            int yparse;
            if (!int.TryParse(xnumber, out xparse))
            {
                xparse = 0;
            }
            if (!int.TryParse(ynumber, out yparse))
            {
                yparse = 0;
            }
            return xparse - yparse;
        }
    }

    class BusComparer : IComparer<SchBus>
    {
        public int Compare(SchBus x, SchBus y)
        {
            string xname = x.Name;
            string yname = y.Name;
            string xnumber = xname.Remove(0, 4);
            string ynumber = yname.Remove(0, 4);
            int xparse;
            int yparse;
            if (!int.TryParse(xnumber, out xparse))
            {
                xparse = 0;
            }
            if (!int.TryParse(ynumber, out yparse))
            {
                yparse = 0;
            }
            // Same result rule as the port comparer: negative, zero or positive by suffix
            // difference.
            return xparse - yparse;
        }
    }
}
