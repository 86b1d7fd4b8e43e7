using Sky.BaseTypes;
using Xunit;

namespace MapLib.Tests
{
    public class LonLatTests
    {
        [Fact]
        public void DegreesAndMinutesRoundTrip()
        {
            Assert.Equal("116°03′", LonLat.GetDegrees(116.05));
            Assert.Equal(116.05, LonLat.GetLonLat("116°03′"));
            Assert.Equal("-1°30′", LonLat.GetDegrees(-0.5));
            Assert.Equal(-0.5, LonLat.GetLonLat("-1°30′"));
            Assert.Equal("40°00′", LonLat.GetDegrees(40));
        }

        [Fact]
        public void StringInAnotherFormGivesZero()
        {
            Assert.Equal(0, LonLat.GetLonLat("116.05"));
            Assert.Equal(0, LonLat.GetLonLat("116°03"));
        }
    }
}
