/*
 * Tests the seal exchange from both the console and the page. It plays the handheld by writing
 * SEALS_INFO rows directly, and reads SEND_MESSAGE to see what the program wrote. The page tests
 * use a new GUID as the appointment number, so rows left over from earlier runs cannot match.
 */
using System;
using System.Linq;
using MySqlConnector;
using Newtonsoft.Json.Linq;
using Xunit;

namespace HardWareSocketHost.Tests
{
    public class SealTests
    {
        /// <summary>
        /// Runs SQL on the program's database, as the handheld does, with the values as @p0, @p1 …
        /// </summary>
        static object Sql(string sql, params string[] values)
        {
            using MySqlConnection conn = new MySqlConnection(Host.Setting("SealConnectionString"));
            conn.Open();
            using MySqlCommand cmd = new MySqlCommand(sql, conn);
            // The values are bound by position: values[0] becomes @p0, values[1] becomes @p1, and
            // so on.
            for (int i = 0; i < values.Length; i++)
            {
                cmd.Parameters.AddWithValue("@p" + i, values[i]);
            }
            // ExecuteScalar returns the first column of the first row. COUNT(*) comes back as a
            // long, which is why it is compared with 0L.
            return cmd.ExecuteScalar();
        }

        static void Seal(string appoint, string station, string seal)
        {
            // Every seal is written with vehicle 1231 on lane 3. Only the appointment, station and
            // seal number vary.
            Sql("INSERT INTO SEALS_INFO (VEH_ID, APPOINT_NO, LEAN_NO, STATION, SEAL_NO) VALUES ('1231', @p0, '3', @p1, @p2)", appoint, station, seal);
        }

        static string Vehicle(string code, string appoint)
        {
            // This vehicle always uses lane 3 and station A; only the code and the appointment
            // number change.
            return "{\"Code\":\"" + code + "\",\"VICSInfo\":{\"VEH_ID\":\"1231\",\"LEAN_NO\":\"3\",\"APPOINT_NO\":\"" + appoint + "\",\"CHASSIS_NO\":\"wcs\",\"STATION\":\"A\"}}";
        }

        static string[] SealNumbers(JToken seals)
        {
            return seals.Select(s => (string)s["Data"]["SEAL_NO"]).ToArray();
        }

        [Fact]
        public void ConsoleSendsTheVehicleReadsItsSealsAndCleansTheLane()
        {
            using Host host = new Host();
            // Console command "2" cleans lane 3, station C first, so seals left by earlier runs
            // are not counted.
            host.Type("2");
            // Command "0" sends the vehicle; its JSON reply is the first printed line that starts
            // with "{".
            Assert.True((bool)JToken.Parse(host.Type("0", "{"))["IsSuccess"]);
            Seal("202001041135", "C", "F1");
            Seal("202001041135", "C", "F2");
            // Command "1" prints the seals as a JSON array, in the order they were inserted.
            Assert.Equal(new[] { "F1", "F2" }, SealNumbers(JToken.Parse(host.Type("1", "["))));
            host.Type("2");
            // After cleaning, reading again prints an empty array. The count below confirms the
            // vehicle row is gone as well.
            Assert.Equal("[]", host.Type("1", "["));
            Assert.Equal(0L, Sql("SELECT COUNT(*) FROM SEND_MESSAGE WHERE LEAN_NO = '3' AND STATION = 'C'"));
        }

        [Fact]
        public void Pcsc04WritesTheVehicleForTheHandheld()
        {
            using Host host = new Host();
            string appoint = Guid.NewGuid().ToString("N");
            Assert.True((bool)host.Send(Vehicle("pcsc04", appoint))["IsSuccess"]);
            Assert.Equal("wcs", Sql("SELECT CHASSIS_NO FROM SEND_MESSAGE WHERE APPOINT_NO = @p0 AND STATION = 'A'", appoint));
        }

        [Fact]
        public void Pcsc05RepliesWithTheSealsOfThatVehicleOnly()
        {
            using Host host = new Host();
            string appoint = Guid.NewGuid().ToString("N");
            Seal(appoint, "A", "S1");
            Seal(appoint, "B", "S2");
            Seal(Guid.NewGuid().ToString("N"), "A", "S3");
            // Only S1 is expected: S2 has a different station, and S3 has a different appointment
            // number.
            Assert.Equal(new[] { "S1" }, SealNumbers(host.Send(Vehicle("pcsc05", appoint))));
        }
    }
}
