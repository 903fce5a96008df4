using System;
using prileto_quad_meldungsarchive;
using Xunit;

namespace QuadClient.Tests.MessageArchive
{
    // The message archive quad (026) gets a home-server answer as (key, dates[], texts[]) through
    // CQuadEnvironment.getMsgArchiv; CMsgArchiv makes a CMsgItem of each date/text pair for its list and detail popup.
    public class CMsgItemTests
    {
        [Fact]
        public void MessageOfTheAnswerKeepsItsTextAndTimestamp()
        {
            // The server date has 14 digits: year, month, day, hour, minute, second.
            CMsgItem item = new CMsgItem("Heizung Stoerung", "20240102150405");

            Assert.Equal("Heizung Stoerung", item.Text);
            Assert.Equal(new DateTime(2024, 1, 2, 15, 4, 5), item.Timestamp);
        }

        [Fact]
        public void DateNotInTheServerFormatLeavesTheTimestampEmpty()
        {
            // Any other format leaves DateTime.MinValue instead of throwing.
            Assert.Equal(DateTime.MinValue, new CMsgItem("x", "02.01.2024 15:04").Timestamp);
        }
    }
}
