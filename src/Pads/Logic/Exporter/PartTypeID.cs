/*
 * Maps four part kinds to fixed integer codes.
 */
namespace Pads.Logic.Exporter
{
    enum PartTypeID: int
  {
    ptNormal = 0,
    ptConnector = 1,
    ptOffPagePort = 2,
    /// <summary>
    /// The codes skip from 2 to 16, so casting an integer in between gives an unnamed enum value.
    /// </summary>
    ptSheetSymbol = 16,
  }
}
