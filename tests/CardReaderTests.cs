/*
 * Checks pcsc01 against the card file that the reader reads. The program sends no reply while
 * there is no card, sends exactly one reply with the uppercase UID once a card appears, and then
 * sends nothing more.
 */
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace HardWareSocketHost.Tests
{
    public class CardReaderTests
    {
        /// <summary>
        /// The file whose UID the stand-in reader of stubs/winscard.c reads as its card.
        /// </summary>
        const string CardFile = "/tmp/pcsc-card";

        [Fact]
        public void Pcsc01SendsTheFirstUidReadAndStopsPolling()
        {
            // Deleting the file first makes sure the program starts with no card present.
            File.Delete(CardFile);
            using Host host = new Host();
            try
            {
                Assert.Null(host.Send("{\"Code\":\"pcsc01\"}", 4));
                // The UID is written in lowercase, so the assertion below also checks that it is
                // turned into uppercase.
                File.WriteAllText(CardFile, "04a1b2c3");
                JToken reply = host.Send(null, 5);
                Assert.True((bool)reply["IsSuccess"]);
                Assert.Equal("有数据", (string)reply["Message"]);
                Assert.Equal("04A1B2C3", (string)reply["Data"]["RtnMsg"]);
                // Getting no second reply within 4 seconds shows that polling stopped after the
                // first UID.
                Assert.Null(host.Send(null, 4));
            }
            finally
            {
                File.Delete(CardFile);
            }
        }
    }
}
