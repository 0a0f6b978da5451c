/*
 * Exports one schematic design as a PADS Logic ASCII file, building all of it in a single
 * StringBuilder. The header comes first through WriteHeader, then WriteSheet runs once per sheet,
 * and WriteEnd appends the end marker and copies the whole buffer to the given stream. For each
 * sheet, WriteSheet writes texts, lines, symbols, part types and parts. InitConnectionObjects then
 * rebuilds connectivity from net labels, buses, junctions, wires, bus entries, pins and ports into
 * the shared wire, tie-dot, port, bus and net lists, which the remaining writers print. The lists
 * are cleared per sheet, but the port, junction and net counters keep counting across sheets.
 */
using Altium.DXP.EDProject.Document;
using System.IO;
using System.Text;
using SCH;
using DXP;
using EDP;
using System.Collections.Generic;
using System.Linq;
using System;

namespace Pads.Logic.Exporter
{
    partial class LogicWriter
    {
        private const string SPortName = "PORT";
        private const string SPowerName = "POWEROBJECT";
        private const string SSheetSymb = "SHEETSYMBOL";

        /// <summary>
        /// Obtained once from the schematic server and reused to turn font ids into the quoted font
        /// text that follows text, parameter and attribute lines.
        /// </summary>
        private readonly ISch_FontManager fontManager;
        /// <summary>
        /// Holds the entire export. Nothing reaches the output stream until WriteEnd, so each Write
        /// method only appends here and the order of calls is the order of the file.
        /// </summary>
        private readonly StringBuilder stringBuilder;

        /// <summary>
        /// Entries read by WritePartTypes and WriteParts. Item1 selects the object kind in
        /// WriteParts (1 port, 2 power object, 3 component, 4 sheet symbol). Item3 is the decal
        /// cast to the matching decal type, Item4 is the part type written under *PARTTYPE*, and
        /// Item5 holds the schematic objects to emit. It has no initializer here, so it must be
        /// assigned before those two methods run.
        /// </summary>
        private List<Tuple<int, string, SchCompDecal, SchPartType, List<ISch_BasicContainer>>> compList;
        /// <summary>
        /// Objects a wire end can attach to on the current sheet: ports, power ports, pins,
        /// sheet-symbol pins, buses, bus ports and tie dots. InitConnectionObjects matches wires
        /// against this list.
        /// </summary>
        private List<ConnectObject> connList = [];
        private List<SchNetLabel> netList = [];
        /// <summary>
        /// Junctions read from the document, plus tie dots created where wires cross, where three
        /// or more wire ends meet, or where a crowded tie dot is split.
        /// </summary>
        private List<SchTieDot> tieDotList = [];
        private List<SchPortObject> portList = [];
        /// <summary>
        /// Wire segments for the current sheet. Besides drawn wires and bus entries it holds
        /// zero-length stubs for ports and junction links and the pin stubs from AddPinToWires.
        /// InitConnectionObjects merges and renames these wires in place.
        /// </summary>
        private List<SchWire> wireList = [];
        private List<SchBus> busList = [];

        /// <summary>
        /// Running ids handed to new buses, tie dots, generated net names and ports. WriteSheet
        /// resets only busId, so the other three keep growing across sheets written by the same
        /// instance. For example, the first generated net name on a second sheet continues after
        /// the last one from the first sheet.
        /// </summary>
        private int busId = 0;
        private int junctionId = 0;
        private int netId = 0;
        private int portId = 0;

        /// <summary>
        /// Index printed in the *SHT* line: 1 when count is 1, otherwise the sheet's own Index.
        /// </summary>
        private int currentSheetIndex;

        /// <summary>
        /// Only the font manager and the buffer are created here. The per-sheet lists start empty
        /// from their initializers, and compList is left unset.
        /// </summary>
        public LogicWriter(ISch_ServerInterface server)
        {
            fontManager = ISch_ServerInterfaceHelper.GetState_FontManager(server);
            stringBuilder = new StringBuilder();
        }

        /// <summary>
        /// Emits the plotter settings section header with an empty body.
        /// </summary>
        private void WritePlot()
        {
            stringBuilder.AppendLine( "*CAM* PLOTTER SETTINGS");
            stringBuilder.AppendLine( "");
        }

        /// <summary>
        /// Writes a fixed *MISC* block holding a single default rule set. Every clearance and width
        /// value is a constant and does not depend on the schematic being exported.
        /// </summary>
        private void WriteLayers()
        {
            stringBuilder.AppendLine("*MISC*      MISCELLANEOUS PARAMETERS ");
            stringBuilder.AppendLine("                                     ");
            stringBuilder.AppendLine("LAYER\tMILS                        ");
            stringBuilder.AppendLine("{                                    ");
            stringBuilder.AppendLine("}                                    ");
            stringBuilder.AppendLine("                                     ");
            stringBuilder.AppendLine("RULES_SECTION\tMILS                ");
            stringBuilder.AppendLine("{                                    ");
            stringBuilder.AppendLine("NET_CLASS\tDATA                    ");
            stringBuilder.AppendLine("DESIGN\tRULES                       ");
            stringBuilder.AppendLine("{                                    ");
            stringBuilder.AppendLine("RULE_SET\t(1)                         ");
            stringBuilder.AppendLine("{                                    ");
            stringBuilder.AppendLine("FOR\t:                               ");
            stringBuilder.AppendLine("{                                    ");
            stringBuilder.AppendLine("DEFAULT\t:                           ");
            stringBuilder.AppendLine("}                                    ");
            stringBuilder.AppendLine("AGAINST\t:                           ");
            stringBuilder.AppendLine("{                                    ");
            stringBuilder.AppendLine("DEFAULT\t:                           ");
            stringBuilder.AppendLine("}                                    ");
            stringBuilder.AppendLine("LAYER\t0                           ");
            stringBuilder.AppendLine("CLEARANCE_RULE\t:                   ");
            stringBuilder.AppendLine("{                                    ");
            stringBuilder.AppendLine("TRACK_TO_TRACK\t8                   ");
            stringBuilder.AppendLine("VIA_TO_TRACK\t10                      ");
            stringBuilder.AppendLine("VIA_TO_VIA\t10                      ");
            stringBuilder.AppendLine("PAD_TO_TRACK\t8                       ");
            stringBuilder.AppendLine("PAD_TO_VIA\t8                       ");
            stringBuilder.AppendLine("PAD_TO_PAD\t8                       ");
            stringBuilder.AppendLine("SMD_TO_TRACK\t8                       ");
            stringBuilder.AppendLine("SMD_TO_VIA\t8                       ");
            stringBuilder.AppendLine("SMD_TO_PAD\t8                       ");
            stringBuilder.AppendLine("SMD_TO_SMD\t8                       ");
            stringBuilder.AppendLine("COPPER_TO_TRACK\t8                   ");
            stringBuilder.AppendLine("COPPER_TO_VIA\t8                   ");
            stringBuilder.AppendLine("COPPER_TO_PAD\t8                   ");
            stringBuilder.AppendLine("COPPER_TO_SMD\t8                   ");
            stringBuilder.AppendLine("COPPER_TO_COPPER\t8                   ");
            stringBuilder.AppendLine("TEXT_TO_TRACK\t10                  ");
            stringBuilder.AppendLine("TEXT_TO_VIA\t10                      ");
            stringBuilder.AppendLine("TEXT_TO_PAD\t10                      ");
            stringBuilder.AppendLine("TEXT_TO_SMD\t10                      ");
            stringBuilder.AppendLine("OUTLINE_TO_TRACK\t10                  ");
            stringBuilder.AppendLine("OUTLINE_TO_VIA\t10                  ");
            stringBuilder.AppendLine("OUTLINE_TO_PAD\t10                  ");
            stringBuilder.AppendLine("OUTLINE_TO_SMD\t10                  ");
            stringBuilder.AppendLine("OUTLINE_TO_COPPER\t10              ");
            stringBuilder.AppendLine("DRILL_TO_TRACK\t10                  ");
            stringBuilder.AppendLine("DRILL_TO_VIA\t10                      ");
            stringBuilder.AppendLine("DRILL_TO_PAD\t10                      ");
            stringBuilder.AppendLine("DRILL_TO_SMD\t10                      ");
            stringBuilder.AppendLine("DRILL_TO_COPPER\t10                  ");
            stringBuilder.AppendLine("SAME_NET_SMD_TO_VIA\t10              ");
            stringBuilder.AppendLine("SAME_NET_SMD_TO_CRN\t10              ");
            stringBuilder.AppendLine("SAME_NET_VIA_TO_VIA\t10              ");
            stringBuilder.AppendLine("SAME_NET_PAD_TO_CRN\t10              ");
            stringBuilder.AppendLine("MIN_TRACK_WIDTH\t6                   ");
            stringBuilder.AppendLine("REC_TRACK_WIDTH\t6                   ");
            stringBuilder.AppendLine("MAX_TRACK_WIDTH\t25                  ");
            stringBuilder.AppendLine("DRILL_TO_DRILL\t6                   ");
            stringBuilder.AppendLine("BODY_TO_BODY\t6                       ");
            stringBuilder.AppendLine("SAME_NET_TRACK_TO_CRN\t10          ");
            stringBuilder.AppendLine("}                                    ");
            stringBuilder.AppendLine("}                                    ");
            stringBuilder.AppendLine("}                                    ");
            stringBuilder.AppendLine("}                                    ");
            stringBuilder.AppendLine("                                     ");
        }

