/*
 * Exports the focused project to a PADS Logic file named by the FileName parameter.
 * DoExportProject deletes any existing output, loads the project's SCH documents into a list of
 * Sheet objects with owner links between hierarchical sheets, and then asks through SettingsForm
 * whether to export every sheet or only the focused one. Sheets still flagged for export go to
 * LogicWriter in list order. After an OK dialog the writer's end and any collected log lines are
 * written; otherwise the output file is closed and deleted. The result is true only when the
 * dialog ended with OK and no early return happened.
 */
using System.Linq;
using System.Windows.Forms;
using System;
using System.Collections.Generic;
using System.IO;
using DXP;
using EDP;
using SCH;

namespace Pads.Logic.Exporter
{
    public class Commands : IDisposable
    {
        readonly bool disposed = false;

        public void Dispose()
        {
            this.Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                }
            }
        }

        /// <summary>
        /// Builds the path from the process's current working directory, so it follows whatever
        /// that directory is at call time; for example, C:\App gives C:\App\System\.
        /// </summary>
        private String AltiumDir()
        {
            return Directory.GetCurrentDirectory() + "\\System\\";
        }

        // ---------------------------------------------------- ExportProjectToFile ---------------------------------------------------
        public bool DoExportProject(DXP.IServerDocumentView view, String parameters)
        {
            String fileName = String.Empty;
            // Starting as Cancel means every return before the dialog, and the cancel branch of
            // the finally below, treat the export as not done.
            DialogResult result = DialogResult.Cancel;

            // When the parameter is absent, fileName stays empty and the method ends with the
            // missing-parameter error.
            DXP.Utils.GetParamterValue(parameters, "FileName", ref fileName);

            if (fileName != String.Empty)
            {
                try
                {
                    // Removing the old file first means a file that cannot be deleted is reported
                    // as locked, and the export stops before anything is written.
                    if (File.Exists(fileName)) File.Delete(fileName);
                }
                catch
                {
                    DXP.Utils.ShowError(string.Format("File {0} is locked! ", fileName), "");
                    return false;
                }

                var project = DXP.GlobalVars.DXPWorkSpace.DM_FocusedProject();
                if (project != null)
                {
                    // Opening the stream creates the output file; from the try below onward, the
                    // finally removes it again unless the dialog ended with OK.
                    using (StreamWriter sw = new StreamWriter(fileName))
                    {
                        // The SCH server is started so its module can be fetched and its documents
                        // loaded; if the module is not an ISch_ServerInterface, the method returns
                        // false before the try block is entered.
                        DXP.GlobalVars.Client.StartServer("SCH");
                        var schServer = DXP.GlobalVars.Client.GetServerModuleByName("SCH") as SCH.ISch_ServerInterface;
                        if (schServer == null) return false;

                        var writer = new LogicWriter(schServer);
                        // The header gets the output path with its extension changed to sch; for
                        // example, out.txt becomes out.sch.
                        writer.WriteHeader(Path.ChangeExtension(fileName, "sch"));

                        try
                        {
                            var sheets = new List<Sheet>();
                            // The progress range is the count of all logical documents, while
                            // PercentUpdate runs only for SCH documents that load.
                            DXP.Utils.PercentInit("Prepare export to PADS Logic", project.DM_LogicalDocumentCount());
                            for (var i = 0; i < project.DM_LogicalDocumentCount(); i++)
                            {
                                var doc = project.DM_LogicalDocuments(i);
                                if (doc.DM_DocumentKind().Equals("SCH"))
                                {
                                    var schDoc = schServer.LoadSchDocumentByPath(doc.DM_FullPath());
                                    if (schDoc != null)
                                    {
                                        DXP.Utils.PercentUpdate();

                                        bool added = false;
                                        // Each sheet already in the list is checked for a sheet
                                        // symbol whose file name equals this document's file name,
                                        // and every match appends a new Sheet owned by that match.
                                        // A document listed before its parent gets no Owner and is
                                        // added as a top-level sheet below.
                                        for (int j = 0; j < sheets.Count; j++)
                                        {
                                            Sheet sheet = sheets[j];

                                            //Find sheet symbols with owner sheet file name
                                            string newSheetName = Path.GetFileName(schDoc.GetState_DocumentName());

                                            if ((newSheetName != null) && sheet.SheetSymbols.Any((symb) => { return newSheetName.Equals(symb.Item2); })) {
                                                // Index is 1-based: the list count before adding,
                                                // plus one. For example, the third sheet gets Index
                                                // 3.
                                                var newSheet = new Sheet(sheets.Count + 1, schDoc);
                                                newSheet.Owner = sheet;
                                                sheets.Add(newSheet);
                                                added = true;
                                            }
                                        }
                                        if (!added)
                                        {
                                            var newSheet = new Sheet(sheets.Count + 1, schDoc);
                                            sheets.Add(newSheet);
                                        }
                                    }
                                }
                            }
                            DXP.Utils.PercentFinish();

                            // pages holds the number of collected sheets and is passed to every
                            // WriteSheet call; the single-sheet option sets it to 1.
                            var pages = sheets.Count;

                            SettingsForm sForm = new SettingsForm();
                            result = sForm.ShowDialog();
                            if (result == DialogResult.OK)
                            {
                                // In single-sheet mode the focused document is matched to the
                                // collected sheets by document name, and every other sheet has
                                // Export cleared.
                                if (sForm.SheetRB.Checked)
                                {
                                    //Export selected sheet only
                                    pages = 1;
                                    DXP.IDXPDocument focusedDoc = DXP.GlobalVars.DXPWorkSpace.DM_FocusedDocument();
                                    ISch_Document selectedSheet = null;
                                    if (focusedDoc != null && focusedDoc.DM_DocumentKind().Equals("SCH"))
                                    {
                                        selectedSheet = schServer.GetSchDocumentByPath(focusedDoc.DM_FullPath()); 
                                    }

                                    if (selectedSheet != null)
                                    {
                                        foreach (var sheet in sheets)
                                        {
                                            if (sheet.SchDoc.GetState_DocumentName().Equals(selectedSheet.GetState_DocumentName()))
                                            {
                                                sheet.Export = true;
                                            }
                                            else
                                            {
                                                sheet.Export = false;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        DXP.Utils.ShowError("No selected schematic sheet for export!", "");
                                        // Resetting result to Cancel makes the finally close and
                                        // delete the output before the false return.
                                        result = DialogResult.Cancel;
                                        return false;
                                    }
                                }

                                // The progress bar is shown only when several pages are written.
                                if (pages > 1) DXP.Utils.PercentInit("Start export to PADS Logic", project.DM_LogicalDocumentCount());
                                foreach (var sheet in sheets)
                                {
                                    //Export only required and joined sheets
                                    if (sheet.Export) writer.WriteSheet(sheet, pages);

                                    //Sheet export dialog progress
                                    if (pages > 1) DXP.Utils.PercentUpdate();
                                }
                            }
                        }
                        finally
                        {
                            // This finally also runs when WriteSheet throws; if the dialog had
                            // returned OK, the end and log are still written before the exception
                            // reaches the caller.
                            DXP.Utils.PercentFinish();
                            if (result == DialogResult.OK)
                            {
                                // The output stream is handed to LogicWriter only in this call.
                                writer.WriteEnd(sw);
                                //Write log file
                                if (Utils.LogFile.Count > 0)
                                {
                                    // Log lines collected in Utils.LogFile go to a file beside the
                                    // output with the extension log, which is added to the project
                                    // as a generated document. Clearing the list keeps those lines
                                    // out of the next export.
                                    var newLogFile = Path.ChangeExtension(fileName, "log");
                                    StreamWriter sLog = new StreamWriter(newLogFile);
                                    foreach (var item in Utils.LogFile)
                                    {
                                        sLog.WriteLine(item);
                                    }
                                    sLog.Flush();
                                    sLog.Close();
                                    project.DM_AddGeneratedDocument(newLogFile);
                                    Utils.LogFile.Clear();
                                }
                            }
                            else
                            {
                                // The stream is closed before deletion so this writer no longer
                                // holds the file open.
                                sw.Close();
                                File.Delete(fileName);
                            }
                        }//finally
                    }//using
                }
                else
                {
                    DXP.Utils.ShowError("Project absent!", "");
                } 
            }
            else
            {
                DXP.Utils.ShowError("FileName parameter missing!", "");
            }
            // Every path that showed an error leaves result at Cancel and so returns false.
            return result == DialogResult.OK;
        }
    } // class
} // namespace
