/*
 * Checks that the run-once number converts to stage bits and back unchanged.
 */
using System.Collections;
using SuperRAID.Setup;
using Xunit;

namespace SuperRAID.Tests
{
    public class SetupFacadeTests
    {
        [Fact]
        public void TheRunOnceArgumentRoundTripsThroughTheStageBits()
        {
            // "-R34" after a restart: bit 1 (ISRT) with stage bit 5.
            BitArray bits = new BitArray(16);
            // 34 is 32 + 2, so bits 5 and 1 must be set and bit 0 clear.
            SetupFacade.ToBitArray(34, ref bits);
            Assert.True(bits.Get(1));
            Assert.True(bits.Get(5));
            Assert.False(bits.Get(0));

            int value = 0;
            SetupFacade.ToDecimal(bits, ref value);
            Assert.Equal(34, value);
        }
    }
}
