/*
 * Feeds Range header values to HttpRangeHeader: "role 2-3" gives 2 and 3, the open "role 4-" gives
 * 4 and no end, and no header at all gives start 1 and no end.
 */
using BraraTro.Utils;
using Microsoft.AspNetCore.Http;
using Xunit;

namespace Tests.BraraTro
{
    public class HttpRangeHeaderTests
    {
        [Theory]
        [InlineData("role 2-3", 2, 3)]
        [InlineData("role 4-", 4, null)]
        [InlineData(null, 1, null)]
        public void RangeHeader_GivesStartAndEnd_NoEndMeansAll(string header, int start, int? end)
        {
            HeaderDictionary headers = new HeaderDictionary();
            if (header != null)
            {
                headers["Range"] = header;
            }

            HttpRangeHeader range = new HttpRangeHeader(headers);

            Assert.Equal(start, range.Start);
            Assert.Equal(end, range.End);
        }
    }
}
