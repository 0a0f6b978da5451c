using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SCH;
using Xunit;
using static Pads.Logic.Exporter.Tests.Host;

namespace Pads.Logic.Exporter.Tests
{
    public class ExportTests
    {
        [Fact]
        public void TwoResistorsJoinedByAWireGiveBothPartsAndOneSignal()
        {
            var host = new Host();
            host.AddSheet("Sheet1.SchDoc", Resistor("R1", 1000, 1000), Resistor("R2", 2000, 1000),
                new Wire(Mil(1600, 1000), Mil(1800, 1000)));

            string shown = host.Export();

            Assert.Contains("Export done!", shown);
            string file = host.Written();
            string[] sections = ["*PADS-LOGIC-V2005.0*", "*SCH*", "*CAM*", "*MISC*", "*FIELDS*", "*SHT*", "*CAE*", "*TEXT*",
                "*LINES*", "*CAEDECAL*", "*PARTTYPE*", "*PART*", "*BUSSES*", "*OFFPAGE REFS*", "*TIEDOTS*", "*CONNECTION*",
                "*SIGNAL*", "*NETNAMES*", "*END*"];
            int[] at = sections.Select(s => file.IndexOf("\n" + s)).ToArray();
            at[0] = file.IndexOf(sections[0]);
            Assert.All(at, i => Assert.True(i >= 0));
            Assert.Equal(at.OrderBy(i => i), at);
            Assert.Matches(@"\nR1 +RES +1000 +1000 ", file);
            Assert.Matches(@"\nR2 +RES +2000 +1000 ", file);
            Assert.Single(Regex.Matches(file, @"\*SIGNAL\*"));
            Assert.Matches(@"\*SIGNAL\* \S+ \d+ 0\r?\nR1\.2 +R2\.1 ", file);
        }
    }
}
