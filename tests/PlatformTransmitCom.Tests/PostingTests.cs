/*
 * xUnit tests that drive PlatformTransmitComManager against the one simulated web service held by
 * Server. Each test passes a manager through Server.Use, which points it at that service with an
 * API key. It then calls a Send method and checks both the returned code or text and the body the
 * service recorded, read back through Server.LastPost. The service keeps every post in
 * mlstReceived across tests. For that reason the tests look at the last entry or compare counts,
 * and each test uses its own key so that per-key state starts fresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using PlatformTransmitCom;
using Xunit;

namespace PlatformTransmitCom.Tests
{
    public class PostingTests
    {
        [Fact]
        public void InitializeReturnsMinusOneOnceAnotherAddressHoldsTheKey()
        {
            // While this address holds the key, SendInitialize returns 1. After ClaimKeyElsewhere
            // posts an initialize from another address for the same key, the same call returns -1.
            PlatformTransmitComManager pManager = Server.Use(new PlatformTransmitComManager(3, "8.1", 5), "key-init");

            Assert.Equal(1, pManager.SendInitialize(1));
            Server.ClaimKeyElsewhere("key-init");
            Assert.Equal(-1, pManager.SendInitialize(1));

            // Deinitialize is still posted after the key has moved away, and its body carries the
            // manager's own key under C2APIKey.
            pManager.SendDeinitialize();
            Assert.Equal("sendDeinitialize", Server.mpService.mlstReceived.Last().sName);
            Assert.Equal("key-init", Server.LastPost("sendDeinitialize").GetProperty("C2APIKey").GetString());
        }

        [Fact]
        public void NTOrdersPostTheirPriceKeyAndStopOnceAnotherAddressHoldsTheKey()
        {
            PlatformTransmitComManager pNT7 = Server.Use(new PlatformTransmitComManager(2, "7.0", 5), "key-nt");
            PlatformTransmitComManager pNT8 = Server.Use(new PlatformTransmitComManager(3, "8.1", 5), "key-nt");
            // The two fill prices differ so each post shows which field its platform read: the NT7
            // call sends mdAvgFillPrice as AvgFillPrice and the NT8 call sends mdAverageFillPrice
            // as AverageFillPrice.
            COM_Order pOrder = new COM_Order { msInstrument = "ES 03-27", mdAvgFillPrice = 6001.5, mdAverageFillPrice = 6002.75, mnTime = new DateTime(2026, 3, 2, 9, 30, 0) };
            pNT8.SendInitialize(1);

            Assert.Equal(1, pNT7.SendOrderData_NT7(pOrder));
            Assert.Equal(6001.5, Server.LastPost("sendOrder").GetProperty("AvgFillPrice").GetDouble());
            Assert.Equal(1, pNT8.SendOrderData_NT8(pOrder));
            Assert.Equal(6002.75, Server.LastPost("sendOrder").GetProperty("AverageFillPrice").GetDouble());
            // A refusal other than the stop text is a plain failure
            Assert.Equal(0, Server.Use(new PlatformTransmitComManager(3, "8.1", 5), "").SendOrderData_NT8(pOrder));

            // Once the key is claimed elsewhere, both order senders return -1 instead of 1, the
            // same stop code that SendInitialize gives.
            Server.ClaimKeyElsewhere("key-nt");
            Assert.Equal(-1, pNT7.SendOrderData_NT7(pOrder));
            Assert.Equal(-1, pNT8.SendOrderData_NT8(pOrder));
        }

        [Fact]
        public void TSAndMTOrdersPostTheirOwnKeysAndEasternTicksAndReturnTheReply()
        {
            // All three managers share one fresh key. The expected replies number the orders 1, 2
            // and 3 in call order, so reordering these calls changes the expected texts.
            PlatformTransmitComManager pTS9 = Server.Use(new PlatformTransmitComManager(4, "9.5", 5), "key-tsmt");
            PlatformTransmitComManager pMT4 = Server.Use(new PlatformTransmitComManager(5, "4.0", 5), "key-tsmt");
            PlatformTransmitComManager pMT5 = Server.Use(new PlatformTransmitComManager(6, "5.0", 5), "key-tsmt");
            // 14:00 UTC on 1 June is 10:00 Eastern daylight time; 15:00 UTC on 15 January is 10:00
            // Eastern standard time
            COM_Order pOrder = new COM_Order
            {
                msAccountId = "TS-1", msAccountNumber = "MT4-1", msAccountLogin = "MT5-1", msSymbol = "EURUSD",
                mnFilledTime = new DateTime(2026, 6, 1, 14, 0, 0, DateTimeKind.Utc),
                mnTime = new DateTime(2026, 1, 15, 15, 0, 0, DateTimeKind.Utc),
                mdLots = 0.5, mnDealTicket = 77, mdVolume = 0.3
            };

            Assert.Equal("|O|Order 1 received for EURUSD", pTS9.SendOrderData_TS9(pOrder));
            JsonElement pPost = Server.LastPost("sendOrder");
            Assert.Equal("TS-1", pPost.GetProperty("AccountId").GetString());
            // FilledTime is posted as the Ticks of the Eastern wall-clock time with no kind: 14:00
            // UTC in June becomes 10:00, which is UTC minus four hours.
            Assert.Equal(new DateTime(2026, 6, 1, 10, 0, 0).Ticks, pPost.GetProperty("FilledTime").GetInt64());

            Assert.Equal("|O|Order 2 received for EURUSD", pMT4.SendOrderData_MT4(pOrder));
            pPost = Server.LastPost("sendOrder");
            Assert.Equal("MT4-1", pPost.GetProperty("AccountNumber").GetString());
            Assert.Equal(0.5, pPost.GetProperty("Lots").GetDouble());
            // In January the offset is five hours, so 15:00 UTC becomes 10:00, and MT4 posts it
            // under Time.
            Assert.Equal(new DateTime(2026, 1, 15, 10, 0, 0).Ticks, pPost.GetProperty("Time").GetInt64());

            Assert.Equal("|O|Order 3 received for EURUSD", pMT5.SendOrderData_MT5(pOrder));
            pPost = Server.LastPost("sendOrder");
            Assert.Equal("MT5-1", pPost.GetProperty("AccountLogin").GetString());
            Assert.Equal(77, pPost.GetProperty("DealTicket").GetInt64());
            Assert.Equal(0.3, pPost.GetProperty("Volume").GetDouble());
            Assert.Equal(new DateTime(2026, 1, 15, 10, 0, 0).Ticks, pPost.GetProperty("Time").GetInt64());
        }

        [Fact]
        public void NT7PositionSyncReturnsTwoForALongReplyAndZeroWithoutAccounts()
        {
            PlatformTransmitComManager pManager = Server.Use(new PlatformTransmitComManager(2, "7.0", 5), "key-pos-nt");
            List<COM_Position> lstPositions = new List<COM_Position> { new COM_Position { msAccount = "Sim101", mdAvgPrice = 10.5 } };

            // One account with one position yields 2. The positions go out as an array under
            // PositionSync, each with its AvgPrice.
            Assert.Equal(2, pManager.SendPositionData_NT7(new List<string> { "Sim101" }, lstPositions));
            Assert.Equal(10.5, Server.LastPost("sendPosition").GetProperty("Positions")[0].GetProperty("AvgPrice").GetDouble());

            // Taking the count first shows that an empty account list returns 0 without posting
            // anything.
            int nPosts = Server.mpService.mlstReceived.Count;
            Assert.Equal(0, pManager.SendPositionData_NT7(new List<string>(), lstPositions));
            Assert.Equal(nPosts, Server.mpService.mlstReceived.Count);
        }

        [Fact]
        public void TS9PositionSyncTakesEachAccountEndedBySeparator()
        {
            PlatformTransmitComManager pManager = Server.Use(new PlatformTransmitComManager(4, "9.5", 5), "key-pos-ts");
            List<COM_Position> lstPositions = new List<COM_Position>();

            // Only an account followed by " | " is taken. "A1 | B2" drops the trailing B2, and an
            // empty string gives "NOK".
            Assert.Equal("|P|0 positions synced for A1, B2", pManager.SendPositionData_TS9("A1 | B2 | ", lstPositions));
            Assert.Equal("|P|0 positions synced for A1", pManager.SendPositionData_TS9("A1 | B2", lstPositions));
            Assert.Equal("NOK", pManager.SendPositionData_TS9("", lstPositions));
        }

        [Fact]
        public void FailedPositionPostsBackOffUntilTheRetryLimitPasses()
        {
            PlatformTransmitComManager pManager = Server.Use(new PlatformTransmitComManager(4, "9.5", 5), "key-backoff");
            // The address is a free port with no listener, so every post fails to connect.
            pManager.msWebServiceName_Simulated = "http://127.0.0.1:" + Server.FreePort() + "/";

            List<string> lstResults = Enumerable.Range(1, 6).Select(n => pManager.SendPositionData_TS9("A1 | ", new List<COM_Position>())).ToList();

            // Calls one and two fail and return some text other than NOK. Calls three to five
            // return NOK, and call six tries again.
            Assert.Equal(new[] { false, false, true, true, true, false }, lstResults.Select(s => s == "NOK"));
            // The calls that really try and fail return a non-empty text, not an empty string.
            Assert.All(new[] { 0, 1, 5 }, i => Assert.NotEqual("", lstResults[i]));
        }

        [Fact]
        public void AnEmptyDescriptionFollowedByFurtherKeysLeavesNoError()
        {
            HttpListener pListener = new HttpListener();
            string sAddress = "http://127.0.0.1:" + Server.FreePort() + "/";
            pListener.Prefixes.Add(sAddress);
            pListener.Start();
            // The listener answers only the first request. Its reply has an empty ErrorDescription
            // followed by further keys, and the manager must still return "" for it.
            Task.Run(() =>
            {
                HttpListenerContext pContext = pListener.GetContext();
                byte[] abAnswer = Encoding.UTF8.GetBytes("{\"OK\":true,\"ErrorTitle\":\"\",\"ErrorDescription\":\"\",\"ElapsedTime\":\"0.012\"}\n");
                pContext.Response.OutputStream.Write(abAnswer, 0, abAnswer.Length);
                pContext.Response.Close();
            });
            PlatformTransmitComManager pManager = Server.Use(new PlatformTransmitComManager(4, "9.5", 5), "key-empty");
            pManager.msWebServiceName_Simulated = sAddress;

            Assert.Equal("", pManager.SendOrderData_TS9(new COM_Order { msSymbol = "EURUSD" }));
            pListener.Close();
        }

        [Fact]
        public void ResponseLinesTurnTheReplyMarkersIntoHeaders()
        {
            PlatformTransmitComManager pManager = Server.Use(new PlatformTransmitComManager(3, "8.1", 5), "key-resp");

            pManager.SendOrderData_NT8(new COM_Order { msInstrument = "NQ 03-27", mnTime = new DateTime(2026, 3, 2, 9, 30, 0) });
            // Passing null with the response log type formats the last reply. Its "|O|" marker
            // becomes the "C2 | ORD | RESP | " header and the line ends with "||".
            Assert.Equal("C2 | ORD | RESP | Order 1 received for NQ 03-27||", pManager.logToPT(null, LogType.ORDEREXE_PT_Resp));

            pManager.SendPositionData_NT8(new List<string> { "Sim101" }, new List<COM_Position>());
            // The "|P|" marker of a position reply becomes "C2 | POS | SYNC | " in the same way.
            Assert.Equal("C2 | POS | SYNC | 0 positions synced for Sim101||", pManager.logToPT(null, LogType.POSSYNC_PT_Resp));
        }
    }
}
