/*
 * Represents one schematic document in the export, holding its 1-based index, an optional owner
 * sheet and an Export flag that starts true. The constructor walks the document with an iterator
 * filtered to sheet symbols and records each symbol's text and sheet file name. The iterator is
 * destroyed in a finally even if reading fails. TryToAddSheet makes this sheet the owner of
 * another sheet when one of its symbols names that sheet's document.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using SCH;

namespace Pads.Logic.Exporter
{
    public class Sheet
    {
        readonly public List<Tuple<string /*sheet name*/, string /*sheet file*/>> SheetSymbols;

        public int Index { get; set; }
        public ISch_Document SchDoc { get; set; }
        public Sheet Owner { get; set; }
        public bool Export { get; set; }

        public Sheet(int index, ISch_Document schDoc)
        {
            Index = index;
            SchDoc = schDoc;
            Owner = null;
            Export = true;
            SheetSymbols = new List<Tuple<string, string>>();
            var iterator = SchDoc.SchIterator_Create();
            try
            {
                var objectSet = new SCH.TObjectSet(new SCH.TObjectId[] { SCH.TObjectId.eSheetSymbol });
                iterator.AddFilter_ObjectSet(objectSet);
                var sheetSymbol = (ISch_SheetSymbol)iterator.FirstSchObject();
                while (sheetSymbol != null)
                {
                    SheetSymbols.Add(
                        new Tuple<string, string>(sheetSymbol.GetState_Text().ToPadsName(),
                        sheetSymbol.GetState_SchSheetFileName().GetState_DisplayString()));
                    sheetSymbol = (ISch_SheetSymbol)iterator.NextSchObject();
                }
            }
            finally
            {
                schDoc.SchIterator_Destroy(ref iterator);
            }
        }

        //Add hierarchical sheet to current
        public void TryToAddSheet(Sheet sheet)
        {
            //Find sheet symbols with owner sheet file name
            if (SheetSymbols.Any((symb) => { return sheet.SchDoc.GetState_DocumentName().Equals(symb.Item2); }))
            {
                // Only the other sheet's Owner changes; this sheet keeps no list of its children.
                sheet.Owner = this;
            }
        }
    }
}
