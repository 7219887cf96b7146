/*
 * Checks that DropBoxUserParser.GetActiveUserCount counts only members whose profile status tag is
 * active.
 */
using DataParser;
using Xunit;

namespace Tests
{
    public class DataParserTests
    {
        private static string Member(string status)
        {
            return "{\"profile\":{\"status\":{\".tag\":\"" + status + "\"}}}";
        }

        [Fact]
        public void CountsOnlyActiveMembers()
        {
            string json = "{\"members\":[" + Member("active") + "," + Member("suspended") + "," + Member("active") + "," + Member("invited") + "]}";
            Assert.Equal(2, new DropBoxUserParser().GetActiveUserCount(json));
        }

        [Fact]
        public void MemberWithoutProfileGivesZero()
        {
            string json = "{\"members\":[" + Member("active") + ",{\"email\":\"a@b.c\"}]}";
            // One active member still yields 0: a member with no profile makes the whole count
            // zero rather than being skipped.
            Assert.Equal(0, new DropBoxUserParser().GetActiveUserCount(json));
        }
    }
}
