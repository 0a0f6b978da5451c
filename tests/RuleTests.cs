/*
 * Checks the connection and placement rules of the export by building one sheet per test,
 * exporting it through a fresh Host and matching the written text with regular expressions.
 * Segments cuts out the body of one named signal record and reduces each line to its two end
 * names, so connections compare without depending on column spacing or the numbers after them. The
 * sheets cover nets named across junctions and sheet entries, power objects, buses and bus
 * entries, ports as off-page references, gates of a two-part component, and rotated, mirrored
 * parts and texts.
 */
using System.Linq;
using System.Text.RegularExpressions;
using SCH;
using Xunit;
using static Pads.Logic.Exporter.Tests.Host;

namespace Pads.Logic.Exporter.Tests
{
    /// <summary>
    /// The rules of the connection and placement records, through an export of a sheet built for each.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Each call makes a new Host, so each sheet is exported from its own temporary folder.
        /// </summary>
        static string Export(params GraphicalObject[] objects)
        {
            var host = new Host();
            host.AddSheet("Sheet1.SchDoc", objects);
            host.Export();
            return host.Written();
        }

        /// <summary>The segments of a signal, each "endA endB".</summary>
        static string[] Segments(string file, string signal)
        {
            // The header line is followed by segment lines; the capture stops at the first empty
            // line or line starting with '*', which is where the next record or section begins.
            var match = Regex.Match(file, @"\*SIGNAL\* " + Regex.Escape(signal) + @" \d+ 0\r?\n((?:[^*\r\n][^\r\n]*\r?\n)*)");
            Assert.True(match.Success, signal + " not found");
            // Each captured line must start with two names followed by a number and 0, and is
            // turned into "A B".
            return [.. Regex.Matches(match.Groups[1].Value, @"^(\S+) +(\S+) +\d+ +0", RegexOptions.Multiline)
                .Cast<Match>().Select(m => m.Groups[1].Value + " " + m.Groups[2].Value)];
        }

        [Fact]
        public void ANetLabelNamesEveryBranchAcrossAJunction()
        {
            var r3 = Resistor("R3", 1900, 400);
            // Rotated about its own location, R3 brings the end of its pin 2 onto the junction at
            // (1900, 1000), as the NODE segments then require.
            r3.RotateBy90(r3.GetState_Location(), TRotationBy90.eRotate90);
            string file = Export(Resistor("R1", 1000, 1000), Resistor("R2", 2400, 1000), r3,
                new Wire(Mil(1600, 1000), Mil(2200, 1000)), new Junction(Mil(1900, 1000)),
                new NetLabel("NODE", Mil(1700, 1000)));

            var segments = Segments(file, "NODE").Select(s => s.Split(' ')).ToArray();

            // Every branch runs from a pin to one shared tie dot, whose generated name starts with
            // @@@D, so the label on the left branch names all three.
            Assert.Equal(["R1.2", "R2.1", "R3.2"], segments.Select(s => s[0]));
            Assert.Single(segments.Select(s => s[1]).Distinct());
            Assert.StartsWith("@@@D", segments[0][1]);
            // The net names section lists NODE under its first pin, R1.2.
            Assert.Matches(@"\nNODE R1\.2 ", file);
        }

        [Fact]
        public void ALabelledWireFromAJunctionNamesTheSheetEntryItReaches()
        {
            var symbol = new SheetSymbol("Clock", "Clock.SchDoc", Mil(2000, 1200), 8000000, 6000000);
            // The entry sits on the symbol's left edge at (2000, 1000), where the wire from R1.2
            // ends; R2, rotated, meets the wire at the junction at 1800.
            symbol.Add(new SheetEntry("CLK_IN", TLeftRightSide.eLeftRightSideOnLeft, Mil(2000, 1000)));
            var r2 = Resistor("R2", 1800, 400);
            r2.RotateBy90(r2.GetState_Location(), TRotationBy90.eRotate90);
            string file = Export(symbol, Resistor("R1", 1000, 1000), r2,
                new Wire(Mil(1600, 1000), Mil(2000, 1000)), new Junction(Mil(1800, 1000)),
                new NetLabel("XTAL", Mil(1900, 1000)));

            // Tie dot names are dropped and the rest sorted, so the net must reach exactly the
            // sheet entry, written as Clock.1, and both resistor pins.
            Assert.Equal(["Clock.1", "R1.2", "R2.2"],
                Segments(file, "XTAL").SelectMany(s => s.Split(' ')).Where(e => !e.StartsWith("@@@D")).OrderBy(e => e));
            // A single signal record means the label named the whole net and no unnamed part of it
            // was left over.
            Assert.Single(Regex.Matches(file, @"\*SIGNAL\*"));
        }

