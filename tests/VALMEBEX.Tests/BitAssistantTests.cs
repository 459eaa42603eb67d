/*
 * Round-trip and fixed-value checks for BitAssistant and StringAssistant byte, hex and array
 * helpers. Native-order conversions are only round-tripped or compared with each other, so they
 * hold on a machine of either byte order. Network-order conversions are compared with literal
 * big-endian bytes.
 */
using Xunit;

namespace VALMEBEX.Tests
{
    public class BitAssistantTests
    {
        [Fact]
        public void ByteHelpers()
        {
            // Two null sequences count as equal, but null never equals an empty array. Arrays of
            // different lengths, or with one differing byte, are unequal.
            Assert.True(BitAssistant.SequencesAreEqual(null, null));
            Assert.False(BitAssistant.SequencesAreEqual(null, new byte[0]));
            Assert.False(BitAssistant.SequencesAreEqual(new byte[] { 1, 2 }, new byte[] { 1 }));
            Assert.False(BitAssistant.SequencesAreEqual(new byte[] { 1, 2 }, new byte[] { 1, 3 }));
            Assert.True(BitAssistant.SequencesAreEqual(new byte[] { 1, 2 }, new byte[] { 1, 2 }));

            byte[] array = { 1, 2, 3, 4, 5 };
            // SubArray takes a start index and an optional count. Without a count it runs to the
            // end, and a start equal to the length gives an empty array.
            Assert.Equal(new byte[] { 2, 3 }, BitAssistant.SubArray(array, 1, 2));
            Assert.Equal(new byte[] { 4, 5 }, BitAssistant.SubArray(array, 3));
            Assert.Empty(BitAssistant.SubArray(array, 5));

            // Reverse works on the array in place, so the later assertion checks the same array.
            BitAssistant.Reverse(array);
            Assert.Equal(new byte[] { 5, 4, 3, 2, 1 }, array);

            // Hex is lower case with two digits per byte, so 0x0A becomes "0a" and not "a".
            Assert.Equal("0aff", BitAssistant.GetHexString(new byte[] { 0x0A, 0xFF }));
            Assert.Equal(new byte[] { 0x0A, 0xFF }, BitAssistant.GetHexBytes("0aff"));
            // A hex string of odd length gives an empty array rather than throwing.
            Assert.Empty(BitAssistant.GetHexBytes("0af"));
        }

        [Fact]
        public void StringSubArray()
        {
            string[] array = { "a", "b", "c" };
            Assert.Equal(new[] { "b", "c" }, StringAssistant.SubArray(array, 1));
            Assert.Equal(new[] { "a", "b" }, StringAssistant.SubArray(array, 0, 2));
        }

        [Fact]
        public void NativeOrderConversions()
        {
            Assert.True(BitAssistant.ToBoolean(BitAssistant.GetBooleanBytes(true), 0));
            Assert.Equal(1.5, BitAssistant.ToDouble(BitAssistant.GetDoubleBytes(1.5), 0));
            Assert.Equal(-2.25f, BitAssistant.ToFloat(BitAssistant.GetFloatBytes(-2.25f), 0));
            Assert.Equal(-70000, BitAssistant.ToInteger(BitAssistant.GetIntegerBytes(-70000), 0));
            Assert.Equal(-5000000000L, BitAssistant.ToLong(BitAssistant.GetLongBytes(-5000000000L), 0));
            Assert.Equal((short)-300, BitAssistant.ToShort(BitAssistant.GetShortBytes(-300), 0));

            // The long-to-int form keeps the low 32 bits: 0x100000002 drops its high 1 and leaves
            // 2. The short form likewise turns 70000 (0x11170) into 0x1170 = 4464.
            Assert.Equal(BitAssistant.GetIntegerBytes(2), BitAssistant.GetIntegerBytesFromLong(0x100000002L));
            Assert.Equal(BitAssistant.GetShortBytes(4464), BitAssistant.GetShortBytesFromInteger(70000));
            // Reading starts at index 1, so the leading 9 is skipped. The two 0xFF bytes read as
            // unsigned 65535 rather than -1, and since both bytes are equal the byte order does
            // not matter.
            Assert.Equal(65535, BitAssistant.ToIntegerFromShort(new byte[] { 9, 0xFF, 0xFF }, 1));
            // The integer -1 widens without sign extension, to 2^32 - 1.
            Assert.Equal(4294967295L, BitAssistant.ToLongFromInteger(BitAssistant.GetIntegerBytes(-1), 0));
        }

