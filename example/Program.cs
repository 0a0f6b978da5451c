// The host's part, as Altium Designer plays it: builds a small two-sheet project in the stand-in,
// makes it the focused project, loads the plug-in, starts its module and runs ExportProjectToFile.
// Usage: Example.exe <output.asc> [Name=Value ...], e.g. Example.exe out.asc SILENT=True
using System;
using System.IO;
using System.Linq;
using Altium;
using Altium.DXP.EDProject.Document;
using CSharpPlugin;
using DXP;
using SCH;

static class Program
{
    /// <summary>
    /// One mil is 10 000 units, so Mil(100, 60) gives (1 000 000, 600 000).
    /// </summary>
    static Point Mil(int x, int y) => new(x * 10000, y * 10000);

    /// <summary>A resistor placed at (x, y) mils: pins 1 and 2 end 200 mils left and 600 mils right of it.</summary>
    static Component Resistor(string designator, int x, int y)
    {
        var r = new Component(designator, "RES", Mil(x, y));
        r.Designator.Location = Mil(x + 100, y + 60);
        // A pin length of 2 000 000 units is 200 mils. Pin 1 at x pointing left ends at x − 200,
        // and pin 2 at x + 400 pointing right ends at x + 600. For R1 at 1000 that is 800 and
        // 1600, exactly where its wires start.
        r.Add(new Rectangle(Mil(x, y - 40), Mil(x + 400, y + 40)),
            new Pin("1", "1", Mil(x, y), TRotationBy90.eRotate180, 2000000),
            new Pin("2", "2", Mil(x + 400, y), TRotationBy90.eRotate0, 2000000));
        return r;
    }

    /// <summary>
    /// Part (gate) 1 or 2 of a dual op-amp placed at (x, y); like every part it holds the pins and
    /// drawings of both. The inputs end 300 mils left of it, the output 700 mils right.
    /// </summary>
    static Component OpAmp(int part, int x, int y)
    {
        // Both parts keep the designator U1 and differ only in CurrentPartId. That is how one
        // component is exported as two gates.
        var u = new Component("U1", "LM358", Mil(x, y)) { PartCount = 2, CurrentPartId = part };
        // Every part holds the objects of both gates. OwnerPartId decides which gate each object
        // belongs to; the gate itself keeps only objects of its own part or of part 0.
        for (int gate = 1; gate <= 2; gate++)
        {
            // Pins are 300 mils long. For U1 at 3300 the inputs end at 3000 and the output at
            // 4000, which is where the wires meet them.
            u.Add(new Polygon(Mil(x, y - 200), Mil(x, y + 200), Mil(x + 400, y)) { OwnerPartId = gate },
                new Pin(gate == 1 ? "3" : "5", "IN+", Mil(x, y - 100), TRotationBy90.eRotate180, 3000000) { OwnerPartId = gate, Electrical = TPinElectrical.eElectricInput },
                new Pin(gate == 1 ? "2" : "6", "IN-", Mil(x, y + 100), TRotationBy90.eRotate180, 3000000) { OwnerPartId = gate, Electrical = TPinElectrical.eElectricInput },
                new Pin(gate == 1 ? "1" : "7", "OUT", Mil(x + 400, y), TRotationBy90.eRotate0, 3000000) { OwnerPartId = gate, Electrical = TPinElectrical.eElectricOutput });
        }
        return u;
    }