        /// <summary>
        /// Opens the *FIELDS* section with no entries.
        /// </summary>
        private void WriteCommonParams()
        {
            stringBuilder.AppendLine("*FIELDS*");
            stringBuilder.AppendLine();
        }     

        /// <summary>
        /// Writes the design-wide header, which must start the buffer before any WriteSheet call.
        /// Apart from fileName, every setting is fixed text.
        /// </summary>
        public void WriteHeader(string fileName)
        {
            stringBuilder.AppendLine("*PADS-LOGIC-V2005.0* DESIGN EXPORT FILE FROM PADS LOGIC V2005.0");
            stringBuilder.AppendLine("*SCH*");
            stringBuilder.AppendLine("");
            stringBuilder.AppendLine("CUR SHEET    0              Current Active Sheet");
            stringBuilder.AppendLine("USERGRID     100    50      Design and Label/Text grid settings");
            stringBuilder.AppendLine("LINEWIDTH    1              Width items will be created with");
            stringBuilder.AppendLine("CONNWIDTH    10             Width used to plot connections");
            stringBuilder.AppendLine("BUSWIDTH     25             Width used to plot buses");
            stringBuilder.AppendLine("BUSANGLE     25             Angle used when plotting buses");
            stringBuilder.AppendLine("NNVISPWRGND  4              Pwr/Gnd netname visibility default flag");
            stringBuilder.AppendLine("PCBFLAGS     1039           PCB Netlist and ECO options");
            stringBuilder.AppendLine("PINNAMESIZE  97     10      Height and LineWidth used by pin names");
            stringBuilder.AppendLine("TEXTSIZE     97     10      Height and LineWidth text will be created width");
            stringBuilder.AppendLine("JOBTIME      0              Amount of time spent on this LOGIC design");
            stringBuilder.AppendLine("DOTGRID      100            Space in thous/inch between graphic dots");
            stringBuilder.AppendLine("BACKUPTIME   5              Number of minutes between database backups");
            stringBuilder.AppendLine("TIEDOTSIZE   75             Diameter of tiedot point");
            stringBuilder.AppendLine("REFNAMESIZE  100    10      Height and LineWidth used by part ref. names");
            stringBuilder.AppendLine("PARTNAMESIZE 100    10      Height and LineWidth used by part type names");
            stringBuilder.AppendLine("PINNOSIZE    97     10      Height and LineWidth used by pin numbers");
            stringBuilder.AppendLine("NETNAMESIZE  100    10      Height and LineWidth used by net names");
            stringBuilder.AppendLine("REAL WIDTH   20             Widths greater then this are displayed real size");
            stringBuilder.AppendLine("SHEET SIZE   C             ");
            // fileName is inserted after the JOBNAME key as given, without quoting or escaping.
            stringBuilder.AppendLine("JOBNAME      " + fileName);
            stringBuilder.AppendLine("NTXCOL 11 9");
            stringBuilder.AppendLine("HIRCOL 14");
            stringBuilder.AppendLine("LINCOL 14");
            stringBuilder.AppendLine("TXTCOL 11 9");
            stringBuilder.AppendLine("CONCOL 14");
            stringBuilder.AppendLine("BUSCOL 14");
            stringBuilder.AppendLine("PTXCOL 11 9");
            stringBuilder.AppendLine("COMCOL 11");
            stringBuilder.AppendLine("NMCOL  11 9");
            stringBuilder.AppendLine("PNMCOL 11 9");
            stringBuilder.AppendLine("PINCOL 11 9");
            stringBuilder.AppendLine("NETCOL 11 9");
            stringBuilder.AppendLine("FBGCOL 15 0");
            stringBuilder.AppendLine("OFFREFVIEW   0              Offsheet references visibility default flag");
            stringBuilder.AppendLine("OFFREFNUM    5              Offsheet references per line");
            stringBuilder.AppendLine("SHEETNUMSEP  []             Sheet Number separators");
            stringBuilder.AppendLine("FONT MODE   System");
            stringBuilder.AppendLine("DEFAULT FONT \"Regular Verdana\"");
            stringBuilder.AppendLine("BORDER NAME RALSANIX_SIZEC");
            stringBuilder.AppendLine("FIELDCOL 10 31");
            stringBuilder.AppendLine("");

            // The plot, misc and fields sections follow the header in this fixed order, all before
            // the first *SHT* block.
            WritePlot();
            WriteLayers();
            WriteCommonParams();
        }

        /// <summary>
        /// Finishes the export by appending *END*, copying the buffer into the stream, flushing and
        /// closing it. The caller's stream is closed here, and the buffer is not cleared
        /// afterwards.
        /// </summary>
        public void WriteEnd(StreamWriter file)
        {
            stringBuilder.AppendLine("*END*");
            file.Write(stringBuilder);
            file.Flush();
            file.Close();
        }

        /// <summary>
        /// Writes the *TEXT* section from every label object on the sheet. The iterator is filtered
        /// to labels, so the cast to ISch_Label matches what it returns. The finally block destroys
        /// the iterator even if a text fails to convert.
        /// </summary>
        private void WriteTexts(ISch_Document schDoc)
        {
            stringBuilder.AppendLine("");
            stringBuilder.AppendLine("*TEXT*");
            stringBuilder.AppendLine("");
            ISch_Iterator iterator = schDoc.SchIterator_Create();
            try
            {
                var set = new TObjectSet(TObjectId.eLabel);
                iterator.AddFilter_ObjectSet(set);

                for (ISch_Object obj = iterator.FirstSchObject(); obj != null; obj = iterator.NextSchObject())
                {
                    var schText = new SchText((ISch_Label)obj, fontManager);
                    // Labels whose wrapper has a null Caption are skipped entirely, including
                    // their blank separator line.
                    if (schText.Caption != null)
                    {
                        stringBuilder.AppendLine("");
                        schText.Write(stringBuilder, 0, 0);
                    }
                }
            }
            finally
            {
                schDoc.SchIterator_Destroy(ref iterator);
            }
        }

        /// <summary>
        /// Writes the *PARTTYPE* section. The port symbol decal from Utils comes first, then one
        /// part type per compList entry in list order, with no deduplication between entries.
        /// </summary>
        private void WritePartTypes()
        {
            stringBuilder.AppendLine("");
            stringBuilder.AppendLine("*PARTTYPE* ITEMS");
            stringBuilder.AppendLine("");

            Utils.WritePORT_SYMSDecal(stringBuilder);
            foreach (var item in compList)
            {
                item.Item4.Write(stringBuilder);
            }
        }

