using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using PlatformTransmitCom;

namespace PlatformTransmitCom.Tests
{
    // One simulated web service on a free port for all the tests
    internal static class Server
    {
        public static SimulatedWebService mpService = new SimulatedWebService();
        public static string msAddress;

        static Server()
        {
            int nPort = FreePort();
            mpService.Start(nPort);
            msAddress = "http://127.0.0.1:" + nPort + "/";
        }

        public static int FreePort()
        {
            TcpListener pListener = new TcpListener(IPAddress.Loopback, 0);
            pListener.Start();
            int nPort = ((IPEndPoint)pListener.LocalEndpoint).Port;
            pListener.Stop();
            return nPort;
        }

        // Points the manager at the simulated service, as a platform does
        public static T Use<T>(T pManager, string sKey) where T : PlatformTransmitComManager
        {
            pManager.mbSendToWebServerLive = false;
            pManager.msWebServiceName_Simulated = msAddress;
            pManager.msC2APIKey = sKey;
            return pManager;
        }

        // The values inside "Order" or "PositionSync" of the last post to the endpoint
        public static JsonElement LastPost(string sName)
        {
            JsonElement pRoot = JsonDocument.Parse(mpService.mlstReceived.Last(r => r.sName == sName).sBody).RootElement;
            JsonElement pData;
            if (pRoot.TryGetProperty("Order", out pData) || pRoot.TryGetProperty("PositionSync", out pData))
                return pData;
            return pRoot;
        }

        // Another computer takes the key, as its platform's first initialize does
        public static void ClaimKeyElsewhere(string sKey)
        {
            string sBody = "{\"C2APIKey\":\"" + sKey + "\",\"IPAddress\":\"OTHER-PC\",\"IPAddressStatus\":0}";
            using (HttpClient pClient = new HttpClient())
                pClient.PostAsync(msAddress + "sendInitialize", new StringContent(sBody, Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
        }
    }
}