        [Fact]
        public void PowerNamesCrossTieDotsAndUnlabelledNetsAreNamedApart()
        {
            // Pin 1 of R1 and of R2 end at x 800, joined by the vertical wire that the GND wire
            // meets at (800, 800); R1.2 and R3.1 form a second net with no name.
            string file = Export(Resistor("R1", 1000, 1000), Resistor("R2", 1000, 600), Resistor("R3", 2000, 1000),
                new PowerObject("GND", Mil(500, 800), TPowerObjectStyle.ePowerGndEarth, TRotationBy90.eRotate270),
                new Wire(Mil(500, 800), Mil(800, 800)), new Wire(Mil(800, 600), Mil(800, 1000)),
                new Wire(Mil(1600, 1000), Mil(1800, 1000)));

            Assert.Equal(3, Segments(file, "GND").Length);
            Assert.Matches(@"\*SIGNAL\* GND 2 0", file);
            // The power object is also written as off-page reference @@@O0 named GND, using
            // $GND_SYMS, at its own location.
            Assert.Matches(@"\n@@@O0 +GND \$GND_SYMS 500 +800 +0 0 1\r?\n", file);
            // The generated net name is read from its signal header first, since its digits are
            // not fixed.
            Assert.Equal(["R1.2 R3.1"], Segments(file, Regex.Match(file, @"\*SIGNAL\* (\$\$\$\d{4}) 64").Groups[1].Value));
        }

        [Fact]
        public void BusesAndTheirEntriesTakePadsBusNames()
        {
            var j1 = new Component("J1", "HEADER", Mil(900, 1200));
            j1.Add(new Pin("1", "D0", Mil(900, 1200), TRotationBy90.eRotate270, 1000000));
            // J1's pin, rotated 270 and 100 mils long, ends at (900, 1100), where the wire from
            // the bus entry's outer end arrives; the entry's other end lies on the bus.
            string file = Export(j1, new Bus(Mil(200, 800), Mil(1600, 800)), new NetLabel("D[0..3]", Mil(400, 800)),
                new BusEntry(Mil(800, 800), Mil(900, 900)), new Wire(Mil(900, 900), Mil(900, 1100)), new NetLabel("D0", Mil(900, 1000)));

            // The bus becomes @@@B00 with its label's ".." turned into ":" and both of its
            // vertices listed.
            Assert.Matches(@"\*BUSSES\*\r?\n\r?\n@@@B00 +D\[0:3\] 2\r?\n200 +800 +\r?\n1600 +800 +\r?\n", file);
            // The bus entry becomes off-page reference @@@O0 named D0, tied to @@@B00 at the
            // entry's end on the bus.
            Assert.Matches(@"\n@@@O0 +D0 @@@B00 800 +800 +0 0 -1\r?\n", file);
            Assert.Equal(["@@@O0 J1.1"], Segments(file, "D0"));
            // The bus name is listed against the bus's first point, @@@B00.1.
            Assert.Matches(@"\nD\[0:3\] @@@B00\.1 ", file);
        }

        [Fact]
        public void PortsNameTheirNetsAndCarryOffPageReferences()
        {
            // VREF's right end, 400 mils from its location, meets R1.1 through a short wire; OUT
            // meets R1.2; the two LOOP ports are wired only to each other.
            string file = Export(Resistor("R1", 1000, 1000),
                new Port("VREF", Mil(300, 1000), 4000000, TPortArrowStyle.ePortRight, TPortIO.ePortInput),
                new Wire(Mil(700, 1000), Mil(800, 1000)),
                new Port("OUT", Mil(1800, 1000), 3000000, TPortArrowStyle.ePortRight, TPortIO.ePortOutput),
                new Wire(Mil(1600, 1000), Mil(1800, 1000)),
                new Port("LOOP", Mil(1500, 600), 4000000, TPortArrowStyle.ePortRight, TPortIO.ePortInput),
                new Port("LOOP", Mil(1000, 800), 4000000, TPortArrowStyle.ePortRight, TPortIO.ePortInput),
                new Wire(Mil(1000, 800), Mil(900, 800), Mil(900, 600), Mil(1500, 600)));

            Assert.Matches(@"\n@@@O0 +VREF \$OSR_SYMS 300 +1000 +0 0 0\r?\n", file);
            Assert.Matches(@"\n@@@O1 +OUT \$OSR_SYMS 1800 +1000 +0 2 1\r?\n", file);
            // Ports become references @@@O0 to @@@O3 in the order they were added, each with
            // $OSR_SYMS at its own location.
            Assert.Matches(@"\n@@@O2 +LOOP \$OSR_SYMS 1500 +600 +0 1 0\r?\n@@@O3 +LOOP \$OSR_SYMS 1000 +800 +0 1 0\r?\n", file);
            // A port names the net it sits on, with the pin written before the port reference.
            Assert.Matches(@"\*SIGNAL\* VREF 0 0\r?\nR1\.1 +@@@O0 ", file);
            Assert.Matches(@"\*SIGNAL\* OUT 0 0\r?\nR1\.2 +@@@O1 ", file);
            Assert.Matches(@"\nVREF @@@O0 ", file);
        }

