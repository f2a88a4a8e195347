/*
 * Checks that GPsrZip round-trips text and wraps its failures in GException codes.
 */
using Telvovio.General;
using Telvovio.Psr.Server;
using Xunit;

public class ZipTests
{
    [Fact]
    public void ZipAndUnzipGiveTheTextBack()
    {
        string text = "<Assertion>žluťoučký kůň</Assertion>";
        byte[] zipped = GPsrZip.Zip(text);
        // The first two bytes are the gzip magic number.
        Assert.Equal(new byte[] { 0x1f, 0x8b }, new[] { zipped[0], zipped[1] });
        Assert.Equal(text, GPsrZip.Unzip(zipped));
    }

    [Fact]
    public void FailuresAreWrappedWithTheirCodes()
    {
        // A null text fails on zipping and non-gzip bytes fail on unzipping, each with its own
        // code.
        Assert.Equal(31955021, Assert.Throws<GException>(() => GPsrZip.Zip(null)).Code);
        Assert.Equal(31955022, Assert.Throws<GException>(() => GPsrZip.Unzip(new byte[] { 1, 2, 3 })).Code);
    }
}
