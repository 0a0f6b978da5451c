/*
 * Writes two sections of one sheet into the shared stringBuilder: *LINES* for the sheet's own
 * drawing objects, then *CAEDECAL* for its symbols. WriteLines gives each object a numbered
 * drawing item whose origin is the object's location, and the object writes its own geometry
 * against that origin. WriteSymbols rebuilds the compList field, grouping ports, power objects and
 * components through AddSymbol and adding one item for each sheet symbol, then writes each item's
 * decal. Each item holds a kind, a name, a decal, a part type and the objects that use them, and
 * compList stays filled after the call.
 */
using System;
using System.Collections.Generic;
using SCH;

namespace Pads.Logic.Exporter
{
    partial class LogicWriter
    {
        /// <summary>
        /// The *LINES* section: one drawing item for each drawing object of the sheet itself,
        /// its piece relative to the item's origin.
        /// </summary>
        private void WriteLines(ISch_Document schDoc)
        {
            stringBuilder.AppendLine("");
            stringBuilder.AppendLine("*LINES*");
            stringBuilder.AppendLine("");
            // The finally block destroys the iterator even when a piece throws while writing.
            ISch_Iterator iterator = schDoc.SchIterator_Create();
            try
            {
                iterator.AddFilter_ObjectSet(new(SchGraphicObject.Kinds));
                // With first-level iteration, the pins and drawings inside components and sheet
                // symbols are not reached here.
                iterator.SetState_IterationDepth(TIterationDepth.eIterateFirstLevel);
                // Items are named in iterator order: $$DRW00000, $$DRW00001, and so on.
                int index = 0;
                for (ISch_Object obj = iterator.FirstSchObject(); obj != null; obj = iterator.NextSchObject())
                {
                    SchGraphicObject piece = SchGraphicObject.Create(obj);
                    DXP.Point origin = piece.Location();
                    stringBuilder.AppendLine(string.Format("{0,-16} LINES {1,-6} {2,-6} {3} {4}",
                        "$$DRW" + index.ToString("D5"), origin.X.CoordToMil(), origin.Y.CoordToMil(), 1, 0));
                    piece.Write(stringBuilder, origin.X, origin.Y);
                    stringBuilder.AppendLine("");
                    index++;
                }
            }
            finally
            {
                schDoc.SchIterator_Destroy(ref iterator);
            }
        }

        /// <summary>
        /// Makes compList anew for the sheet, one item a part type: ports and power objects each share
        /// one, components one for each library name, every sheet symbol its own. Then the *CAEDECAL* section.
        /// </summary>
        private void WriteSymbols(ISch_Document schDoc)
        {
            // Clearing compList first keeps the previous sheet's items out of this sheet's decals.
            compList = [];
            ISch_Iterator iterator = schDoc.SchIterator_Create();
            try
            {
                iterator.AddFilter_ObjectSet(new(TObjectId.ePort, TObjectId.ePowerObject, TObjectId.eSchComponent, TObjectId.eSheetSymbol));
                iterator.SetState_IterationDepth(TIterationDepth.eIterateFirstLevel);
                for (ISch_Object obj = iterator.FirstSchObject(); obj != null; obj = iterator.NextSchObject())
                {
                    switch (obj)
                    {
                        case ISch_Port port:
                            // The lambda runs only when no item yet has this kind and name, so the
                            // shared port decal is built from the first port met.
                            AddSymbol(1, SPortName, port, () => (new SchPortDecal(port), new SchPartType(PartTypeID.ptOffPagePort)));
                            break;
                        case ISch_PowerObject power:
                            AddSymbol(2, SPowerName, power, () => (new SchPowerPortDecal(power), new SchPartType(PartTypeID.ptOffPagePort)));
                            break;
                        case ISch_Component comp:
                            // Components are grouped by library reference, so both parts of U1 in
                            // the example, each an LM358, fall into one item holding both objects.
                            AddSymbol(3, Utils.ComponentLibraryName(comp), comp, () =>
                            {
                                var decal = new SchComponentDecal(comp, fontManager, schDoc);
                                // The part type takes its name, type code and gates from the
                                // decal, so its GATE blocks follow that decal's gates.
                                return (decal, new SchComponentPartType(decal.Name(), decal.TypeCode(), PartTypeID.ptNormal, decal.Gates));
                            });
                            break;
                        case ISch_SheetSymbol symb:
                            // Sheet symbols skip AddSymbol, so each one gets its own item even
                            // though all share the name SSheetSymb. The decal also serves as the
                            // part type's single gate.
                            var symbDecal = new SchSheetSymbDecal(symb, fontManager);
                            compList.Add(new(4, SSheetSymb, symbDecal,
                                new SchComponentPartType(symbDecal.Name().ToUpper(), "UND", PartTypeID.ptSheetSymbol, [symbDecal]),
                                [symb]));
                            break;
                    }
                }
            }
            finally
            {
                schDoc.SchIterator_Destroy(ref iterator);
            }

            stringBuilder.AppendLine("");
            stringBuilder.AppendLine("*CAEDECAL* ITEMS");
            stringBuilder.AppendLine("");
            // Decals are written in the order their items were first created.
            foreach (var item in compList)
            {
                item.Item3.Write(stringBuilder);
            }
        }

        /// <summary>
        /// Looks up an item by both kind and name, so a port and a component with the same name
        /// stay apart. The first object of a pair creates the item and every object is appended to
        /// it. For example, three ports call create once and end in one item holding three objects.
        /// </summary>
        private void AddSymbol(int kind, string name, ISch_BasicContainer obj, Func<(SchCompDecal, SchPartType)> create)
        {
            var item = compList.Find(c => c.Item1 == kind && c.Item2 == name);
            if (item == null)
            {
                var (decal, partType) = create();
                item = new(kind, name, decal, partType, []);
                compList.Add(item);
            }
            item.Item5.Add(obj);
        }
    }
}
