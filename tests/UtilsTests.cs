/*
 * Checks the helper conversions the exporter applies: names made fit for the file and bus names,
 * rounding from internal units to mils, point-on-segment geometry, the codes for text rotation and
 * justification and for part rotation and mirroring, pin names and the choice of pin decal.
 */
using DXP;
using SCH;
using Xunit;

namespace Pads.Logic.Exporter.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void PadsNamesReplaceBlanksQuotesCommasAndNonAscii()
        {
            // A blank, double quote, comma, tab and the non-ASCII µ each become an underscore.
            Assert.Equal("RES_10K_a_b_x_", "RES 10K\"a,b\tx\u00b5".ToPadsName());
            // Brackets, dots, plus, tilde, slash, dollar and hash pass through unchanged.
            Assert.Equal("D[0..7]+~/$#", "D[0..7]+~/$#".ToPadsName());
            Assert.Null(((string)null).ToPadsName());
            // A bus range written with ".." is turned into one with ":".
            Assert.Equal("D[0:7]", "D[0..7]".ToBusName());
        }

        [Fact]
        public void CoordinatesRoundToMils()
        {
            // Units are ten-thousandths of a mil: 1234567 is 123.4567 mils and gives 123.
            Assert.Equal(123, 1234567.CoordToMil());
            Assert.Equal(-500, (-5000000).CoordToMil());
            // 6000 is 0.6 mil and gives 1, so values are rounded rather than cut off.
            Assert.Equal(1, 6000.CoordToMil());
        }

        [Fact]
        public void PointOnLineHoldsOnTheSegmentWithItsEnds()
        {
            // Both ends count as on the segment; a point past the end or beside the line does not.
            Assert.True(Utils.PointOnLine(0, 0, 0, 0, 10, 0));
            Assert.True(Utils.PointOnLine(10, 0, 0, 0, 10, 0));
            Assert.True(Utils.PointOnLine(5, 5, 0, 0, 10, 10));
            Assert.False(Utils.PointOnLine(11, 0, 0, 0, 10, 0));
            Assert.False(Utils.PointOnLine(5, 1, 0, 0, 10, 0));
            Assert.True(Utils.PointEqual(new Point(3, 4), new Point(3, 4)));
            Assert.False(Utils.PointEqual(new Point(3, 4), new Point(4, 3)));
            // The distance from (0, 0) to (3, 4) is 5.
            Assert.Equal(5, Utils.LineDistance(0, 0, 3, 4));
        }

        [Fact]
        public void TextParamsGiveRotationThenJustificationBits()
        {
            int rot = -1, just = -1;
            // Rotation comes back in degrees, with the justification as a separate code:
            // BottomLeft 0, Center 12, TopRight 3, CenterLeft 8, BottomCenter 4.
            Utils.GetTextParams(TRotationBy90.eRotate0, TTextJustification.eJustify_BottomLeft, ref rot, ref just);
            Assert.Equal((0, 0), (rot, just));
            Utils.GetTextParams(TRotationBy90.eRotate90, TTextJustification.eJustify_Center, ref rot, ref just);
            Assert.Equal((90, 12), (rot, just));
            Utils.GetTextParams(TRotationBy90.eRotate270, TTextJustification.eJustify_TopRight, ref rot, ref just);
            Assert.Equal((270, 3), (rot, just));
            Utils.GetTextParams(TRotationBy90.eRotate180, TTextJustification.eJustify_CenterLeft, ref rot, ref just);
            Assert.Equal((180, 8), (rot, just));
            Utils.GetTextParams(TRotationBy90.eRotate0, TTextJustification.eJustify_BottomCenter, ref rot, ref just);
            Assert.Equal(4, just);
        }

        [Fact]
        public void MirrorParamsGiveRotationThenMirrorBits()
        {
            (int, int) Codes(TRotationBy90 orientation, bool mirrored)
            {
                int rotation = -1, mirror = -1;
                Utils.GetMirrorParam(orientation, mirrored, ref rotation, ref mirror);
                return (rotation, mirror);
            }
            Assert.Equal((0, 0), Codes(TRotationBy90.eRotate0, false));
            Assert.Equal((90, 0), Codes(TRotationBy90.eRotate90, false));
            // Unmirrored 180 and 270 fold into 0 and 90 with mirror code 3; mirrored 0 gives code
            // 1 and mirrored 180 code 2.
            Assert.Equal((0, 3), Codes(TRotationBy90.eRotate180, false));
            Assert.Equal((90, 3), Codes(TRotationBy90.eRotate270, false));
            Assert.Equal((0, 1), Codes(TRotationBy90.eRotate0, true));
            Assert.Equal((0, 2), Codes(TRotationBy90.eRotate180, true));
        }

        [Fact]
        public void PinNamesAndDecals()
        {
            // A pin number string is used as given; when it is empty, the number passed as the
            // third argument is used instead.
            Assert.Equal("U1-A.3", Utils.GetPinName("U1-A", "3", 1));
            Assert.Equal("R1.2", Utils.GetPinName("R1", "", 2));
            // Passive pins take the PINSHORT decal and input pins PIN.
            Assert.Equal("PINSHORT", TPinElectrical.eElectricPassive.PinElectricalToDecal());
            Assert.Equal("PIN", TPinElectrical.eElectricInput.PinElectricalToDecal());
        }
    }
}
