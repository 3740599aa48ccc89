/*
 * Checks the three Hasher methods against fixed expected digests: GetHash on plain and mixed text,
 * GetMD5 with a known and an unknown charset name, and GetMD5Hash on a short ASCII string.
 */
using JackyunService.Business.System;
using Xunit;

namespace JackyunService.Tests
{
    public class HasherTests
    {
        [Fact]
        public void GetHashWrapsTheTextAndHashesItsAsciiBytes()
        {
            // The Chinese wrapper and any non-ASCII character of the text become '?'.
            Assert.Equal("2E88E151C1E2EB15420A21CA19A7B0FD4C8CD7D93F970674E0AD242EB64D6A394135CADBAA0AAD838168CDE0675698F338A30792EA6CDF50F8D23A93EB4E4B9D", Hasher.GetHash("abc"));
            // Only the middle character differs from the first case, and the expected digest
            // differs too.
            Assert.Equal("7E1D7B3662862DC164335229C741CC06F0ACC820FBB1D27FE52EFE415A61C7F10ABD39A84157BC651465368E0D36007D9A4A5D444A841C0D44544C4B90CB83CC", Hasher.GetHash("a中c"));
        }

        [Fact]
        public void GetMD5UsesTheCharsetAndFallsBackToGB2312()
        {
            Assert.Equal("A7BAC2239FCDCB3A067903D8077C4A07", Hasher.GetMD5("中文", "utf-8"));
            // An unrecognised charset name is expected to give a digest rather than throw, and one
            // that differs from the utf-8 result.
            Assert.Equal("BCCE109775E8E1972E9F5FCDA3E12895", Hasher.GetMD5("中文", "no-such-charset"));
        }

        [Fact]
        public void GetMD5HashIsUppercaseMD5OfUtf8()
        {
            // The expected value is 32 uppercase hex digits.
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", Hasher.GetMD5Hash("abc"));
        }
    }
}