        /// <summary>
        /// Writes one attribute as two lines: first position, rotation, justification, fixed size
        /// values and quoted font text, then the attribute name. The position is relative to pt,
        /// the owner's origin. For example, a parameter at (1500, 2000) on a component at (1000,
        /// 1000) gives an offset of (500, 1000) before Utils.CoordToMil is applied.
        /// </summary>
        private void WriteParam(string name, DXP.Point pt, SchParam param)
        {
            DXP.Point pt2 = new DXP.Point(param.Location);
            pt2.X -= pt.X;
            pt2.Y -= pt.Y;
            int rot = 0;
            int just = 0;
            // Utils.GetTextParams maps the schematic rotation and justification onto the rot and
            // just codes through the ref arguments.
            Utils.GetTextParams(param.Rotation, param.Justification, ref rot, ref just);
            stringBuilder.AppendLine(string.Format(
                "{0} {1} {2} {3} {4} {5} {6} \"{7}\"", 
                Utils.CoordToMil(pt2.X), Utils.CoordToMil(pt2.Y), rot, just, 97, 10, 3, new SchFontInfo(fontManager, param.FontId).GetText()));
            stringBuilder.AppendLine(name);
        }

        /// <summary>
        /// Writes the *PART* section and also seeds connList and wireList with ports, power ports,
        /// pins and sheet-symbol pins for InitConnectionObjects to connect. It must therefore run
        /// after the lists are cleared and before InitConnectionObjects, as WriteSheet does.
        /// Components and sheet symbols produce text; ports and power objects only add
        /// connectivity.
        /// </summary>
        private void WriteParts(ISch_Document schDoc)
        {
            stringBuilder.AppendLine("");
            stringBuilder.AppendLine("*PART* ITEMS");
            stringBuilder.AppendLine("");
            {
                foreach (var item in compList)
                {
                    foreach (var element in item.Item5)
                    {
                        // Item1 is the kind code of the whole entry, so every element in Item5 is
                        // cast to the same interface. An unknown code matches no case, and the
                        // element is ignored.
                        switch (item.Item1)
                        {
                            case 1:  // Port
                                var port = (ISch_Port)element;
                                // A port becomes a zero-length wire at its location whose EndA is
                                // the port wrapper. This gives later passes a wire end that drawn
                                // wires can be matched and concatenated to.
                                var wire = new SchWire(port.GetState_Location(), port.GetState_Location())
                                {
                                    EndA = new SchPort(portId, port)
                                };
                                connList.Add(wire.EndA);
                                wireList.Add(wire);
                                // portId is shared by ports, power ports and the bus ports made in
                                // InitConnectionObjects, so each of them gets a distinct id.
                                portId++;
                                break;

                            // Power objects get the same zero-length stub as ports, wrapped in a
                            // SchPowerPort.
                            case 2:  // SchPowerPortObject
                                var power = (ISch_PowerObject)element;
                                var wire2 = new SchWire(power.GetState_Location(), power.GetState_Location())
                                {
                                    EndA = new SchPowerPort(portId, power)
                                };
                                connList.Add(wire2.EndA);
                                wireList.Add(wire2);
                                portId++;
                                break;

                            // The component's attributes are read in its unrotated, unmirrored
                            // frame. The component is therefore normalized temporarily, its
                            // designator, comment and parameters are read, and the original
                            // transform is restored in finally.
                            case 3: // SchComponentObject
                                stringBuilder.AppendLine("");

                                var comp = (ISch_Component)element;
                                DXP.Point ptLoc = comp.GetState_Location();
                                DXP.Point paramLoc;

                                int componentRotation = 0;
                                int componentMirror = 0;
                                // The designator text is converted with ToPadsName; a gate suffix
                                // may be appended further down.
                                string refDes = comp.GetState_SchDesignator().GetState_Text().ToPadsName();
                                string partType = ((SchComponentPartType)item.Item4).Name;
                                bool isMirrored = comp.GetState_IsMirrored();
                                TRotationBy90 orientation = comp.GetState_Orientation();
                                // Rotation and mirror codes for the part line come from the
                                // original orientation and mirror state, captured before the
                                // component is normalized.
                                Utils.GetMirrorParam(orientation, isMirrored, ref componentRotation, ref componentMirror);

                                // Starts at 2 for the REF-DES and PART-TYPE attributes, which are
                                // always written, and adds one per visible parameter. For example,
                                // three parameters with one visible give paramsCount 3 and
                                // paramList.Count 3.
                                int paramsCount = 2;
                                List<SchParam> paramList = [];
                                SchParam refDesParam, partTypeParam;
                                try
                                {
                                    if (isMirrored)
                                    {
                                        comp.Mirror(comp.GetState_Location());
                                    }
                                    if (orientation != TRotationBy90.eRotate0)
                                    {
                                        // Mirroring is undone first, then the component is rotated
                                        // by 4 minus the orientation's quarter-turn value, which
                                        // completes a full turn. For example, a value of 1 rotates
                                        // by 3 more quarter turns and leaves the component
                                        // unrotated.
                                        comp.RotateBy90(comp.GetState_Location(), (TRotationBy90)(4 - (int)orientation));
                                    }
                                    // Bounds and display are recomputed after the transform, and
                                    // again after the restore in finally.
                                    comp.SetState_xSizeySize();
                                    schDoc.SetState_xSizeySize();
                                    schDoc.UpdateDisplayForCurrentSheet();
                                    schDoc.GraphicallyInvalidate();

                                    // paramLoc is read after normalization and is the origin the
                                    // attribute offsets are measured from. ptLoc, read before
                                    // normalization, is the part position printed on the part
                                    // line.
                                    paramLoc = comp.GetState_Location();
                                    refDesParam = new SchParam(comp.GetState_SchDesignator()) { Name = "REF-DES" };
                                    partTypeParam = new SchParam(comp.GetState_SchComment()) { Name = "PART-TYPE" };
                                    ISch_Iterator iterator = comp.SchIterator_Create();
                                    try
                                    {
                                        iterator.AddFilter_ObjectSet(new(TObjectId.eParameter));
                                        // First-level iteration limits the search to parameters
                                        // directly owned by the component.
                                        iterator.SetState_IterationDepth(TIterationDepth.eIterateFirstLevel);
                                        for (ISch_Parameter parameter = (ISch_Parameter)iterator.FirstSchObject(); parameter != null; parameter = (ISch_Parameter)iterator.NextSchObject())
                                        {
                                            var param = new SchParam(parameter);
                                            paramList.Add(param);
                                            if (param.Visible)
                                            {
                                                paramsCount++;
                                            }
                                        }
                                    }
                                    finally
                                    {
                                        comp.SchIterator_Destroy(ref iterator);
                                    }
                                }
                                finally
                                {
                                    // The restore reverses the normalization steps: it rotates
                                    // back by the original orientation, then mirrors again. It
                                    // runs even if reading parameters throws, so the document
                                    // returns to its original transform.
                                    if (orientation != TRotationBy90.eRotate0)
                                    {
                                        comp.RotateBy90(comp.GetState_Location(), orientation);
                                    }
                                    if (isMirrored)
                                    {
                                        comp.Mirror(comp.GetState_Location());
                                    }
                                    comp.SetState_xSizeySize();
                                    schDoc.SetState_xSizeySize();
                                    schDoc.UpdateDisplayForCurrentSheet();
                                    schDoc.GraphicallyInvalidate();
                                }
                                // CurrentPartID is treated as 1-based here, so subtracting 1 gives
                                // the index into decal.Gates.
                                int part = comp.GetState_CurrentPartID() - 1;
                                if (((SchComponentDecal)item.Item3).Gates.Count > 1)
                                {
                                    // Multi-gate parts get a letter suffix from the zero-based
                                    // part index; for example, U5 on part index 2 becomes U5-C.
                                    // Single-gate parts keep the plain designator, and this name
                                    // is also the one passed to SchPin.
                                    refDes += "-" + Convert.ToChar('A' + part);
                                }
                                // Part line: designator left-aligned in 12 columns, part type in
                                // 16, then the original location, rotation and mirror codes, fixed
                                // size values, attribute and parameter counts, and the pin count
                                // of the current gate.
                                stringBuilder.AppendLine(string.Format(
                                    "{0,-12} {1,-16} {2,-5} {3,-5} {4,3} {5,1} {6,2} {7,2} {8,2} {9,2} {10} {11} {12} {13} {14} {15}",
                                    refDes, partType, Utils.CoordToMil(ptLoc.X), Utils.CoordToMil(ptLoc.Y),
                                    componentRotation, componentMirror, 97, 10, 97, 10, 
                                    paramsCount, paramList.Count, ((SchComponentDecal)item.Item3).Gates[comp.GetState_CurrentPartID() - 1].Pins.Count, 
                                    0, 0, 10));
                                // The two quoted lines after the part line carry the designator
                                // font text and the comment font text, in that order.
                                var strTxt = new SchFontInfo(fontManager, comp.GetState_SchDesignator().GetState_FontId()).GetText();
                                stringBuilder.AppendLine("\"" + strTxt + "\"");
                                strTxt = new SchFontInfo(fontManager, comp.GetState_SchComment().GetState_FontId()).GetText();
                                stringBuilder.AppendLine("\"" + strTxt + "\"");
                                // REF-DES and PART-TYPE are always written, then each visible
                                // parameter, so the number of attribute blocks equals paramsCount.
                                WriteParam(refDesParam.Name, paramLoc, refDesParam);
                                WriteParam(partTypeParam.Name, paramLoc, partTypeParam);
                                for (int i = 0; i < paramList.Count; i++)
                                {
                                    var param = paramList[i];
                                    if (param.Visible)
                                    {
                                        WriteParam(param.Name, paramLoc, param);
                                    }
                                }
                                // Every parameter, visible or not, is listed as a quoted name and
                                // its value, matching paramList.Count on the part line.
                                for (int i = 0; i < paramList.Count; i++)
                                {
                                    var param = paramList[i];
                                    stringBuilder.AppendLine(string.Format("\"{0}\" {1}", param.Name, param.Value));
                                }

                                var decal = (SchComponentDecal)item.Item3;
                                // Only the gate selected by CurrentPartID writes pin lines, one
                                // per pin, numbered from zero within that gate.
                                for (int g = 0; g < decal.Gates.Count; g++)
                                {
                                    if (g == comp.GetState_CurrentPartID() - 1)
                                    {
                                        for (int p = 0; p < decal.Gates[g].Pins.Count; p++)
                                        {
                                            var pin = decal.Gates[g].Pins[p];
                                            int pinRotation = 0;
                                            // Pins at 0 or 180 map to 0 and pins at 90 or 270 map
                                            // to 90, so the direction within each pair is not
                                            // kept.
                                            switch (pin.Orientation)
                                            {
                                                case TRotationBy90.eRotate0:
                                                case TRotationBy90.eRotate180:
                                                    pinRotation = 0;
                                                    break;
                                                case TRotationBy90.eRotate90:
                                                case TRotationBy90.eRotate270:
                                                    pinRotation = 90;
                                                    break;
                                            }
                                            stringBuilder.AppendLine(string.Format("{0} {1} {2} {3} {4}", p, 60, 10, pinRotation, 1));
                                        }
                                    }
                                }
                                stringBuilder.AppendLine("");

                                // Component pins become SchPin connection objects, numbered from 1
                                // in iteration order.
                                ISch_Iterator pinIter = comp.SchIterator_Create();
                                try
                                {
                                    int pinCnt = 1;
                                    pinIter.AddFilter_ObjectSet(new(TObjectId.ePin));
                                    for (ISch_Pin pin = (ISch_Pin)pinIter.FirstSchObject(); pin != null; pin = (ISch_Pin)pinIter.NextSchObject())
                                    {
                                        // Only pins whose owner part id equals the placed part, or
                                        // is 0, are taken; pins owned by other part ids are
                                        // skipped.
                                        if (pin.GetState_OwnerPartId() == comp.GetState_CurrentPartID() || pin.GetState_OwnerPartId() == 0)
                                        {
                                            var schPin = new SchPin(refDes, pin, pinCnt);
                                            pinCnt++;
                                            // Each accepted pin also gets a stub wire from
                                            // AddPinToWires so that it can be joined to the drawn
                                            // wires.
                                            AddPinToWires(schPin);
                                            connList.Add(schPin);
                                        }
                                    }
                                }
                                finally
                                {
                                    comp.SchIterator_Destroy(ref pinIter);
                                }
                                break;
                            // Sheet symbols are written as parts using values prepared in their
                            // SchSheetSymbDecal. Rotation and mirror are always 0.
                            case 4: // SchSheetSymbol
                                stringBuilder.AppendLine("");

                                var symb = (ISch_SheetSymbol)element;
                                DXP.Point symbLoc = symb.GetState_Location();
                                SchParam refDesP, partTypeP;
                                int symbRotation = 0;
                                int symbMirror = 0;
                                string symbRefDes = ((SchSheetSymbDecal)item.Item3).Designator.Value.ToUpper();
                                string symbPartType = ((SchSheetSymbDecal)item.Item3).Name().ToUpper();
                                int paramC = 2;
                                List<SchParam> paramL = [];
                                // REF-DES takes the symbol's design item id and PART-TYPE its
                                // text, both positioned from the symbol location and bounding
                                // rectangle. The part line itself uses the decal's designator
                                // value and name, uppercased.
                                refDesP = new SchParam("REF-DES", symb.GetState_DesignItemId().ToPadsName(), symbLoc, 1, symb.BoundingRectangle());         
                                partTypeP = new SchParam("PART-TYPE", symb.GetState_Text().ToPadsName(), symbLoc, 1, symb.BoundingRectangle());
                                ISch_Iterator symbIterator = symb.SchIterator_Create();
                                try
                                {
                                    symbIterator.AddFilter_ObjectSet(new(TObjectId.eParameter));
                                    for (ISch_Parameter parameter = (ISch_Parameter)symbIterator.FirstSchObject(); parameter != null; parameter = (ISch_Parameter)symbIterator.NextSchObject())
                                    {
                                        var param = new SchParam(parameter);
                                        paramL.Add(param);
                                        if (param.Visible)
                                        {
                                            paramC++;
                                        }
                                    }
                                }
                                finally
                                {
                                    symb.SchIterator_Destroy(ref symbIterator);
                                }
                                // Same column layout as a component line, with the decal's pin
                                // count and different fixed trailing values.
                                stringBuilder.AppendLine(string.Format(
                                    "{0,-12} {1,-16} {2,-5} {3,-5} {4,3} {5,1} {6,2} {7,2} {8,2} {9,2} {10} {11} {12} {13} {14} {15}",
                                    symbRefDes, symbPartType, Utils.CoordToMil(symbLoc.X), Utils.CoordToMil(symbLoc.Y),
                                    symbRotation, symbMirror, 97, 10, 97, 10, 
                                    paramC, paramL.Count, ((SchSheetSymbDecal)item.Item3).Pins.Count,
                                    1, 0, 26));
                                // Both quoted font lines use font id 1.
                                var strText = new SchFontInfo(fontManager, 1).GetText();
                                stringBuilder.AppendLine("\"" + strText + "\"");
                                strText = new SchFontInfo(fontManager, 1).GetText();
                                stringBuilder.AppendLine("\"" + strText + "\"");
                                WriteParam(refDesP.Name, symbLoc, refDesP);
                                WriteParam(partTypeP.Name, symbLoc, partTypeP);
                                for (int i = 0; i < paramL.Count; i++)
                                {
                                    var param = paramL[i];
                                    if (param.Visible)
                                    {
                                        WriteParam(param.Name, symbLoc, param);
                                    }
                                }
                                for (int i = 0; i < paramL.Count; i++)
                                {
                                    var param = paramL[i];
                                    stringBuilder.AppendLine(string.Format("\"{0}\" {1}", param.Name, param.Value));
                                }

                                var symbDecal = (SchSheetSymbDecal)item.Item3;
                                // Every decal pin is added to connList and written as a
                                // zero-filled pin line numbered from zero. Unlike component pins,
                                // these pins get no stub wire.
                                for (int p = 0; p < symbDecal.Pins.Count; p++)
                                {
                                    var pin = symbDecal.Pins[p];
                                    connList.Add(pin);
                                    stringBuilder.AppendLine(string.Format("{0} {1} {2} {3} {4}", p, 0, 0, 0, 0));
                                }
                                stringBuilder.AppendLine("");
                                break;
                        }
                    }
                }
                stringBuilder.AppendLine("");
            }
        }