    static void Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.WriteLine("Usage: Example.exe <output.asc> [Name=Value ...]");
            return;
        }
        // The sheet paths are taken from the output's folder, so the project's documents sit
        // beside the .asc file.
        string folder = Path.GetDirectoryName(Path.GetFullPath(args[0]));
        var top = new SchDocument(Path.Combine(folder, "Top.SchDoc"));
        var sub = new SchDocument(Path.Combine(folder, "Filter.SchDoc"));
        var client = new Client();
        client.SchServer.Documents.AddRange([top, sub]);

        // Top sheet: VCC feeds R1, R2 goes to GND, then the sheet symbol of Filter.SchDoc drives gate A
        // of U1 (its IN- pin is left unconnected); gate B buffers the port VREF. A bus D[0..3] reaches J1.
        var symbol = new SheetSymbol("Filter", "Filter.SchDoc", Mil(2000, 3000), 8000000, 6000000);
        symbol.Add(new SheetEntry("IN", TLeftRightSide.eLeftRightSideOnLeft, Mil(2000, 2800)),
            new SheetEntry("OUT", TLeftRightSide.eLeftRightSideOnRight, Mil(2800, 2800)));
        var r1 = Resistor("R1", 1000, 2800);
        r1.Add(new Parameter("Value", "10k", Mil(1100, 2700)));
        var r2 = Resistor("R2", 1800, 2000);
        // R2 is turned upright so its pins meet the vertical wires at x = 1800. Mirroring about
        // its own location leaves that x unchanged.
        r2.RotateBy90(r2.GetState_Location(), TRotationBy90.eRotate90);
        r2.Mirror(r2.GetState_Location());
        var j1 = new Component("J1", "HEADER2", Mil(800, 1200));
        j1.Add(new Rectangle(Mil(800, 1200), Mil(1200, 1400)),
            new Pin("1", "D0", Mil(900, 1200), TRotationBy90.eRotate270, 1000000),
            new Pin("2", "D1", Mil(1100, 1200), TRotationBy90.eRotate270, 1000000));
        top.Add(symbol, r1, r2, OpAmp(1, 3300, 2900), OpAmp(2, 3300, 1500), j1,
            new PowerObject("VCC", Mil(500, 2800), TPowerObjectStyle.ePowerBar, TRotationBy90.eRotate90),
            new Wire(Mil(500, 2800), Mil(800, 2800)),
            new Wire(Mil(1600, 2800), Mil(2000, 2800)),
            new Wire(Mil(1800, 2600), Mil(1800, 2800)),
            new Junction(Mil(1800, 2800)),
            new PowerObject("GND", Mil(1800, 1400), TPowerObjectStyle.ePowerGndPower, TRotationBy90.eRotate270),
            new Wire(Mil(1800, 1400), Mil(1800, 1800)),
            new Wire(Mil(2800, 2800), Mil(3000, 2800)),
            new Wire(Mil(4000, 2900), Mil(4400, 2900)),
            new NetLabel("FILTERED", Mil(4200, 2900)),
            new Port("VREF", Mil(2400, 1400), 4000000, TPortArrowStyle.ePortRight, TPortIO.ePortInput),
            new Wire(Mil(2800, 1400), Mil(3000, 1400)),
            new Wire(Mil(4000, 1500), Mil(4100, 1500), Mil(4100, 1800), Mil(2900, 1800), Mil(2900, 1600), Mil(3000, 1600)),
            new Bus(Mil(200, 800), Mil(1600, 800)),
            new NetLabel("D[0..3]", Mil(400, 800)),
            new BusEntry(Mil(800, 800), Mil(900, 900)),
            new BusEntry(Mil(1000, 800), Mil(1100, 900)),
            new Wire(Mil(900, 900), Mil(900, 1100)),
            new NetLabel("D0", Mil(900, 1000)),
            new Wire(Mil(1100, 900), Mil(1100, 1100)),
            new NetLabel("D1", Mil(1100, 1000)),
            new Label("Input stage", Mil(1000, 3200)) { FontId = client.SchServer.FontManager.AddFont("Arial", 12, true, false) },
            new Polyline(Mil(200, 200), Mil(4800, 200)));

        // Sub-sheet: R10 between the ports IN and OUT.
        sub.Add(new Port("IN", Mil(500, 1000), 4000000, TPortArrowStyle.ePortRight, TPortIO.ePortInput),
            new Wire(Mil(900, 1000), Mil(1300, 1000)),
            Resistor("R10", 1500, 1000),
            new Wire(Mil(2100, 1000), Mil(2500, 1000)),
            new Port("OUT", Mil(2500, 1000), 3000000, TPortArrowStyle.ePortRight, TPortIO.ePortOutput));

        var project = new Project();
        // The kind "SCH" marks a schematic. Documents[0], the top sheet, is the one made focused
        // below.
        project.Documents.AddRange([new ProjectDocument("SCH", top.GetState_DocumentName()), new ProjectDocument("SCH", sub.GetState_DocumentName())]);
        GlobalVars.Client = client;
        // The plug-in reads the client and workspace from GlobalVars, so both must be set before
        // the command runs.
        GlobalVars.DXPWorkSpace = new WorkSpace { FocusedProject = project, FocusedDocument = project.Documents[0] };

        // Commands exist only after Start. Before it, LaunchCommand finds no "ExportProjectToFile"
        // and returns false.
        var module = (ServerModule)new PluginFactory().InvokePluginFactory(client);
        module.Start();
        // "out.asc SILENT=True" gives "FileName=<full path>|SILENT=True". Names match in any case
        // and the first match wins, so a later FileName= argument is ignored.
        string parameters = string.Join("|", new[] { "FileName=" + Path.GetFullPath(args[0]) }.Concat(args.Skip(1)));
        module.CommandLauncher.LaunchCommand("ExportProjectToFile", null, parameters);
        // The shutdown notification lets the module dispose its commands.
        module.ReceiveNotification(new Notification("altium.dxp.shutdown"));
    }
}
