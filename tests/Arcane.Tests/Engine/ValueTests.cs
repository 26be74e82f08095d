/*
 * Tests two value types. GameTime comparisons against null are true only when the instance is
 * null. MemoryReader decodes a zero-padded fixed-width string in the encoding it is given, and a
 * string that carries a 4-byte length prefix.
 */
using System;
using System.Text;
using Arcane.Engine.IO;
using Xunit;

namespace Arcane.Tests.Engine
{
    public class ValueTests
    {
        [Fact]
        public void GameTimeNullEqualsOnlyNull()
        {
            GameTime None = null, Now = new GameTime(DateTime.Now);
            Assert.True(None == null);
            Assert.False(None != null);
            Assert.False(Now == null);
            Assert.True(Now != None);
        }

        [Fact]
        public void ReaderDecodesStringsWithItsEncoding()
        {
            Encoding Latin1 = Encoding.GetEncoding("iso-8859-1");
            // In Latin-1, é is the single byte 0xE9. The two trailing zero bytes pad the string to
            // 6 and must not appear in the result.
            using (var Reader = new MemoryReader(new byte[] { (byte)'C', (byte)'a', (byte)'f', 0xE9, 0, 0 }, Latin1))
                Assert.Equal("Café", Reader.ReadPaddedString(6));

            // "Café" is 5 bytes in UTF-8 because é takes two, so Data is a 4-byte length of 5 plus
            // 5 bytes: 9 in all.
            byte[] Text = Encoding.UTF8.GetBytes("Café");
            var Data = new byte[4 + Text.Length];
            BitConverter.GetBytes(Text.Length).CopyTo(Data, 0);
            Text.CopyTo(Data, 4);
            string Value;
            using (var Reader = new MemoryReader(Data))
                Assert.True(Reader.ReadString(out Value));
            Assert.Equal("Café", Value);
        }
    }
}
