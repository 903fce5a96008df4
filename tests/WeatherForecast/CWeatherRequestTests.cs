using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using dalnetix.Core.Extension;
using prileto_quad_weatherforecast.Core;
using Xunit;

namespace QuadClient.Tests.WeatherForecast
{
    // The weather forecast quad (022) asks the weather portal through CWeatherRequest as CQuadWeatherForecast and its
    // config popup do: client id = the home server's system id, hash = SHA-256 of the portal id (plug-in 025) + system id.
    // Here against the portal stand-in (stubs/weatherportal) with the sample data, whose registered client is "vm".
    public class CWeatherRequestTests : System.IDisposable
    {
        readonly HttpListener portal;
        readonly string server;

        public CWeatherRequestTests()
        {
            // xUnit creates one instance per test, so each test gets its own portal on its own
            // port, closed in Dispose.
            server = "http://127.0.0.1:" + Repo.FreePort() + "/wetter.xml";
            portal = WeatherPortalStandIn.CPortal.start(server, Repo.Sample("weatherportal/data.xml"));
        }

        public void Dispose()
        {
            portal.Close();
        }

        static string Hash(string _systemId)
        {
            // As the header comment gives it: the portal id followed by the system id, hashed with
            // SHA-256 and written as hex.
            return ("QC123456" + _systemId).ComputeHashAsHexString<SHA256Managed>();
        }

        [Fact]
        public void CountrySearchListsTheCountriesBeginningWithTheText()
        {
            // Both countries starting with "D" are expected, in the order the portal returns them.
            CWeatherCountries countries = new CWeatherRequest(server, "vm").GetCountries("de", "D", CWeatherRequest.SearchMethod.Beginning.AsString(), Hash("vm"));

            Assert.True(countries.RequestOkay);
            Assert.Equal(new[] { "mg-49", "mg-45" }, countries.ConvertAll(c => c.ID));
            Assert.Equal("Deutschland", countries[0].Name);
            Assert.Equal("de", countries[0].IsoCode);
        }

        [Fact]
        public void StationSearchListsTheStationsOfTheCountry()
        {
            CWeatherStations stations = new CWeatherRequest(server, "vm").GetStations("de", "mg-49", "Berlin", CWeatherRequest.SearchMethod.Exact.AsString(), Hash("vm"));

            Assert.True(stations.RequestOkay);
            Assert.Single(stations);
            Assert.Equal("10382", stations[0].ID);
            Assert.Equal("Berlin", stations[0].Region);
        }

        [Fact]
        public void ForecastHasItsDaysAndTheirTimesOfDay()
        {
            CWeatherForecast forecast = new CWeatherRequest(server, "vm").GetForecast("de", "10382", 3, Hash("vm"));

            Assert.True(forecast.RequestOkay);
            // The sync time keeps its +02:00 offset rather than being converted.
            Assert.Equal(new System.DateTimeOffset(2024, 5, 1, 6, 0, 0, System.TimeSpan.FromHours(2)), forecast.SyncTime);
            Assert.Equal(3, forecast.Days.Count);
            DayForecast day = forecast.Days[0];
            Assert.Equal(new System.DateTime(2024, 5, 1), day.Date.Date);
            Assert.Equal("3", day.Symbol);
            Assert.Equal(18f, day.TempMax);
            Assert.Equal(9f, day.TempMin);
            Assert.Equal(225f, day.WindDirection);
            Assert.Equal(15f, day.WindSpeed);
            Assert.Equal(0.4f, day.PrecipitationAmount);
            Assert.Equal(40f, day.PrecipitationProbability);
            // parts 1..3 are shown as morning, afternoon, evening; the day's own values stay the day's
            Assert.Equal(15f, day.Parts[1].TempMax);
            Assert.Equal(0.1f, day.Parts[2].PrecipitationAmount);
            // Each part carries its own index as its ID.
            Assert.Equal(3, day.Parts[3].ID);
        }

        [Fact]
        public void UnregisteredClientIsRefusedWithTheRegistrationError()
        {
            CWeatherRequest request = new CWeatherRequest(server, "other");
            // The hash is computed for "other" itself, so the refusal comes from the client not
            // being registered, not from a mismatched hash.
            CWeatherCountries countries = request.GetCountries("de", "D", "begins", Hash("other"));

            Assert.False(countries.RequestOkay);
            Assert.Empty(countries);
            // ID 10 is the portal's registration error.
            Assert.Equal(10, request.ResponseMessage.ID);
        }
    }
}
