// Stand-in for the trade-signal web service that PlatformTransmitCom posts to. The real service can't
// be had here, so this small HTTP listener answers the four endpoints from what is posted: it keeps
// which IP address holds each C2APIKey, numbers each key's orders and counts the synced positions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;

public class SimulatedWebService
{
    // Endpoint name and request body of every post, in the order they came
    public List<(string sName, string sBody)> mlstReceived = new List<(string sName, string sBody)>();

    private HttpListener mpListener = null;
    private Dictionary<string, string> mdicKeyHolder = new Dictionary<string, string>();
    private Dictionary<string, int> mdicOrderCount = new Dictionary<string, int>();

    public static void Main(string[] args)
    {
        int nPort = (args.Length > 0 ? int.Parse(args[0]) : 8088);

        new SimulatedWebService().Start(nPort);
        Console.WriteLine("Simulated web service on http://127.0.0.1:" + nPort + "/");

        Thread.Sleep(Timeout.Infinite);
    }

    public void Start(int nPort)
    {
        mpListener = new HttpListener();
        mpListener.Prefixes.Add("http://127.0.0.1:" + nPort + "/");
        mpListener.Start();

        new Thread(listen) { IsBackground = true }.Start();
    }

    // Answers one request at a time while the listener runs
    private void listen()
    {
        while (true)
        {
            HttpListenerContext pContext;
            try
            {
                pContext = mpListener.GetContext();
            }
            catch (Exception)
            {
                return;
            }

            string sName = pContext.Request.Url.Segments.Last().Trim('/');
            string sBody = new StreamReader(pContext.Request.InputStream, Encoding.UTF8).ReadToEnd();

            mlstReceived.Add((sName, sBody));
            Console.WriteLine(sName + " " + sBody);

            byte[] abAnswer = Encoding.UTF8.GetBytes(answer(sName, sBody) + "\n");
            pContext.Response.StatusCode = 200;
            pContext.Response.ContentType = "application/json";
            pContext.Response.OutputStream.Write(abAnswer, 0, abAnswer.Length);
            pContext.Response.Close();
        }
    }

    private string answer(string sName, string sBody)
    {
        if (sName != "sendInitialize" && sName != "sendDeinitialize" && sName != "sendOrder" && sName != "sendPosition")
            return reply(false, "Unknown endpoint " + sName);

        JsonElement pRoot;
        try
        {
            pRoot = JsonDocument.Parse(sBody).RootElement;
        }
        catch (JsonException je)
        {
            return reply(false, je.Message);
        }

        // Order and position posts hold their values inside "Order" or "PositionSync"
        JsonElement pData = property(pRoot, "Order") ?? property(pRoot, "PositionSync") ?? pRoot;
        string sKey = text(pData, "C2APIKey");
        string sAddress = text(pData, "IPAddress");

        if (sKey.Length == 0)
            return reply(false, "C2APIKey is empty");

        string sHolder = null;
        mdicKeyHolder.TryGetValue(sKey, out sHolder);

        if (sName == "sendInitialize" || sName == "sendDeinitialize")
        {
            //0: this address takes the key, 1: running, 2 and deinitialize: stopped
            string sStatus = (sName == "sendDeinitialize" ? "2" : text(pData, "IPAddressStatus"));

            if (sStatus == "0")
            {
                mdicKeyHolder[sKey] = sAddress;
            }
            else if (sStatus == "1")
            {
                if (sHolder != null && sHolder != sAddress)
                    return reply(false, "IP Address conflict");

                mdicKeyHolder[sKey] = sAddress;
            }
            else if (sStatus == "2" && sHolder == sAddress)
            {
                mdicKeyHolder.Remove(sKey);
            }
            return reply(true, "");
        }

        if (sHolder != null && sHolder != sAddress)
            return reply(false, "Stop PlatformTransmit");

        if (sName == "sendOrder")
        {
            int nOrder = 0;
            mdicOrderCount.TryGetValue(sKey, out nOrder);
            mdicOrderCount[sKey] = ++nOrder;

            // NT orders name the symbol "Instrument"
            string sSymbol = text(pData, "Symbol");
            if (sSymbol.Length == 0)
                sSymbol = text(pData, "Instrument");

            return reply(true, "|O|Order " + nOrder + " received for " + sSymbol);
        }

        JsonElement? pPositions = property(pData, "Positions");
        JsonElement? pAccounts = property(pData, "ActiveAccounts");
        int nPositions = (pPositions?.ValueKind == JsonValueKind.Array ? pPositions.Value.GetArrayLength() : 0);
        IEnumerable<string> lstAccounts = (pAccounts?.ValueKind == JsonValueKind.Array ? pAccounts.Value.EnumerateArray().Select(a => a.ToString()) : new string[0]);

        return reply(true, "|P|" + nPositions + " positions synced for " + String.Join(", ", lstAccounts));
    }

    private static JsonElement? property(JsonElement pObject, string sName)
    {
        JsonElement pValue;
        if (pObject.ValueKind == JsonValueKind.Object && pObject.TryGetProperty(sName, out pValue))
            return pValue;

        return null;
    }

    private static string text(JsonElement pObject, string sName)
    {
        return property(pObject, sName)?.ToString() ?? "";
    }

    // One compact line: the library finds "OK":true and reads the description up to the next double
    // quote, so the description holds none
    private static string reply(bool bOk, string sDescription)
    {
        return "{\"OK\":" + (bOk ? "true" : "false") + ",\"ErrorTitle\":\"" + (bOk ? "" : "Error") + "\",\"ErrorDescription\":\"" + sDescription.Replace("\"", "'") + "\"}";
    }
}
