using System.IO;
using dalnetix;
using Xunit;

namespace QuadClient.Tests.Framework
{
    public class CLogTests
    {
        [Fact]
        public void ErrorBlockIsAppendedAndFileOver500000BytesIsRotatedToBak()
        {
            // Each run gets its own folder, so an error.log left by an earlier run cannot skew the
            // size check.
            string dir = Path.Combine(Path.GetTempPath(), "clog_" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string err = Path.Combine(dir, "error.log"), info = Path.Combine(dir, "info.log");
            CLog.init(err, info);
            // Each logged error is a block headed "--- MODULE ---" with the module name.
            CLog.logError("MODULE", "first message", null);
            string text = File.ReadAllText(err);
            Assert.Contains("--- MODULE ---", text);
            Assert.Contains("first message", text);

            // 500001 bytes alone exceed the 500000-byte limit, whatever the first block added.
            File.AppendAllText(err, new string('x', 500001));
            // The limit is checked on the next write: the old file moves to .bak and error.log
            // starts again with this message.
            CLog.logError("second message");
            Assert.True(File.Exists(err + ".bak"));
            Assert.DoesNotContain("first message", File.ReadAllText(err));
            Assert.Contains("second message", File.ReadAllText(err));
        }
    }
}
