/*
 * Builds the text blocks that describe schematic symbols as decals for the export, with each
 * symbol's gates, labels, graphics and pins written into a StringBuilder. SchGate holds one part's
 * pieces, and its Write emits a header, two font lines, the two attribute labels, and then the
 * graphics, texts and pins, all placed against the gate location. SchComponentDecal makes one
 * SchGate per part of a component. While the gates read the component, it temporarily un-mirrors
 * and un-rotates the component in the document, and afterwards it restores the original view.
 * SchSheetSymbDecal reuses SchGate to draw a sheet symbol as a single rectangle, with labels taken
 * from the sheet's file name and sheet name.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DXP;
using SCH;
using static Pads.Logic.Exporter.Utils;
using static SCH.ISch_ComponentHelper;
using static SCH.ISch_GraphicalObjectHelper;
using static SCH.ISch_LabelHelper;
using static SCH.ISch_SheetSymbolHelper;

namespace Pads.Logic.Exporter
{
    /// <summary>
    /// Common base for the exported symbol kinds; each subclass appends its own block to the shared
    /// builder.
    /// </summary>
    abstract class SchCompDecal
    {
        public abstract void Write(StringBuilder sb);
    }

    partial class SchGate: SchCompDecal
    {
        private readonly ISch_FontManager fontManager;
        public Point Location { get; set; }
        public SchParam Designator { get; set; }
        public SchParam Comment { get; set; }

        public readonly List<SchText> Texts;
        public readonly List<SchGraphicObject> Graphics;
        public readonly List<SchPin> Pins;

        public string GateName { get; set; }
        public int PinVisibility { get; set; }
        public int PinDHeight { get; set; }
        public int PinNHeight { get; set; }
        public string PartName { get; set; }
        public int PartId { get; set; }
        public ISch_BasicContainer SchComp { get; set; }


        /// <summary>
        /// Header line: the gate name padded to 16 columns, the location in mils, the pin height
        /// fields with fixed values between them, and then the counts of graphics, texts and pins.
        /// These counts match what WriteGraphics, WriteTexts and WritePins emit later in the same
        /// Write call.
        /// </summary>
        private void WriteDecalHeader(StringBuilder sb)
        {
            Point l = new(Location);
            sb.AppendLine(
                string.Format("{0,-16} {1,-6} {2,-6} {3} {4} {5} {6} {7} {8} {9} {10} {11} {12}",
                GateName,
                Utils.CoordToMil(l.X),
                Utils.CoordToMil(l.Y),
                PinDHeight,
                10,
                PinNHeight,
                10,
                2,
                Graphics.Count,
                Texts.Count,
                Pins.Count,
                PinVisibility,
                0));
            string font;
            // Both font lines reuse the first pin's font. A gate with no pins falls back to the
            // literal default name, which is also what SchFontInfo returns for font ids of 1 or
            // less.
            if (Pins.Count > 0)
            {
                font = $"\"{new SchFontInfo(fontManager, Pins[0].FontId).GetText()}\"";
            }
            else
            {
                font = "\"Default Font\"";
            }

            //
            // Title-block font?
            //
            sb.AppendLine(font);

            //
            // Default font
            //
            sb.AppendLine(font);
        }

        /// <summary>
        /// Writes one attribute label as two lines: a position line, then the label name. Offsets
        /// are taken against pt, so a parameter at (1200, 800) with pt at (1000, 500) is written at
        /// (200, 300) before conversion to mils.
        /// </summary>
        private void WriteParam(StringBuilder sb, string name, Point pt, SchParam param)
        {
            int rot = 0;
            int just = 0;
            // GetTextParams fills rot and just through ref, based on the parameter's orientation
            // and justification.
            Utils.GetTextParams(param.Rotation, param.Justification, ref rot, ref just);
            //
            // Text location must be relative to the component location.
            //
            Point l = new(param.Location);
            l.X -= pt.X;
            l.Y -= pt.Y;
            //
            // Stroke font height/width must be calculated and
            // bounding rectangle should be relative to the
            // component location.
            //
            CoordRect rc = new(param.Rect);
            rc.Left -= pt.X;
            rc.Right -= pt.X;
            rc.Top -= pt.Y;
            rc.Bottom -= pt.Y;

            // Height is Top minus Bottom and width is Right minus Left of the shifted rectangle.
            // Both edges move by the same offset, so the shift does not change either size.
            sb.AppendLine
                (string.Format("{0} {1} {2} {3} {4} {5} \"{6}\"",
                    Utils.CoordToMil(l.X),
                    Utils.CoordToMil(l.Y),
                    rot,
                    just,
                    Utils.CoordToMil(rc.Top - rc.Bottom),
                    Utils.CoordToMil(rc.Right - rc.Left),
                    new SchFontInfo(fontManager, param.FontId).GetText()));
            sb.AppendLine($"{name}");
        }

        /// <summary>
        /// The designator is always written first as REF-DES and the comment second as PART-TYPE.
        /// Both properties must be non-null before Write is called.
        /// </summary>
        private void WriteAttribLabels(StringBuilder sb)
        {
            WriteParam(sb, "REF-DES", Location, Designator);
            WriteParam(sb, "PART-TYPE", Location, Comment);
        }

        /// <summary>
        /// Graphics, texts and pins each receive the gate location as dx and dy, so they write
        /// against the same origin as the labels.
        /// </summary>
        private void WriteGraphics(StringBuilder sb)
        {
            Point pt = new(Location);
            foreach (SchGraphicObject g in Graphics) { g.Write(sb, pt.X, pt.Y); }
        }

        private void WriteTexts(StringBuilder sb)
        {
            Point pt = new(Location);
            foreach (SchText t in Texts) { t.Write(sb, pt.X, pt.Y); }
        }

        private void WritePins(StringBuilder sb)
        {
            Point pt = new(Location);
            foreach (SchPin p in Pins) { p.Write(sb, pt.X, pt.Y); }
        }

        /// <summary>
        /// Section order follows the decal layout: header, labels, graphics, texts, pins, closed by
        /// an empty line.
        /// </summary>
        public override void Write(StringBuilder sb)
        {
            WriteDecalHeader(sb);
            WriteAttribLabels(sb);
            WriteGraphics(sb);
            WriteTexts(sb);
            WritePins(sb);
            sb.AppendLine(string.Empty);
        }

        /// <summary>
        /// Font-only constructor, used by SchSheetSymbDecal. Location, Designator, Comment and the
        /// name fields stay unset until the caller assigns them. Defaults are pin heights of 100
        /// and pin visibility of 3.
        /// </summary>
        public SchGate(ISch_FontManager fontManager)
        {
            this.fontManager = fontManager;
            Graphics = [];
            Pins = [];
            Texts = [];
            PinDHeight = 100;
            PinNHeight = 100;
            PinVisibility = 3;
        }

        /// <summary>
        /// Builds the gate for part partId of schComponent, capturing its location, designator and
        /// comment parameters. All gates of a multi-part component share the same component object
        /// and differ only in PartId. PartName is the designator's display string.
        /// </summary>
        public SchGate(int partId, ISch_Component schComponent, ISch_FontManager fontManager)
        {
            this.fontManager = fontManager;
            Location = GetState_Location(schComponent);
            Graphics = [];
            Pins = [];
            Texts = [];
            Designator = new SchParam(GetState_SchDesignator(schComponent));
            Comment = new SchParam(GetState_SchComment(schComponent));
            PinDHeight = 100;
            PinNHeight = 100;
            PinVisibility = 3;
            PartName = GetState_SchDesignator(schComponent).GetState_DisplayString();
            PartId = partId;
            SchComp = schComponent;
        }
    }

    /// <summary>
    /// Decal for a whole schematic component, holding one SchGate per part.
    /// </summary>
    class SchComponentDecal: SchCompDecal
    {
        public readonly ISch_Component SchComp;
        public readonly List<SchGate> Gates;
        /// <summary>
        /// Each gate already ends with an empty line, so this adds a second one between gates.
        /// </summary>
        public override void Write(StringBuilder sb)
        {
            for (int i = 0; i < Gates.Count; i++)
            {
                Gates[i].Write(sb);
                sb.AppendLine(string.Empty);
            }
        }

        public string Name()
        {
            return (Utils.ComponentLibraryName(SchComp));
        }

        /// <summary>
        /// Derives a type code from the letters of the designator, padded with 'x' to at least
        /// three characters. For example "R12" gives "Rxx", "U1A" gives "UAx", and "LED4" gives
        /// "LED" because longer codes are not cut. A null result from ToPadsName gives "UNK".
        /// </summary>
        public string TypeCode()
        {
            string tc;
            string refdes = Utils.ToPadsName(GetState_SchDesignator(SchComp).GetState_Text());
            if(refdes != null)
            {
                tc = new string(Array.FindAll(refdes.ToCharArray(), char.IsLetter));
                for(int j=tc.Length; j<3;j++)
                {
                    tc += "x";
                }

            }
            else
            {
                tc = "UNK";
            }
            return tc;
        }

        /// <summary>
        /// Mirror and rotation state are read before any change, so the finally block can undo
        /// exactly what was applied.
        /// </summary>
        public SchComponentDecal(ISch_Component schComp, ISch_FontManager fontManager, ISch_Document schDoc)
        {
            SchComp = schComp;
            Gates = [];
            String decalName = Name();
            
            bool mirrorState = SchComp.GetState_IsMirrored();
            TRotationBy90 rotationState = GetState_Orientation(SchComp);

            // The try/finally puts the component and document view back even if building a gate
            // throws.
            try
            {
                //Mirror and maybe rotate the component view to get correct pin locations
                if (mirrorState)
                {
                    SchComp.Mirror(GetState_Location(SchComp));
                }
                if (rotationState != TRotationBy90.eRotate0)
                {
                    // Rotates by 4 minus the orientation's integer value, read as a count of
                    // quarter turns, which completes a full turn and leaves the component at zero
                    // rotation. For example, a value of 1 is undone by 3 further quarter turns.
                    RotateBy90(
                        schComp,
                        GetState_Location(SchComp),
                        (TRotationBy90)(4 - (int)rotationState));
                }
                // Sizes and display are refreshed so the geometry read by the gates reflects the
                // temporary orientation.
                SchComp.SetState_xSizeySize();
                schDoc.SetState_xSizeySize();
                schDoc.UpdateDisplayForCurrentSheet();
                schDoc.GraphicallyInvalidate();

                // Parts are numbered from 1, and the count used excludes part 0.
                for (int i = 1; i <= SchComp.GetState_PartCountNoPart0(); i++)
                {

                    SchGate gate = new(i, schComp, fontManager);
                    gate.Initialize();
                    // Multi-part components get a two-digit suffix per gate, such as "NAME_01" and
                    // "NAME_02"; a single part keeps the plain decal name.
                    if(SchComp.GetState_PartCountNoPart0() > 1)
                    {
                        gate.GateName = $"{decalName}_{i:D2}";
                    }
                    else
                    {
                        gate.GateName = $"{decalName}";
                    }
                    Gates.Add(gate);

                }
            }
            finally
            {
                //Restore component view
                if (rotationState != TRotationBy90.eRotate0)
                {
                    // Undoes the changes in reverse order: it first rotates back by the original
                    // orientation, then mirrors again, reversing the mirror-then-rotate done
                    // above.
                    RotateBy90(
                        schComp,
                        GetState_Location(SchComp),
                        rotationState);
                }

                if (mirrorState)
                {
                    SchComp.Mirror(GetState_Location(SchComp));
                }
                // Refreshed again so the document matches the restored orientation.
                SchComp.SetState_xSizeySize();
                schDoc.SetState_xSizeySize();
                schDoc.UpdateDisplayForCurrentSheet();
                schDoc.GraphicallyInvalidate();
            }
        }
    }

    class SchPortDecal : SchCompDecal
    {
        private readonly ISch_Port schPort;
        public override void Write(StringBuilder sb)
        {
            return;
        }

        public virtual string Name()
        {
            // The port name is its text converted by ToPadsName.
            return (Utils.ToPadsName(schPort.GetState_Text()));
        }

        public SchPortDecal(ISch_Port port)
        {
            schPort = port;
        }
    }

    class SchPowerPortDecal : SchCompDecal
    {
        private readonly ISch_PowerObject schPowerPort;

        public override void Write(StringBuilder sb)
        {
            return;
        }

        public string Name()
        {
            // The power port name is its text converted by ToPadsName.
            return (Utils.ToPadsName(schPowerPort.GetState_Text()));
        }

        public SchPowerPortDecal(ISch_PowerObject powerPort)
        {
            schPowerPort = powerPort;
        }
    }

    /// <summary>
    /// A sheet symbol exported as a gate, made of one rectangle graphic and two labels, with no
    /// component parts behind it.
    /// </summary>
    class SchSheetSymbDecal: SchGate
    {
        private readonly SchRect rect;

        /// <summary>
        /// Returns "$$" followed by the designator value, so a value of "power" gives "$$power".
        /// The constructor sets Designator before calling this.
        /// </summary>
        public string Name()
        {
            return $"$${Designator.Value}";
        }
        public SchSheetSymbDecal(ISch_SheetSymbol schSheetSymb, ISch_FontManager fontManager)
        :base(fontManager)
        {
            SchComp = schSheetSymb;
            Location = GetState_Location(schSheetSymb);
            // The bounding rectangle is the only graphic, so the header reports a graphics count
            // of 1.
            rect = new SchRect(BoundingRectangle(schSheetSymb));
            Graphics.Add(rect);
            // A pin visibility of 112 replaces the default of 3 set by the base constructor.
            PinVisibility = 112;

            // The designator text is the sheet file name without folder or extension (for example,
            // "sub.SchDoc" gives "sub"), placed at the rectangle's Location2 corner. Its font id
            // is 1, which SchFontInfo reports as the default font.
            Designator = new
                        SchParam(
                            "REF_DES",
                            Utils.ToPadsName(
                                System.IO.Path.GetFileNameWithoutExtension(
                                        GetState_SchSheetFileName(schSheetSymb)
                                            .GetState_DisplayString())),
                            new Point(BoundingRectangle(schSheetSymb).Location2),
                            1,
                            BoundingRectangle(schSheetSymb));
            
            // The comment label shows the sheet name at the rectangle's Location1 corner, also
            // using font id 1.
            Comment = new
                        SchParam(
                            "REF_DES",
                            Utils.ToPadsName(
                                GetState_SchSheetName(schSheetSymb).GetState_DisplayString()),
                            new Point(BoundingRectangle(schSheetSymb).Location1),
                            1,
                            BoundingRectangle(schSheetSymb));

            // PartId is -1 rather than a part number from 1 up. Initialize is called only after
            // every field has been assigned.
            PartName = Designator.Value;
            PartId = -1;
            GateName = Name();
            Initialize();
        }
    }
}