        /// <summary>
        /// Turns a pin into a wire from its Location to Location0 shifted by Length along the pin
        /// orientation, with the pin as EndA. For example, Location0 (100, 200) with Length 30 and
        /// eRotate90 gives the second point (100, 230).
        /// </summary>
        private void AddPinToWires(SchPin p)
        {
            {
                DXP.Point ptLoc = new DXP.Point(p.Location);
                DXP.Point ptLoc0 = new DXP.Point(p.Location0);
                switch (p.Orientation)
                {
                    case TRotationBy90.eRotate0:
                        ptLoc0.X += p.Length;
                        break;
                    case TRotationBy90.eRotate180:
                        ptLoc0.X -= p.Length;
                        break;
                    case TRotationBy90.eRotate90:
                        ptLoc0.Y += p.Length;
                        break;
                    case TRotationBy90.eRotate270:
                        ptLoc0.Y -= p.Length;
                        break;
                }
                wireList.Add(new SchWire(ptLoc, ptLoc0) { EndA = p });
            }
        }

        /// <summary>
        /// Reports whether any tie dot already sits at pt, by linear search with Utils.PointEqual.
        /// It keeps created tie dots from stacking at the same point.
        /// </summary>
        private bool CheckTieDots(DXP.Point pt)
        {
            foreach (var i in tieDotList)
            {
                if (Utils.PointEqual(pt, i.Location))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the sheet's connectivity and net names. It gathers net labels, buses, junctions,
        /// wires and bus entries, and adds tie dots at crossings and at multi-wire ends. It then
        /// attaches wires to tie dots and connection objects and merges connected wires. Finally,
        /// every wire and end gets a net name from labels, ports, tie-dot propagation or a
        /// generated $$$ name. WriteParts must run first, since its stubs and pins are already in
        /// wireList and connList.
        /// </summary>
        private void InitConnectionObjects(ISch_Document schDoc)
        {
            ISch_Iterator iter = schDoc.SchIterator_Create();
            try
            {
                // Net labels are read first because the bus pass below checks each bus against
                // them.
                TObjectSet set = new (TObjectId.eNetLabel);
                iter.AddFilter_ObjectSet(set);
                for (ISch_Object obj = iter.FirstSchObject(); obj != null; obj = iter.NextSchObject())
                {
                    var netlabel = (ISch_NetLabel)obj;
                    netList.Add(new SchNetLabel(netlabel));
                }
            }
            finally
            {
                schDoc.SchIterator_Destroy(ref iter);
            }

            iter = schDoc.SchIterator_Create();
            try
            {
                TObjectSet set = new (TObjectId.eBus);
                iter.AddFilter_ObjectSet(set);
                for (ISch_Object obj = iter.FirstSchObject(); obj != null; obj = iter.NextSchObject())
                {
                    var busObj = (ISch_Bus)obj;
                    var bus = new SchBus(busId, busObj);
                    connList.Add(bus);
                    busList.Add(bus);
                    // A bus takes the name of the first net label it touches. That label then
                    // becomes item <bus name>.1, located at a bus vertex, which gives it the
                    // ItemLoc that WriteNetLabels requires.
                    foreach (var net in netList)
                    {
                        if (bus.ConnectedTo(net.Location))
                        {
                            bus.ConnectedNetName = net.Name;
                            net.ItemName = bus.Name + ".1";
                            net.ItemLoc = new DXP.Point(busObj.GetState_Vertex(busObj.GetState_VerticesCount()));
                            break;
                        }
                    }
                    busId++;
                }
            }
            finally
            {
                schDoc.SchIterator_Destroy(ref iter);
            }

            iter = schDoc.SchIterator_Create();
            try
            {
                TObjectSet set = new(TObjectId.eJunction);
                iter.AddFilter_ObjectSet(set);
                for (ISch_Object obj = iter.FirstSchObject(); obj != null; obj = iter.NextSchObject())
                {
                    var junction = (ISch_Junction)obj;
                    var tieDot = new SchTieDot(junctionId, junction);
                    // A junction at the same point as an earlier one is linked to it by a
                    // zero-length wire. Only the first match is linked, and the new junction is
                    // still added as a tie dot of its own.
                    foreach (var i in tieDotList)
                    {
                        if (Utils.PointEqual(i.Location, tieDot.Location))
                        {
                            var wire = new SchWire(new DXP.Point(i.Location), new DXP.Point(i.Location));
                            wire.EndA = i;
                            wire.EndB = tieDot;
                            i.WireList.Add(wire);
                            tieDot.WireList.Add(wire);
                            wireList.Add(wire);
                            break;
                        }
                    }
                    tieDotList.Add(tieDot);
                    connList.Add(tieDot);
                    junctionId++;
                }
            }
            finally
            {
                schDoc.SchIterator_Destroy(ref iter);
            }
            iter = schDoc.SchIterator_Create();
            try
            {
                TObjectSet set = new(TObjectId.eWire);
                iter.AddFilter_ObjectSet(set);
                for (ISch_Object obj = iter.FirstSchObject(); obj != null; obj = iter.NextSchObject())
                {
                    var wireObj = (ISch_Wire)obj;
                    var wire = new SchWire(wireObj);
                    wireList.Add(wire);
                }
            }
            finally
            {
                schDoc.SchIterator_Destroy(ref iter);
            }
            // Move zero-length wires to the end of the list
            for (int i = wireList.Count - 1; i >= 0; i--)
            {
                // Walking backwards puts each moved wire behind positions already visited, so
                // every wire is tested once. The moved wires end up in reverse order; for example,
                // [Z1, W, Z2] becomes [W, Z2, Z1].
                var parent = wireList[i];
                if (parent.Vertices.Count == 2 && Utils.PointEqual(parent.Vertices[0], parent.Vertices[1]))
                {
                    wireList.RemoveAt(i);
                    wireList.Add(parent);
                }
            }

            iter = schDoc.SchIterator_Create();
            try
            {
                TObjectSet set = new(TObjectId.eBusEntry);
                iter.AddFilter_ObjectSet(set);
                for (ISch_Object obj = iter.FirstSchObject(); obj != null; obj = iter.NextSchObject())
                {
                    var busEntry = (ISch_BusEntry)obj;
                    // A bus entry becomes a wire from its location to its corner. It is offered
                    // every connection object known so far, buses included, before joining
                    // wireList.
                    var wire = new SchWire(busEntry.GetState_Location(), busEntry.GetState_Corner());
                    foreach (var i in connList)
                    {
                        wire.ConnectedTo(i);
                    }
                    wireList.Add(wire);
                }
            }
            finally
            {
                schDoc.SchIterator_Destroy(ref iter);
            }

            // Create tie dots where wires intercept
            for (int id1 = 0; id1 < wireList.Count; id1++)
            {
                var wire1 = wireList[id1];
                // Every ordered pair is tested, so each crossing can be tested from both sides.
                // wireList.Count is re-read on each pass, so a wire appended below is itself
                // examined later.
                for (int id2 = 0; id2 < wireList.Count; id2++)
                {
                    if (id1 != id2)
                    {
                        var wire2 = wireList[id2];
                        DXP.Point pPoint = null;
                        SchWire pWire = null;
                        // When Interception reports a hit, it also supplies the point and a
                        // further wire, pWire. A new tie dot is made at that point and connected
                        // to all three wires.
                        if (wire1.Interception(wire2, ref pPoint, ref pWire))
                        {
                            var tieDot = new SchTieDot(junctionId, pPoint);
                            tieDotList.Add(tieDot);
                            connList.Add(tieDot);
                            junctionId++;

                            wire1.ConnectedTo(tieDot);
                            wire2.ConnectedTo(tieDot);
                            pWire.ConnectedTo(tieDot);
                            wireList.Add(pWire);
                        }
                    }
                }
            }

            // Create tie dots where more than two wire ends meet
            List<DXP.Point> ptList = [];
            foreach (var wire1 in wireList)
            {
                ptList.Clear();
                ptList.Add(wire1.Vertices[0]);

                foreach (var wire2 in wireList)
                {
                    if (wire1 != wire2)
                    {
                        if (Utils.PointEqual(ptList[0], wire2.Vertices[0]))
                        {
                            ptList.Add(wire2.Vertices[0]);
                        }
                        else if (Utils.PointEqual(ptList[0], wire2.Vertices[wire2.Vertices.Count - 1]))
                        {
                            ptList.Add(wire2.Vertices[wire2.Vertices.Count - 1]);
                        }
                    }
                }

                // ptList holds the end point itself plus one entry per other wire ending there, so
                // more than two entries means at least three wire ends meet. For example, ends of
                // wires A, B and C at P give [P, P, P]. CheckTieDots then stops B and C from
                // adding a second dot at P.
                if (ptList.Count > 2 && !CheckTieDots(ptList[0]))
                {
                    var tieDot = new SchTieDot(junctionId, ptList[0]);
                    tieDotList.Add(tieDot);
                    connList.Add(tieDot);
                    junctionId++;
                }

                ptList.Clear();
                ptList.Add(wire1.Vertices[wire1.Vertices.Count - 1]);
                foreach (var wire2 in wireList)
                {
                    if (wire1 != wire2)
                    {
                        if (Utils.PointEqual(ptList[0], wire2.Vertices[0]))
                        {
                            ptList.Add(wire2.Vertices[0]);
                        }
                        else if (Utils.PointEqual(ptList[0], wire2.Vertices[wire2.Vertices.Count - 1]))
                        {
                            ptList.Add(wire2.Vertices[wire2.Vertices.Count - 1]);
                        }
                    }
                }

                if (ptList.Count > 2 && !CheckTieDots(ptList[0]))
                {
                    var tieDot = new SchTieDot(junctionId, ptList[0]);
                    tieDotList.Add(tieDot);
                    connList.Add(tieDot);
                    junctionId++;
                }
            }

            // Tie dots are matched in a pass of their own before the other connection objects.
            // Each matching wire is recorded in the dot's WireList, which the naming passes below
            // walk.
            foreach (var wire in wireList)
            {
                foreach (var connect in connList)
                {
                    if (connect is SchTieDot && wire.ConnectedTo(connect))
                    {
                        ((SchTieDot)connect).WireList.Add(wire);
                    }
                }
                foreach (var connect in connList)
                {
                    if (connect is not SchTieDot)
                    {
                        wire.ConnectedTo(connect);
                    }
                }
            }

            // A tie dot with more than three wires keeps its first two and moves the rest to a new
            // dot at the same place, linked by a zero-length wire. The new dot is appended to
            // tieDotList, whose Count is re-read, so it is split again if still crowded. For
            // example, 5 wires leave 3 on the original and 4 on the new dot, which then splits
            // into 3 and 3.
            for (int i = 0; i < tieDotList.Count; i++)
            {
                var tieDot = tieDotList[i];
                if (tieDot.WireList.Count > 3)
                {
                    var tieDot2 = new SchTieDot(junctionId, tieDot.Location);
                    tieDotList.Add(tieDot2);
                    junctionId++;
                    // Each moved wire has whichever end pointed at the old dot redirected to the
                    // new one.
                    for (int j = tieDot.WireList.Count - 1; j > 1; j--)
                    {
                        var wire = tieDot.WireList[j];
                        tieDot.WireList.RemoveAt(j);
                        if (wire.EndA == tieDot)
                        {
                            wire.EndA = tieDot2;
                        }
                        else if (wire.EndB == tieDot)
                        {
                            wire.EndB = tieDot2;
                        }
                        tieDot2.WireList.Add(wire);
                    }
                    var wire2 = new SchWire(tieDot.Location, tieDot.Location);
                    wire2.EndA = tieDot;
                    wire2.EndB = tieDot2;
                    tieDot.WireList.Add(wire2);
                    tieDot2.WireList.Add(wire2);
                    wireList.Add(wire2);
                }
            }

            // Wires that meet end to end are merged into wire1 by Concatenate in the direction
            // ConnectedTo returns. The absorbed wire is emptied, so the vertex-count checks skip
            // it from then on.
            for (int i = 0; i < wireList.Count; i++)
            {
                var wire1 = wireList[i];
                if (wire1.Vertices.Count > 0)
                {
                    for (int j = i + 1; j < wireList.Count; j++)
                    {
                        var wire2 = wireList[j];
                        if (wire2.Vertices.Count > 0)
                        {
                            int direction = wire1.ConnectedTo(wire2);
                            if (direction != 0)
                            {
                                // Setting j to i restarts the inner scan at i + 1 after the loop
                                // increment. The merged wire has new ends that may now meet wires
                                // the scan already passed.
                                j = i;
                                wire1.Concatenate(wire2, direction);
                                wire2.Vertices.Clear();
                            }
                        }
                    }
                }
            }

            // Absorbed wires, now without vertices, are removed. Iterating backwards keeps
            // removals from shifting indices not yet visited.
            for (int i = wireList.Count - 1; i >= 0; i--)
            {
                if (wireList[i].Vertices.Count == 0)
                {
                    wireList.RemoveAt(i);
                }
            }

            // Each port or power port at a wire end becomes an extra net label, so its name takes
            // part in the label lookup below.
            foreach (var wire in wireList)
            {
                if (wire.EndA is SchPortObject || wire.EndB is SchPortObject)
                {
                    if (wire.EndA is SchPort) netList.Add(new SchNetLabel((SchPort)wire.EndA));
                    if (wire.EndB is SchPort) netList.Add(new SchNetLabel((SchPort)wire.EndB));
                    if (wire.EndA is SchPowerPort) netList.Add(new SchNetLabel((SchPowerPort)wire.EndA));
                    if (wire.EndB is SchPowerPort) netList.Add(new SchNetLabel((SchPowerPort)wire.EndB));
                }
            }

            // Each wire takes the name of the first net label lying on it, and that label is
            // offered the wire as a nearest-item candidate.
            foreach (var wire in wireList)
            {
                foreach (var net in netList)
                {
                    if (wire.ConnectedTo(net.Location))
                    {
                        wire.ConnectedNetName = net.Name;
                        net.AddClosestPin(wire);
                        break;
                    }
                }
            }

            // A named wire pushes its net name through a tie dot at its end to every wire of that
            // dot. If both ends are tie dots, only EndB is used. A dot that is already processed
            // keeps the name of the first wire that reached it.
            foreach (var wire in wireList)
            {
                if (!string.IsNullOrEmpty(wire.ConnectedNetName))
                {
                    SchTieDot tieDot = null;
                    if (wire.EndA is SchTieDot)
                    {
                        tieDot = (SchTieDot)wire.EndA;
                    }
                    if (wire.EndB is SchTieDot)
                    {
                        tieDot = (SchTieDot)wire.EndB;
                    }
                    if (tieDot != null && !tieDot.IsProcessed)
                    {
                        tieDot.ConnectedNetName = wire.ConnectedNetName;
                        foreach (var wire2 in tieDot.WireList)
                        {
                            wire2.ConnectedNetName = wire.ConnectedNetName;
                        }
                        tieDot.IsProcessed = true;
                    }
                }
            }

            // A wire end on a bus is replaced by a new port carrying the wire's net name and the
            // bus name. The port is added to the bus's items and to connList.
            foreach (var wire in wireList)
            {
                if (wire.EndA is SchBus)
                {
                    var port = new SchPort(portId, wire.Vertices[0], wire.ConnectedNetName, ((SchBus)wire.EndA).Name);
                    ((SchBus)wire.EndA).Items.Add(port);
                    connList.Add(port);
                    wire.EndA = port;
                    portId++;
                }
                if (wire.EndB is SchBus)
                {
                    var port = new SchPort(portId, wire.Vertices[wire.Vertices.Count - 1], wire.ConnectedNetName, ((SchBus)wire.EndB).Name);
                    ((SchBus)wire.EndB).Items.Add(port);
                    connList.Add(port);
                    wire.EndB = port;
                    portId++;
                }
            }
            
            // Copies names across wires that join two tie dots, such as the links from split or
            // duplicate junctions. The loop stops after 10 passes, or earlier once no wire has two
            // unnamed dots. Dots still unnamed afterwards get a generated name below.
            int timeout = 10;
            bool finished = false;
            while (!finished && timeout > 0)
            {
                finished = true;
                timeout--;
                foreach (var wire in wireList)
                {
                    if (wire.EndA is SchTieDot && wire.EndB is SchTieDot)
                    {
                        SchTieDot tieDot2A = (SchTieDot)wire.EndA;
                        SchTieDot tieDot2B = (SchTieDot)wire.EndB;
                        if (tieDot2A.IsProcessed && tieDot2B.IsProcessed == false)
                        {
                            tieDot2B.ConnectedNetName = tieDot2A.ConnectedNetName;
                            tieDot2B.IsProcessed = true;
                        }
                        if (tieDot2A.IsProcessed == false && tieDot2B.IsProcessed)
                        {
                            tieDot2A.ConnectedNetName = tieDot2B.ConnectedNetName;
                            tieDot2A.IsProcessed = true;
                        }
                        if (tieDot2A.IsProcessed == false && tieDot2B.IsProcessed == false)
                        {
                            finished = false;
                        }
                    }
                }
            }

            // Each unnamed tie dot gets a generated name of $$$ plus netId in four digits, shared
            // by all of its wires. For example, netId 7 gives $$$0007.
            foreach (var i in tieDotList)
            {
                if (!i.IsProcessed)
                {
                    i.ConnectedNetName = "$$$" + netId.ToString("D4");
                    foreach (var j in i.WireList)
                    {
                        j.ConnectedNetName = i.ConnectedNetName;
                    }
                    i.IsProcessed = true;
                    netId++;
                }
            }

            // Final reconciliation for each wire. An end's name overrides the wire's, with EndB
            // winning when both ends have one. A wire still unnamed gets a new generated name, and
            // the result is written back to both ends so that the wire and its ends agree.
            foreach (var wire in wireList)
            {
                if (wire.EndA != null && !string.IsNullOrEmpty(wire.EndA.ConnectedNetName))
                {
                    wire.ConnectedNetName = wire.EndA.ConnectedNetName;
                }
                if (wire.EndB != null && !string.IsNullOrEmpty(wire.EndB.ConnectedNetName))
                {
                    wire.ConnectedNetName = wire.EndB.ConnectedNetName;
                }
                if (string.IsNullOrEmpty(wire.ConnectedNetName))
                {
                    wire.ConnectedNetName = "$$$" + netId.ToString("D4");
                    netId++;
                }
                if (wire.EndA != null)
                {
                    wire.EndA.ConnectedNetName = wire.ConnectedNetName;
                }
                if (wire.EndB != null)
                {
                    wire.EndB.ConnectedNetName = wire.ConnectedNetName;
                }
            }

            // Every label is offered every connection object, so AddClosestPin sees all
            // candidates.
            foreach (var net in netList)
            {
                foreach (var con in connList)
                {
                    net.AddClosestPin(con);
                }
            }

            // Pins whose IsConnected is still false produce a warning in Utils.LogFile; the export
            // continues.
            foreach (var con in connList)
            {
                if (con is SchPin && !((SchPin)con).IsConnected)
                {
                    Utils.LogFile.Add("Warning! " + ((SchPin)con).Name + " not connected!");
                }
            }

            // portList is rebuilt from connList, so it holds the bus ports created above as well
            // as the ports from WriteParts.
            foreach (var con in connList)
            {
                if (con is SchPortObject)
                {
                    portList.Add((SchPortObject)con);
                }
            }

            // Sorting fixes the output order of the sections written next. Wires are ordered by
            // Name with a stable LINQ sort, so WriteConnections groups them in a repeatable order.
            portList.Sort(new PortComparer());
            tieDotList.Sort(new TieDotComparer());
            busList.Sort(new BusComparer());
            wireList = wireList.OrderBy(w => w.Name).ToList();
        }

        /// <summary>
        /// Writes *BUSSES* from busList in BusComparer order.
        /// </summary>
        private void WriteBusses()
        {
            stringBuilder.AppendLine("");
            stringBuilder.AppendLine("*BUSSES*");
            stringBuilder.AppendLine("");
            foreach (var bus in busList)
            {
                bus.Write(stringBuilder, 0, 0);
            }
        }

        /// <summary>
        /// Writes *OFFPAGE REFS* from portList. A port is written only when it has a wire with both
        /// ends set.
        /// </summary>
        private void WritePorts()
        {
            stringBuilder.AppendLine("");
            stringBuilder.AppendLine("*OFFPAGE REFS*");
            stringBuilder.AppendLine("");
            foreach (var port in portList)
            {
                if (port.Wire != null && port.Wire.EndA != null && port.Wire.EndB != null)
                {
                    port.Write(stringBuilder, 0, 0);
                }
            }
        }

        /// <summary>
        /// Writes *TIEDOTS* in TieDotComparer order, including tie dots created during connectivity
        /// building.
        /// </summary>
        private void WriteTieDots()
        {
            stringBuilder.AppendLine("");
            stringBuilder.AppendLine("*TIEDOTS*");
            stringBuilder.AppendLine("");
            foreach (var tie in tieDotList)
            {
                tie.Write(stringBuilder, 0, 0);
            }
        }

        /// <summary>
        /// Writes *CONNECTION* as one *SIGNAL* block per net name, in order of first appearance in
        /// wireList. Only wires with both ends set are included, and their ends determine the
        /// signal's flag bits. A net name with no such wire writes nothing and has its labels
        /// removed from netList, so WriteNetLabels must run after this method.
        /// </summary>
        private void WriteConnections()
        {
            stringBuilder.AppendLine("");
            stringBuilder.AppendLine("*CONNECTION*");
            stringBuilder.AppendLine("");

            var connectionList = new List<Tuple<string, BitHolder, List<SchWire>>>();
            foreach (var wire in wireList)
            {
                Tuple<string, BitHolder, List<SchWire>> connection;
                // The first wire with a given net name creates its group, and later wires with
                // that name join it.
                if (connectionList.Any(c => c.Item1.Equals(wire.ConnectedNetName)))
                {
                    connection = connectionList.Find(c => c.Item1.Equals(wire.ConnectedNetName));
                }
                else
                {
                    connection = new Tuple<string, BitHolder, List<SchWire>>(wire.ConnectedNetName, new BitHolder(), new List<SchWire>());
                    connectionList.Add(connection);
                }
                if (wire.EndA != null && wire.EndB != null)
                {
                    // Flag bits are ORed per signal: 0x40 for generated $$$ names, 0x01 for names
                    // starting with @@B, and 0x02 when either end is a power-type pin or a power
                    // port. For example, a generated net that reaches a power pin gets 0x42.
                    if (wire.ConnectedNetName.StartsWith("$$$"))
                    {
                        connection.Item2.Data |= 0x40;
                    }
                    if (wire.ConnectedNetName.StartsWith("@@B"))
                    {
                        connection.Item2.Data |= 0x01;
                    }
                    if (wire.EndA is SchPin)
                    {
                        if (((SchPin)wire.EndA).ElectricalType == TPinElectrical.eElectricPower)
                        {
                            connection.Item2.Data |= 0x02;
                        }
                    }
                    else if (wire.EndA is SchPowerPort)
                    {
                        connection.Item2.Data |= 0x02;
                    }
                    if (wire.EndB is SchPin)
                    {
                        if (((SchPin)wire.EndB).ElectricalType == TPinElectrical.eElectricPower)
                        {
                            connection.Item2.Data |= 0x02;
                        }
                    }
                    else if (wire.EndB is SchPowerPort)
                    {
                        connection.Item2.Data |= 0x02;
                    }
                    connection.Item3.Add(wire);
                }
            }

            foreach (var connect in connectionList)
            {
                if (connect.Item3.Count > 0)
                {
                    stringBuilder.AppendLine(string.Format("*SIGNAL* {0} {1} {2}", connect.Item1, connect.Item2.Data, 0));
                    foreach (var wire in connect.Item3)
                    {
                        if (wire.EndA != null && wire.EndB != null)
                        {
                            wire.Write(stringBuilder, 0, 0);
                        }
                    }
                }
                else
                {
                    // Every label with this name is removed, looping until none remains, so
                    // *NETNAMES* never lists a net without a written signal.
                    while (netList.Any(c => c.Name.Equals(connect.Item1)))
                    {
                        var net = netList.Find(c => c.Name.Equals(connect.Item1));
                        netList.Remove(net);
                    }
                }
            }
        }

        /// <summary>
        /// Writes *NETNAMES*; labels without an ItemLoc are skipped.
        /// </summary>
        private void WriteNetLabels()
        {
            stringBuilder.AppendLine("");
            stringBuilder.AppendLine("*NETNAMES*");
            stringBuilder.AppendLine("");
            foreach (var net in netList)
            {
                if (net.ItemLoc != null)
                {
                    int mirror = 0;
                    int rotation = 0;
                    // Orientation is reduced to 0 for 0 or 180 and to 90 for 90 or 270; mirror is
                    // always written as 0.
                    switch (net.Orientation())
                    {
                        case TRotationBy90.eRotate0:
                        case TRotationBy90.eRotate180:
                            rotation = 0;
                            break;
                        case TRotationBy90.eRotate90:
                        case TRotationBy90.eRotate270:
                            rotation = 90;
                            break;
                    }
                    DXP.Point ptLoc = net.Location;
                    // The label position is written relative to its item location. For example, a
                    // label at (2000, 500) with its item at (1800, 500) gives an offset of (200,
                    // 0) before CoordToMil.
                    stringBuilder.AppendLine(string.Format(
                        "{0} {1} {2} {3} {4} {5} {6} {7} {8} {9} {10}",
                        net.Name, net.ItemName, Utils.CoordToMil(ptLoc.X - net.ItemLoc.X), 
                        Utils.CoordToMil(ptLoc.Y - net.ItemLoc.Y), rotation, mirror, 
                        0, 0, 0, 0, 0));
                }
            }
        }

        /// <summary>
        /// Writes one *SHT* block for a sheet. When count is 1, the sheet is numbered 1 with no
        /// parent and a progress bar is shown. Otherwise the sheet's Index and its owner's index
        /// and name are used. The section writers run in a fixed order because later ones consume
        /// lists built by earlier ones.
        /// </summary>
        public void WriteSheet(Sheet sheet, int count)
        {
            if (count == 1)
            {
                // The 12 steps match the twelve PercentUpdate calls below: one after the reset and
                // one after each of the eleven section writers.
                DXP.Utils.PercentInit("Export sheet to PADS Logic", 12);
            }

            try
            {
                // Per-sheet state is cleared, including the static SchWire.WireCnt. portId,
                // junctionId and netId are not reset, so their ids and the generated net names
                // continue from the previous sheet.
                busId = 0;
                tieDotList.Clear();
                connList.Clear();
                wireList.Clear();
                netList.Clear();
                busList.Clear();
                portList.Clear();
                SchWire.WireCnt = 0;

                if (count == 1)
                {
                    DXP.Utils.PercentUpdate();
                }

                // The defaults -1 and $$$NONE are written when count is not above 1 or the sheet
                // has no owner.
                int parent = -1;
                string parentName = "$$$NONE";
                // The sheet name is the document file name without folder or extension, converted
                // by ToPadsName and uppercased; the parent name is built the same way.
                string sheetName = Path.GetFileNameWithoutExtension(sheet.SchDoc.GetState_DocumentName()).ToPadsName().ToUpper();
                if (count > 1)
                {
                    currentSheetIndex = sheet.Index;
                    if (sheet.Owner != null)
                    {
                        parent = sheet.Owner.Index;
                        parentName = Path.GetFileNameWithoutExtension(sheet.Owner.SchDoc.GetState_DocumentName()).ToPadsName().ToUpper();
                    }
                }
                else
                {
                    currentSheetIndex = 1;
                }

                stringBuilder.AppendLine(string.Format("*SHT* {0} {1} {2} {3}",
                  currentSheetIndex, sheetName, parent, parentName));

                stringBuilder.AppendLine("");
                stringBuilder.AppendLine("*CAE*");
                stringBuilder.AppendLine("SCALE 1.0");
                stringBuilder.AppendLine("WINDOWCENTER 0,0");

                ISch_Document schDoc = sheet.SchDoc;

                // WriteParts seeds connList and wireList, so it must precede
                // InitConnectionObjects, whose results the writers after it print.
                // WriteConnections also prunes netList, so it must precede WriteNetLabels.
                WriteTexts(schDoc);
                if (count == 1)
                {
                    DXP.Utils.PercentUpdate();
                }
                WriteLines(schDoc);
                if (count == 1)
                {
                    DXP.Utils.PercentUpdate();
                }
                WriteSymbols(schDoc);
                if (count == 1)
                {
                    DXP.Utils.PercentUpdate();
                }
                WritePartTypes();
                if (count == 1)
                {
                    DXP.Utils.PercentUpdate();
                }
                WriteParts(schDoc);
                if (count == 1)
                {
                    DXP.Utils.PercentUpdate();
                }
                InitConnectionObjects(schDoc);
                if (count == 1)
                {
                    DXP.Utils.PercentUpdate();
                }
                WriteBusses();
                if (count == 1)
                {
                    DXP.Utils.PercentUpdate();
                }
                WritePorts();
                if (count == 1)
                {
                    DXP.Utils.PercentUpdate();
                }
                WriteTieDots();
                if (count == 1)
                {
                    DXP.Utils.PercentUpdate();
                }
                WriteConnections();
                if (count == 1)
                {
                    DXP.Utils.PercentUpdate();
                }
                WriteNetLabels();
                if (count == 1)
                {
                    DXP.Utils.PercentUpdate();
                }

                stringBuilder.AppendLine("");
                stringBuilder.AppendLine("");
            }
            finally
            {
                // The progress bar is closed in finally so that a sheet that throws does not leave
                // it open.
                if (count == 1)
                {
                    DXP.Utils.PercentFinish();
                }
            }
        }

    }
}
