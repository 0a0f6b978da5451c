/*
 * Drives the exporter end to end through Host. Host builds a project of schematic sheets in a new
 * temporary folder, loads the plug-in through its factory and launches ExportProjectToFile by
 * name, clicking OK or Cancel on the settings dialog once it shows. Each test then checks what the
 * plug-in printed to the console and the text written to out.asc: section order, part and signal
 * records, both sheets of a hierarchy, the selected-sheet mode, the log of unconnected pins, and
 * the messages for silent, failed, cancelled and project-less exports.
 */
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
            // Mil scales mils by 10000, so pins of length 2000000 are 200 mils long: R1's pin 2
            // ends at x 1600 and R2's pin 1 at x 1800, and the wire joins exactly those two ends.
            host.AddSheet("Sheet1.SchDoc", Resistor("R1", 1000, 1000), Resistor("R2", 2000, 1000),
                new Wire(Mil(1600, 1000), Mil(1800, 1000)));

            string shown = host.Export();

            Assert.Contains("Export done!", shown);
            string file = host.Written();
            string[] sections = ["*PADS-LOGIC-V2005.0*", "*SCH*", "*CAM*", "*MISC*", "*FIELDS*", "*SHT*", "*CAE*", "*TEXT*",
                "*LINES*", "*CAEDECAL*", "*PARTTYPE*", "*PART*", "*BUSSES*", "*OFFPAGE REFS*", "*TIEDOTS*", "*CONNECTION*",
                "*SIGNAL*", "*NETNAMES*", "*END*"];
            // Each section name is searched after a newline so that text inside another line
            // cannot match; the header opens the file with no newline before it, so its index is
            // taken separately on the next line.
            int[] at = sections.Select(s => file.IndexOf("\n" + s)).ToArray();
            at[0] = file.IndexOf(sections[0]);
            Assert.All(at, i => Assert.True(i >= 0));
            // Sorting the indexes leaves them unchanged only if the sections appear in the listed
            // order.
            Assert.Equal(at.OrderBy(i => i), at);
            Assert.Matches(@"\nR1 +RES +1000 +1000 ", file);
            Assert.Matches(@"\nR2 +RES +2000 +1000 ", file);
            // One wire between two pins makes one net, so there must be exactly one signal record.
            Assert.Single(Regex.Matches(file, @"\*SIGNAL\*"));
            // A net with no label gets a generated name of three dollar signs and four digits, and
            // its only segment pairs R1.2 with R2.1.
            Assert.Matches(@"\*SIGNAL\* \$\$\$\d{4} 64 0\r?\nR1\.2 +R2\.1 +6 +0\r?\n", file);
        }

        [Fact]
        public void TheFactorysModuleRegistersExportProjectToFile()
        {
            var module = (DXP.ServerModule)new CSharpPlugin.PluginFactory().InvokePluginFactory(new Altium.Client());
            // Before Start the command is not registered, so launching it returns false.
            Assert.False(module.CommandLauncher.LaunchCommand("ExportProjectToFile", null, ""));
            module.Start();

            // With empty parameters the command still reports it ran, but only prints the
            // missing-parameter message.
            string shown = Answering(true, false, () => Assert.True(module.CommandLauncher.LaunchCommand("ExportProjectToFile", null, "")));

            Assert.Equal("FileName parameter missing!", shown.Trim());
        }

        /// <summary>
        /// Both sheets repeat the same resistor-and-wire geometry under different designators, so
        /// each sheet holds one net and parts that must not leak into the other sheet; the symbol
        /// on the top sheet points at Sub.SchDoc.
        /// </summary>
        static Host Hierarchy()
        {
            var host = new Host();
            var symbol = new SheetSymbol("Amp", "Sub.SchDoc", Mil(3000, 2000), 4000000, 4000000);
            host.AddSheet("Top.SchDoc", symbol, Resistor("R1", 1000, 1000), Resistor("R2", 2000, 1000),
                new Wire(Mil(1600, 1000), Mil(1800, 1000)));
            host.AddSheet("Sub.SchDoc", Resistor("R10", 1000, 1000), Resistor("R11", 2000, 1000),
                new Wire(Mil(1600, 1000), Mil(1800, 1000)));
            return host;
        }

        [Fact]
        public void WholeProjectWritesBothSheetsOfTheHierarchy()
        {
            var host = Hierarchy();

            host.Export();

            string file = host.Written();
            // Everything before the second sheet header belongs to the top sheet, everything from
            // it on to the sub sheet.
            string top = file.Substring(0, file.IndexOf("*SHT* 2"));
            string sub = file.Substring(file.IndexOf("*SHT* 2"));
            Assert.Contains("*SHT* 1 TOP -1 $$$NONE", top);
            // Sheet names are upper-cased, and the sub sheet names sheet 1, TOP, as its parent
            // while the top sheet has -1 and $$$NONE.
            Assert.Contains("*SHT* 2 SUB 1 TOP", sub);
            Assert.Matches(@"\nSUB +\$\$SUB +3000 +2000 ", top);
            Assert.Matches(@"\n\$\$SUB +UND 1 0 16 0", top);
            Assert.Matches(@"\n\$\$Sub +3000 +2000 .*\r?\n""Default Font""\r?\n""Default Font""\r?\n", top);
            // Each sheet carries its own copy of the RES decal and part type records.
            foreach (string sheet in new[] { top, sub })
            {
                Assert.Matches(@"\nRES +1000 +1000 +100 10 100 10 2 1 0 2 3 0\r?\n", sheet);
                Assert.Matches(@"\nRES +Rxx 1 0 0 0\r?\n", sheet);
            }
            Assert.Matches(@"\nR1\.2 +R2\.1 ", top);
            Assert.Matches(@"\nR10\.2 +R11\.1 ", sub);
            Assert.DoesNotContain("R10", top);
        }

        [Fact]
        public void SelectedSheetOnlyWritesTheFocusedSchematic()
        {
            var host = Hierarchy();
            // Focusing the second document makes Sub.SchDoc the selected sheet.
            host.WorkSpace.FocusedDocument = host.Project.Documents[1];

            host.Export("FileName=" + host.FileName, sheetOnly: true);

            string file = host.Written();
            // Written alone, the sub sheet becomes sheet 1 with no parent, and nothing of the top
            // sheet appears.
            Assert.Contains("*SHT* 1 SUB -1 $$$NONE", file);
            Assert.DoesNotContain("TOP", file);
            Assert.DoesNotContain("R1 ", file);

            // A focused document that is not a schematic leaves the selected-sheet export with
            // nothing to write.
            host.WorkSpace.FocusedDocument = new Altium.DXP.EDProject.Document.ProjectDocument("PCB", Path.Combine(host.Folder, "Board.PcbDoc"));
            string shown = host.Export("FileName=" + host.FileName, sheetOnly: true);
            Assert.Equal("No selected schematic sheet for export!", shown.Trim());
        }

        [Fact]
        public void AnUnconnectedPinIsLoggedBesideTheFile()
        {
            var host = new Host();
            // The wire touches only the end of R1's pin 2, at 1600; pin 1 ends at 800 and touches
            // nothing.
            host.AddSheet("Sheet1.SchDoc", Resistor("R1", 1000, 1000), new Wire(Mil(1600, 1000), Mil(1800, 1000)));

            host.Export();

            // The log sits beside the output file with the extension changed to .log, and it is
            // the only document the project records as generated.
            string log = Path.ChangeExtension(host.FileName, "log");
            Assert.Contains("Warning! R1.1 not connected!", File.ReadAllLines(log));
            Assert.DoesNotContain("Warning! R1.2 not connected!", File.ReadAllLines(log));
            Assert.Equal([log], host.Project.GeneratedDocuments);
        }

        [Fact]
        public void SilentLeavesOutTheClosingMessage()
        {
            var host = new Host();
            host.AddSheet("Sheet1.SchDoc", Resistor("R1", 1000, 1000));

            // Parameters are joined with '|'; silent=True drops the closing message but the file
            // is still written.
            string shown = host.Export("FileName=" + host.FileName + "|silent=True");

            Assert.DoesNotContain("Export done!", shown);
            Assert.Contains("*PART*", host.Written());
        }

        [Fact]
        public void ErrorsAreShownAndCancelWritesNothing()
        {
            var host = new Host();
            host.AddSheet("Sheet1.SchDoc", Resistor("R1", 1000, 1000));

            // Writing into a folder that does not exist makes the export fail with the error
            // message.
            string shown = host.Export("FileName=" + Path.Combine(host.Folder, "missing", "out.asc"));
            Assert.Equal("Errors during export!. Not exported!", shown.Trim());

            bool exported = true;
            // Called directly and answered with Cancel, the export returns false, prints nothing
            // and leaves no file.
            shown = Answering(false, false, () => exported = new Commands().DoExportProject(null, "FileName=" + host.FileName));
            Assert.False(exported);
            Assert.Equal("", shown);
            Assert.False(File.Exists(host.FileName));

            // Without a focused project the command stops with the absent-project message.
            host.WorkSpace.FocusedProject = null;
            shown = host.Export();
            Assert.Equal("Project absent!", shown.Trim());
        }

        [Fact]
        public void ShutdownNotificationDisposesTheCommands()
        {
            var host = new Host();

            // The shutdown notification must pass through the module without throwing.
            var error = Record.Exception(() => host.Module.ReceiveNotification(new Altium.Notification("altium.dxp.shutdown")));

            Assert.Null(error);
        }
    }
}
