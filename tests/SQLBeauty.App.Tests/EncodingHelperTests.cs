/*
 * Checks EncodingHelper's detection, decoding and writing of SQL files by round trip: text is
 * encoded with a known encoding, either written to disk or passed in as bytes, and then the
 * detected encoding's description and the lossy flag are compared. Each test instance makes its
 * own uniquely named temp folder in the constructor and deletes it, with everything in it, in
 * Dispose. xUnit builds a fresh instance for every test, so no file outlives its test.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using SQLBeauty.App.Io;
using SQLBeauty.App.Settings;
using Xunit;

namespace SQLBeauty.App.Tests
{
    public sealed class EncodingHelperTests : IDisposable
    {
        /// <summary>
        /// Uses non-ASCII Japanese characters so the encodings under test produce multi-byte
        /// sequences. With ASCII-only text the configured setting decides instead, as the ASCII
        /// test below shows.
        /// </summary>
        private const string Japanese = "SELECT 'これは日本語のテキストです。カタカナと漢字' FROM 表;";

        private readonly string _dir = Path.Combine(Path.GetTempPath(), "SQLBeautyTests-" + Guid.NewGuid().ToString("N"));

        public EncodingHelperTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// UTF-8 without BOM is passed as the fallback setting, so the EUC-JP and Shift_JIS results
        /// the tests expect have to come from the bytes themselves.
        /// </summary>
        private static string Describe(byte[] bytes, out bool lossy)
        {
            return EncodingHelper.DescribeEncoding(EncodingHelper.Detect(bytes, DefaultEncodingKind.Utf8NoBom, out lossy));
        }

        [Fact]
        public void Detect_TellsEucJpFromShiftJis()
        {
            bool lossy;
            Assert.Equal("EUC-JP", Describe(EncodingHelper.ToEncoding(DefaultEncodingKind.EucJp).GetBytes(Japanese), out lossy));
            Assert.False(lossy);
            Assert.Equal("Shift_JIS", Describe(EncodingHelper.ToEncoding(DefaultEncodingKind.ShiftJis).GetBytes(Japanese), out lossy));
            Assert.False(lossy);
        }

        [Fact]
        public void EucJp_WritesThatEncodingsBytesAndReadsThemBack()
        {
            string path = Path.Combine(_dir, "euc.sql");
            Encoding eucJp = EncodingHelper.ToEncoding(DefaultEncodingKind.EucJp);
            EncodingHelper.WriteAllText(path, Japanese, eucJp);
            Assert.Equal(eucJp.GetBytes(Japanese), File.ReadAllBytes(path));

            Encoding detected;
            bool lossy;
            Assert.Equal(Japanese, EncodingHelper.ReadAllText(path, DefaultEncodingKind.Utf8NoBom, out detected, out lossy));
            Assert.Equal("EUC-JP", EncodingHelper.DescribeEncoding(detected));
            Assert.False(lossy);
        }

        [Fact]
        public void Bom_PicksTheEncodingAndIsLeftOutOfTheText()
        {
            string path = Path.Combine(_dir, "bom.sql");
            Encoding detected;
            bool lossy;

            // Shift_JIS is passed as the setting, so the UTF-8 result can only come from the
            // preamble. The returned text must also equal the input exactly, which means the BOM
            // is stripped.
            File.WriteAllBytes(path, new UTF8Encoding(true).GetPreamble().Concat(Encoding.UTF8.GetBytes(Japanese)).ToArray());
            Assert.Equal(Japanese, EncodingHelper.ReadAllText(path, DefaultEncodingKind.ShiftJis, out detected, out lossy));
            Assert.Equal("UTF-8 (BOM)", EncodingHelper.DescribeEncoding(detected));

            // Encoding.Unicode is UTF-16 little-endian, and its preamble marks the file as such
            // even though the setting says UTF-8.
            File.WriteAllBytes(path, Encoding.Unicode.GetPreamble().Concat(Encoding.Unicode.GetBytes(Japanese)).ToArray());
            Assert.Equal(Japanese, EncodingHelper.ReadAllText(path, DefaultEncodingKind.Utf8NoBom, out detected, out lossy));
            Assert.Equal("UTF-16 LE", EncodingHelper.DescribeEncoding(detected));
        }

        [Fact]
        public void UndecodableBytes_AreFlaggedLossy()
        {
            bool lossy;
            // These bytes are not valid UTF-8, because 0x20 cannot continue the sequence that 0xEF
            // starts. The test requires the lossy flag whichever encoding is chosen.
            Describe(new byte[] { 0x41, 0xEF, 0x20, 0x42 }, out lossy);
            Assert.True(lossy);
        }

        [Fact]
        public void DecodeForEditing_AsciiTakesTheShiftJisSetting()
        {
            Encoding detected;
            bool lossy;
            // Plain ASCII bytes read the same under the candidate encodings, so the configured
            // default (Shift_JIS here) is the one reported.
            Assert.Equal("select 1", EncodingHelper.DecodeForEditing(Encoding.ASCII.GetBytes("select 1"), DefaultEncodingKind.ShiftJis, out detected, out lossy));
            Assert.Equal("Shift_JIS", EncodingHelper.DescribeEncoding(detected));
        }

        [Fact]
        public void Write_StrictRefusesUnrepresentableCharactersAndReplaceWritesQuestionMarks()
        {
            string path = Path.Combine(_dir, "sjis.sql");
            // Gives the file prior content so the test can check that a refused write leaves it
            // untouched.
            File.WriteAllText(path, "old");
            Encoding shiftJis = EncodingHelper.ToEncoding(DefaultEncodingKind.ShiftJis);
            // "a", "b" and "c" fit in Shift_JIS, but the Hangul syllable and the emoji do not. The
            // emoji is a surrogate pair in the string.
            const string text = "a한b한c😀";

            // By default the write is strict and throws. The message names the offending character
            // in the brackets shown, and the file still holds "old".
            var ex = Assert.Throws<EncoderFallbackException>(() => EncodingHelper.WriteAllText(path, text, shiftJis));
            Assert.Contains("「한」", ex.Message);
            Assert.Equal("old", File.ReadAllText(path));

            // Each unrepresentable character is listed once, in order of first appearance, even
            // though the Hangul syllable occurs twice. The emoji comes back as one whole string.
            Assert.Equal(new[] { "한", "😀" }, EncodingHelper.FindUnrepresentable(text, shiftJis));

            EncodingHelper.WriteAllText(path, text, shiftJis, allowReplace: true);
            // The file is read back as ASCII so each replacement shows as '?'. StartsWith leaves
            // open how many bytes follow "c" for the emoji.
            Assert.StartsWith("a?b?c?", File.ReadAllText(path, Encoding.ASCII));
        }
    }
}
