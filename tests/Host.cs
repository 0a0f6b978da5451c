using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Altium;
using Altium.DXP.EDProject.Document;
using CSharpPlugin;
using DXP;
using Pads.Logic.Exporter;
using SCH;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pads.Logic.Exporter.Tests
{
    /// <summary>
    /// Plays Altium Designer for a test: a project of schematic sheets in a new folder, the first one
    /// focused, and the plug-in loaded through its factory with its server module started.
    /// </summary>
    sealed class Host
    {
        public readonly Client Client = new();
        public readonly Project Project = new();
        public readonly WorkSpace WorkSpace = new();
        public readonly ServerModule Module;
        /// <summary>
        /// Each host gets its own folder under the temp path, so two hosts never write the same
        /// out.asc.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "pads-test-" + Guid.NewGuid().ToString("N"));
        public string FileName => Path.Combine(Folder, "out.asc");

        public Host()
        {
            Directory.CreateDirectory(Folder);
            // The client and workspace are static globals, set before the factory runs; because
            // they are shared, the assembly turns off test parallelization.
            GlobalVars.Client = Client;
            GlobalVars.DXPWorkSpace = WorkSpace;
            WorkSpace.FocusedProject = Project;
            Module = (ServerModule)new PluginFactory().InvokePluginFactory(Client);
            Module.Start();
        }

        /// <summary>
        /// Sheet coordinates are 10000 units per mil, so Mil(1, 2) is (10000, 20000).
        /// </summary>
        public static Point Mil(int x, int y) => new(x * 10000, y * 10000);

        /// <summary>A resistor at (x, y) mils: pin 1 ends 200 mils left of it, pin 2 600 mils right.</summary>
        public static Component Resistor(string designator, int x, int y)
        {
            var r = new Component(designator, "RES", Mil(x, y));
            r.Add(new SCH.Rectangle(Mil(x, y - 40), Mil(x + 400, y + 40)),
                new Pin("1", "1", Mil(x, y), TRotationBy90.eRotate180, 2000000),
                new Pin("2", "2", Mil(x + 400, y), TRotationBy90.eRotate0, 2000000));
            return r;
        }

        /// <summary>Adds a sheet to the project; the first one added is the focused document.</summary>
        public SchDocument AddSheet(string name, params GraphicalObject[] objects)
        {
            var sheet = new SchDocument(Path.Combine(Folder, name));
            sheet.Add(objects);
            Client.SchServer.Documents.Add(sheet);
            Project.Documents.Add(new ProjectDocument("SCH", sheet.GetState_DocumentName()));
            // Only the first sheet added sets the focus; later sheets leave it alone.
            WorkSpace.FocusedDocument ??= Project.Documents[0];
            return sheet;
        }

        /// <summary>
        /// Launches ExportProjectToFile by name as the host does, answering the settings dialog with OK
        /// (or Cancel), "selected sheet only" where asked. Returns what the plug-in showed.
        /// </summary>
        public string Export(string parameters, bool ok = true, bool sheetOnly = false)
        {
            return Answering(ok, sheetOnly, () => Assert.True(Module.CommandLauncher.LaunchCommand("ExportProjectToFile", null, parameters)));
        }

        public string Export() => Export("FileName=" + FileName);

        public static string Answering(bool ok, bool sheetOnly, Action action)
        {
            var output = new StringWriter();
            TextWriter console = Console.Out;
            // A Forms timer ticks on the UI thread while the modal settings dialog runs its loop,
            // so it can find and answer the dialog every 20 ms.
            using var timer = new Timer { Interval = 20 };
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.OfType<SettingsForm>().FirstOrDefault(f => f.Visible);
                if (form != null)
                {
                    // The timer stops before clicking so that a later tick cannot answer a second
                    // dialog.
                    timer.Stop();
                    // The sheet choice must be set before the click, because the click closes the
                    // dialog.
                    form.SheetRB.Checked = sheetOnly;
                    (ok ? form.AcceptButton : form.CancelButton).PerformClick();
                }
            };
            timer.Start();
            // Console output is captured only after the timer starts, and the finally block
            // restores it even when the launch assertion throws.
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        public string Written() => File.ReadAllText(FileName);
    }
}