        [Fact]
        public void GatesOfATwoPartComponentArePlacedAsSeparateParts()
        {
            // Each call builds one placed gate of U1; pins 1 and 7 belong to gates 1 and 2, while
            // power pin 8 gets no owner part.
            Component Gate(int part, int x, int y)
            {
                var u = new Component("U1", "DUAL", Mil(x, y)) { PartCount = 2, CurrentPartId = part };
                u.Add(new Pin("1", "A", Mil(x, y), TRotationBy90.eRotate180, 2000000) { OwnerPartId = 1 },
                    new Pin("7", "B", Mil(x, y), TRotationBy90.eRotate180, 2000000) { OwnerPartId = 2 },
                    new Pin("8", "VCC", Mil(x + 100, y), TRotationBy90.eRotate0, 1000000) { Electrical = TPinElectrical.eElectricPower });
                return u;
            }
            // The second wire zigzags between R2.2 at (800, 500) and the end of U1-B's pin 7 at
            // (1200, 500).
            string file = Export(Gate(1, 1400, 1000), Gate(2, 1400, 500), Resistor("R1", 200, 1000), Resistor("R2", 200, 500),
                new Wire(Mil(800, 1000), Mil(1200, 1000)),
                new Wire(Mil(800, 500), Mil(900, 500), Mil(900, 450), Mil(1000, 450), Mil(1000, 500), Mil(1100, 500),
                    Mil(1100, 450), Mil(1150, 450), Mil(1150, 500), Mil(1200, 500)));

            // Each gate is placed as its own part, named by a letter suffix after the designator.
            Assert.Matches(@"\nU1-A +DUAL +1400 +1000 .* 2 0 2 0 0 10\r?\n", file);
            Assert.Matches(@"\nU1-B +DUAL +1400 +500 .* 2 0 2 0 0 10\r?\n", file);
            // The DUAL part type lists two gates, each with its own pin plus power pin 8.
            Assert.Matches(@"\nDUAL +Uxx 2 0 0 0\r?\nTIMESTAMP .*\r?\nGATE 1 2 0\r?\nDUAL_01\r?\n1 0 U A\r?\n8 0 P VCC\r?\nGATE 1 2 0\r?\nDUAL_02\r?\n7 0 U B\r?\n8 0 P VCC\r?\n", file);
            Assert.Matches(@"\nU1-A\.1 +R1\.2 +6 +0\r?\n", file);
            Assert.Matches(@"\nU1-B\.7 +R2\.2 +14 0\r?\n", file);
        }

        [Fact]
        public void RotatedAndMirroredPartsAndTextsGetPadsCodes()
        {
            var r1 = Resistor("R1", 1000, 1000);
            r1.RotateBy90(r1.GetState_Location(), TRotationBy90.eRotate90);
            r1.Mirror(r1.GetState_Location());
            var r2 = Resistor("R2", 2000, 1000);
            r2.RotateBy90(r2.GetState_Location(), TRotationBy90.eRotate180);
            string file = Export(r1, r2, new Label("NOTE", Mil(500, 2000)) { Orientation = TRotationBy90.eRotate90, Justification = TTextJustification.eJustify_Center });

            // R1, rotated 90 and mirrored, is written with codes 90 1; R2, rotated 180, becomes
            // rotation 0 with code 3, as in the mirror-code table of the helper tests.
            Assert.Matches(@"\nR1 +RES +1000 +1000 +90 1 ", file);
            Assert.Matches(@"\nR2 +RES +2000 +1000 +0 3 ", file);
            // The centred label rotated 90 takes the same codes, 90 12, as the helper's text-code
            // table gives.
            Assert.Matches(@"\*TEXT\*\r?\n\r?\n\r?\n500 +2000 +90 12 138 10 0 ""Default Font""\r?\nNOTE\r?\n", file);
            Assert.Matches(@"\nT-100 +0 +0 1 60 10 180 4 140 10 180 4 PINSHORT\r?\n", file);
        }
    }
}
