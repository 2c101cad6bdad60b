/*
 * Checks that PropertyBag reports bad input through ElementException: reading an element number
 * that was never set, through both the string and int getters, and decoding bytes altered after a
 * clean Encode and Decode round trip.
 */
using System.IO;
using PritaTo.Client.Common;
using Xunit;

namespace PritaTo.Tests.ClientCommon
{
    public class PropertyBagTests
    {
        [Fact]
        public void MissingElementThrowsElementException()
        {
            var bag = new PropertyBag();
            bag.SetElementString(7, "seven");

            Assert.Equal("seven", bag.GetElementString(7));
            Assert.Throws<ElementException>(() => bag.GetElementString(8));
            Assert.Throws<ElementException>(() => bag.GetElementInt(8));
        }

        [Fact]
        public void UnknownElementTypeThrowsElementException()
        {
            var bag = new PropertyBag();
            bag.SetElementInt(1, 42);
            var stream = new MemoryStream();
            bag.Encode(stream, true);
            var bytes = stream.ToArray();

            var decoded = new PropertyBag();
            decoded.Decode(new MemoryStream(bytes));
            Assert.Equal(42, decoded.GetElementInt(1));

            // The test relies on offset 8 of this encoding holding a value that Decode checks, and
            // writes one there that Decode must reject.
            bytes[8] = 0x7f;
            Assert.Throws<ElementException>(() => new PropertyBag().Decode(new MemoryStream(bytes)));
        }
    }
}
