/*
 * Unit tests that call the static helpers directly, without the running program. They cover the
 * WsTools hex encoding in both directions, number and sender normalisation, log masking and
 * surrogate cleanup, plus the log page's tail reader and StaticWebClient's failure result.
 */
using System.IO;
using System.Linq;
using System.Text;
using ioClasses;
using ws.velbeto.com;
using Xunit;

namespace wsProviderProxy.Tests
{
    /// <summary>
    /// The platform encodings of WsTools, the log page's tail reader and StaticWebClient's failures.
    /// </summary>
    public class WsToolsTests
    {
        [Fact]
        public void UmgHex_BothWays()
        {
            // Three ASCII characters and 'ä' give four groups of four digits.
            Assert.Equal("00480069002000E4", WsTools.UnicodeToUmgHexString("Hi ä"));
            Assert.Equal("Hi ä", WsTools.UmgHexStringToUtf16("00480069002000E4"));
            Assert.Null(WsTools.UmgHexStringToUtf16(null));
        }

        [Fact]
        public void Msisdn_PlusAndZeroZeroAndAlphanumeric()
        {
            // Spaces, '-', '/', '(' and ')' are stripped along with one leading '+' or "00".
            Assert.Equal("41790000080", WsTools.getValidMsisdnNoPlus(" +41 79 000 00 80"));
            Assert.Equal("41790000080", WsTools.getValidMsisdnNoPlus("0041-79/(000)0080"));
            Assert.Equal("0041790000080", WsTools.getValidMsisdnOrAlphaUmg("+41790000080"));
            Assert.Equal("0041790000080", WsTools.getValidMsisdnOrAlphaUmg("41790000080"));
            // Alphanumeric input is cut to its first 11 characters.
            Assert.Equal("VelbetoNews", WsTools.getValidMsisdnOrAlphaUmg("VelbetoNewsletter"));
        }

        [Fact]
        public void UnicodeMaskBody_MasksSemicolonAndNonAscii()
        {
            Assert.Equal("a\\u003Bb\\u00E4\\u000A", WsTools.UnicodeMaskBody("a;bä\n"));
        }

        [Fact]
        public void Utf8ToUnicode_DropsReplacementCharAndLoneSurrogates()
        {
            // The replacement character and both lone surrogates are dropped, while the emoji's
            // valid pair survives.
            Assert.Equal("a😀b", WsTools.Utf8ToUnicode("a\uFFFD😀\uD800b\uDC00"));
        }

        [Fact]
        public void ReadEndTokens_FewerAndMoreLinesThanAsked()
        {
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file, "one\ntwo\n");
                // A file shorter than asked comes back whole.
                Assert.Equal("one\ntwo\n", readlog.ReadEndTokens(file, 101, Encoding.UTF8, "\n"));

                File.WriteAllText(file, string.Concat(Enumerable.Range(1, 150).Select(i => "line" + i + "\n")));
                string tail = readlog.ReadEndTokens(file, 101, Encoding.UTF8, "\n");
                // With 101 as the count, a 150-line file yields its last 100 lines, each with its
                // newline.
                Assert.Equal(string.Concat(Enumerable.Range(51, 100).Select(i => "line" + i + "\n")), tail);

                // while the statistics log is open for appending, as Global.logStat holds it
                using (StreamWriter writer = File.AppendText(file))
                {
                    // The reader must open the file with sharing that allows an existing writer,
                    // and the tail comes back unchanged.
                    Assert.Equal(tail, readlog.ReadEndTokens(file, 101, Encoding.UTF8, "\n"));
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void StaticWebClient_MalformedUrl_ReturnsFalse()
        {
            string statusCode, content;
            // Both wrappers report a malformed URL as false instead of throwing.
            Assert.False(StaticWebClient.wrGetJsonString("no url", out statusCode, out content));
            Assert.False(StaticWebClient.wrPostJsonString("no url", "{}", out statusCode, out content));
        }
    }
}
