using SCH;

namespace Pads.Logic.Exporter
{
    partial class SchGate
    {
        /// <summary>
        /// Fills the pins, drawings and texts of gate PartId from SchComp: its objects of that part or of
        /// every part (0), pins numbered from 1 in iterator order. The entries of a sheet symbol (PartId -1)
        /// become its pins.
        /// </summary>
        public void Initialize()
        {
            ISch_Iterator iterator = SchComp.SchIterator_Create();
            try
            {
                // Drawing kinds are taken together with pins, sheet entries and labels; labels
                // become texts.
                iterator.AddFilter_ObjectSet(new([.. SchGraphicObject.Kinds, TObjectId.ePin, TObjectId.eSheetEntry, TObjectId.eLabel]));
                iterator.SetState_IterationDepth(TIterationDepth.eIterateFirstLevel);
                int index = 1;
                for (ISch_Object obj = iterator.FirstSchObject(); obj != null; obj = iterator.NextSchObject())
                {
                    // Sheet entries are taken before the owner check, so they are kept whatever
                    // part they claim.
                    if (obj is ISch_SheetEntry entry)
                    {
                        Pins.Add(new SchPin(PartName, entry, index++, "PIN"));
                        continue;
                    }
                    int owner = ((ISch_GraphicalObject)obj).GetState_OwnerPartId();
                    // Owner 0 means every part. Part 2 of U1 keeps pins 5, 6 and 7 and skips gate
                    // 1's pins 3, 2 and 1.
                    if (owner != PartId && owner != 0)
                    {
                        continue;
                    }
                    if (obj is ISch_Pin pin)
                    {
                        // Only kept pins advance index, so gate 2's pins 5, 6 and 7 are numbered
                        // 1, 2 and 3.
                        Pins.Add(new SchPin(PartName, pin, index++));
                    }
                    else if (obj is ISch_Label label)
                    {
                        var text = new SchText(label, fontManager);
                        // A label whose Caption is null gives no text.
                        if (text.Caption != null)
                        {
                            Texts.Add(text);
                        }
                    }
                    else
                    {
                        Graphics.Add(SchGraphicObject.Create(obj));
                    }
                }
            }
            finally
            {
                SchComp.SchIterator_Destroy(ref iterator);
            }
        }
    }
}