        [Fact]
        public void NetworkOrderConversions()
        {
            // Network order puts the most significant byte first: 258 = 0x0102 gives {1, 2}, and
            // 256 gives {…, 1, 0}.
            Assert.Equal(new byte[] { 0, 0, 0, 1 }, BitAssistant.GetIntegerBytesNetwork(1));
            Assert.Equal(new byte[] { 1, 2 }, BitAssistant.GetShortBytesNetwork(258));
            Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 0, 1, 0 }, BitAssistant.GetLongBytesNetwork(256));
            // These are the IEEE 754 big-endian encodings of 1.5 as a double (0x3FF8…) and as a
            // float (0x3FC00000).
            Assert.Equal(new byte[] { 0x3F, 0xF8, 0, 0, 0, 0, 0, 0 }, BitAssistant.GetDoubleBytesNetwork(1.5));
            Assert.Equal(new byte[] { 0x3F, 0xC0, 0, 0 }, BitAssistant.GetFloatBytesNetwork(1.5f));
            Assert.Equal(new byte[] { 1 }, BitAssistant.GetBooleanBytesNetwork(true));
            Assert.Equal(new byte[] { 0, 0, 0, 2 }, BitAssistant.GetIntegerBytesFromLongNetwork(0x100000002L));
            // Truncation happens before the byte swap: 70000 keeps 0x1170 and is written as {0x11,
            // 0x70}.
            Assert.Equal(new byte[] { 0x11, 0x70 }, BitAssistant.GetShortBytesFromIntegerNetwork(70000));

            byte[] minusOne = { 0xFF, 0xFF };
            Assert.Equal((short)-1, BitAssistant.ToShortNetwork(minusOne, 0));
            Assert.Equal(65535, BitAssistant.ToIntegerFromShortNetwork(minusOne, 0));
            Assert.Equal(256, BitAssistant.ToIntegerFromShortNetwork(new byte[] { 1, 0 }, 0));
            // The bytes 0xFFFFFFFE read as unsigned 32-bit give 4294967294 rather than -2.
            Assert.Equal(4294967294L, BitAssistant.ToLongFromIntegerNetwork(new byte[] { 0xFF, 0xFF, 0xFF, 0xFE }, 0));
            // The network-order reads above do not swap the caller's buffer in place. They leave
            // the shared minusOne array as it was.
            Assert.Equal(new byte[] { 0xFF, 0xFF }, minusOne);

            // Offset 1 skips the leading 7. 0xFFFEEE90 is the two's complement of 70000.
            Assert.Equal(-70000, BitAssistant.ToIntegerNetwork(new byte[] { 7, 0xFF, 0xFE, 0xEE, 0x90 }, 1));
            Assert.Equal(-5000000000L, BitAssistant.ToLongNetwork(BitAssistant.GetLongBytesNetwork(-5000000000L), 0));
            Assert.Equal(1.5, BitAssistant.ToDoubleNetwork(BitAssistant.GetDoubleBytesNetwork(1.5), 0));
            Assert.Equal(-2.25f, BitAssistant.ToFloatNetwork(BitAssistant.GetFloatBytesNetwork(-2.25f), 0));
            Assert.True(BitAssistant.ToBooleanNetwork(BitAssistant.GetBooleanBytesNetwork(true), 0));
        }
    }
}
