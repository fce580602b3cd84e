/*
 * Sends a trading platform's order fills and position snapshots to a remote JSON web service, and
 * keeps the local state that needs: an INI file with the API key and a dialog flag, a folder per
 * source under the user's application data, and four log files in that folder. Each platform's
 * Send method builds its JSON body by string joining and hands it to
 * postJsonToPlatformTransmitServer. That method posts to the live or simulated base address and
 * leaves the server's error text in the static msLastError. The Send method then turns the boolean
 * result and that text into a return code, or returns the text itself. Position sends share a
 * failure back-off counter that skips posts for a number of cycles after repeated failures, and
 * logToPT turns msLastError or an order into log lines that the addToLogFile helpers append.
 * computeFilePath, which both constructors run, must come before any file or log call, since it
 * sets the static folder and INI path those use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

using System.Net;
using System.IO;
using System.Reflection;
using System.Globalization;






namespace PlatformTransmitCom
{
    /// <summary>
    /// Per-instance fields hold the API key, source, versions, send switches and back-off counters.
    /// Folder paths, the instance count, the instance id and the last server error are static and
    /// shared by every instance, so an instance built for another source replaces the folder, and
    /// any post replaces the error text.
    /// </summary>
    public class PlatformTransmitComManager
    {
        //#      ok: parsed ok (value is either 'true' or 'false') 
        //#signalid : used to stringify the order response we get from the server(helpful for debugging)
        //#systemid : used to stringify the order response we get from the server(helpful for debugging)
        //#platform : used to stringify the order response we get from the server(helpful for debugging)
        //#typeofsymbol : used to stringify the order response we get from the server(helpful for debugging)
        //#market : used to stringify the order response we get from the server(helpful for debugging)
        //#symbol : used to stringify the order response we get from the server(helpful for debugging)
        //#expiresat : used to stringify the order response we get from the server(helpful for debugging)
        //#duration : used to stringify the order response we get from the server(helpful for debugging)
        //#quant : used to stringify the order response we get from the server(helpful for debugging)
        //#action : used to stringify the order response we get from the server(helpful for debugging)
        //#error : error string from the server, or empty string if no error
        //#details : details about the error, or empty string if no details
        //#elapsed_time : mostly a helpful debugging number, shows response time



        private static bool isLoggerInitialized=false;

        internal static bool mbConnectedWorking = false;
        /// <summary>
        /// Filled from the INI file and written back to it; it is placed between quotes in every
        /// JSON body as C2APIKey.
        /// </summary>
        public string msC2APIKey = "";
        /// <summary>
        /// Cache for localIPAddress. An empty result leaves it empty, so the lookup runs again on
        /// the next send.
        /// </summary>
        private string msLocalIPAddress = "";
        /// <summary>
        /// Shared by all instances; computeFilePath sets it to the last 12 characters of a new GUID
        /// string only when asked to, and otherwise leaves it unchanged.
        /// </summary>
        protected static string msInstanceId = "";
        /// <summary>
        /// Chooses the folder name through sourceToString and the branch logToPT takes, and is sent
        /// as Source. Both constructors overwrite the 99 default, which sourceToString would map to
        /// an empty folder name.
        /// </summary>
        internal int meSource = 99;     //C2NT7 = 2, C2NT8 = 3, C2TS9 = 4, C2MT4 = 5, C2MT5 = 6, C2TS10 = 7
        /// <summary>
        /// Set only by the three-argument constructor; with the two-argument one, SourceVersion
        /// goes out as an empty string.
        /// </summary>
        private string msSourceVersion = "";
        /// <summary>
        /// Taken from the assembly's full name by getVersionFromAssemblyFullName, again only in the
        /// three-argument constructor.
        /// </summary>
        private string msPlatformTransmitVersion = "";
        /// <summary>
        /// Fixed subfolder under the user's application data; computeFilePath appends the source's
        /// own folder name to it.
        /// </summary>
        private static string msFolderName = "PlatformTransmit";
        /// <summary>
        /// Static, so it holds the folder of whichever source computeFilePath ran for last; the INI
        /// file and all log files are placed here.
        /// </summary>
        public static string msFolder = "";
        private static string msIniFileName = "PlatformTransmitConfig.ini";
        /// <summary>
        /// Set by computeFilePath only once the folder exists, so it keeps its previous value,
        /// empty at first, when it does not.
        /// </summary>
        public static string msIniFile = "";
        /// <summary>
        /// Running count changed by platformTransmitInstanceExists and shared by everything in the
        /// process.
        /// </summary>
        private static int mnInstancesCount = 0;

        /// <summary>
        /// When false, the order Send methods return 0 or msNOK without building or posting a body.
        /// </summary>
        private bool mbSendOrders = true;
        /// <summary>
        /// When false, the position Send methods return before the back-off counter is touched.
        /// </summary>
        private bool mbSendPositions = true;

        public bool mbDoNotShowDialogInitialization = false;    //Don't do the Platform Transmit initialization dialog

        /// <summary>
        /// Static and shared. postJsonToPlatformTransmitServer clears it, then fills it with the
        /// reply's ErrorDescription value or an exception message, and the Send methods and logToPT
        /// read it right after the post.
        /// </summary>
        private static string msLastError = "";
        /// <summary>
        /// SendInitialize compares msLastError with this text for an exact match when reporting a
        /// running status.
        /// </summary>
        private static string msIPConflict = "IP Address conflict";
        /// <summary>
        /// After each post, any error text that contains this phrase is cut down to exactly this
        /// phrase, so the Send methods can test it with equality.
        /// </summary>
        private static string msStopPT = "Stop PlatformTransmit";
        /// <summary>
        /// Returned by the string-returning Send methods when sending is switched off, skipped by
        /// the back-off, or there are no accounts to send.
        /// </summary>
        private static string msNOK = "NOK";

        public bool mbSendToWebServerLive = true;  //To Live webservice. when false To Simulated webservice
        /// <summary>
        /// Base address for live posts; an endpoint name such as sendOrder is appended directly, so
        /// the value has to end with a slash.
        /// </summary>
        private string msWebServiceName_Live = "https://platformtransmit-v2.service.example:8090/";
        /// <summary>
        /// Used in place of the live base when mbSendToWebServerLive is false, and appended to in
        /// the same way.
        /// </summary>
        public string msWebServiceName_Simulated = "http://127.0.0.1:8088/";
        /// <summary>
        /// The order that logToPT describes for sources 4 to 7; sources 2 and 3 take their order
        /// from logToPT's argument instead. While it is null, those branches add no order details.
        /// </summary>
        protected COM_Order mOrderDataToSend = null;
        protected List<COM_Position> mPositionsDataToSend = new List<COM_Position>();

        /// <summary>
        /// Number of calls, counted from the first failure, during which position sends stay
        /// skipped. It is 0 from the two-argument constructor, and any value below 3 means no call
        /// is ever skipped.
        /// </summary>
        private int mnSendPositionFailCyclesUntilRetry = 0;
        /// <summary>
        /// 0 means no failure is pending. A failed position post sets it to 1, and each later call
        /// raises it by one; SendPositionData_NT7 traces the full cycle.
        /// </summary>
        private int mnSendPositionFailCyclesFromFail = 0;

        /// <summary>
        /// Sets the shared folder and INI path for source, optionally a new instance id, and then
        /// the source. Both versions stay empty and the retry limit stays 0, so the position
        /// back-off never skips a call.
        /// </summary>
        public PlatformTransmitComManager(int source, bool createInstanceId)
        {
            computeFilePath(source, createInstanceId);

            this.meSource = source;
        }

        /// <summary>
        /// Sets the shared paths without making an instance id, then fills in both version strings
        /// and the retry limit used by the position back-off.
        /// </summary>
        public PlatformTransmitComManager(int source, string sourceVersion, int nSendPositionFailCyclesUntilRetry)
        {
            computeFilePath(source, false);

            this.meSource = source;
            this.msSourceVersion = sourceVersion;
            // GetType gives the runtime type, so a subclass defined in another assembly reports
            // that assembly's version.
            this.msPlatformTransmitVersion = getVersionFromAssemblyFullName(this.GetType().Assembly.FullName);

            mnSendPositionFailCyclesUntilRetry = nSendPositionFailCyclesUntilRetry;
        }

        /// <summary>
        /// Reports whether an instance was counted before this call, then moves the count. Example:
        /// from 0, a call with true returns false and leaves 1; a second call with true returns
        /// true and leaves 2; a call with false then returns true and leaves 1.
        /// </summary>
        public static bool platformTransmitInstanceExists(bool bAdd)
        {
            bool bExists = mnInstancesCount>0;

            if (bAdd)
                mnInstancesCount++;
            else
                mnInstancesCount--;

            return bExists;
        }

        /// <summary>
        /// Loads the API key and dialog flag after resetting both, so a missing file or line gives
        /// an empty key and false. A line counts only if it starts with the tag, a colon and one
        /// space, and a later matching line overrides an earlier one.
        /// </summary>
        public void getLiteComDataFromIniFile()
        {
            this.msC2APIKey = "";
            this.mbDoNotShowDialogInitialization=false;

            if (!File.Exists(msIniFile))
                return;

            string[] msRead = File.ReadAllLines(msIniFile);
            string msTagToRead = "";

            foreach (string msThisLine in msRead)
            {
                msTagToRead = "C2APIKey";
                if (msThisLine.IndexOf(msTagToRead + ": ") == 0)
                {
                    // Skips the tag plus the colon and space. Example: C2APIKey: abc has the tag's
                    // 8 characters plus 2, so the value starts at index 10 and reads abc.
                    this.msC2APIKey = msThisLine.Substring(msTagToRead.Length + 2);
                }
                else
                {
                    msTagToRead = "DoNotShowDialogInitialization";
                    if (msThisLine.IndexOf(msTagToRead + ": ") == 0)
                    {
                        // Any value other than no, compared without case, sets the flag, an empty
                        // value included: Yes gives true, NO gives false.
                        this.mbDoNotShowDialogInitialization = msThisLine.Substring(msTagToRead.Length + 2).ToLower() != "no";
                    }
                }
            }
            return;
        }



        /// <summary>
        /// Writes the current key and dialog flag into the INI file, first creating an empty file
        /// when there is none. An existing line for a value is replaced in place and other lines
        /// are kept; a missing line is appended. Needs msIniFile from computeFilePath.
        /// </summary>
        public void setLiteComDataToIniFile()
        {
            if (!File.Exists(msIniFile))
            {
                // File.Create returns an open stream, which is closed at once so the read and the
                // write below can open the file.
                FileStream fs = File.Create(msIniFile);
                if(fs!=null)
                    fs.Close();
            }

            if (!File.Exists(msIniFile))
                return;

            string fileData = File.ReadAllText(msIniFile);
            string msLastValue = "";
            string msValueToChange = "";

            msValueToChange="C2APIKey: ";

            // The tag is searched anywhere in the text, not only at the start of a line as the
            // readers require.
            int nIndex=fileData.IndexOf(msValueToChange);
            // From here msValueToChange holds the whole new line, the tag followed by the current
            // key.
            msValueToChange+=this.msC2APIKey;

            if (nIndex >= 0)
            {
                // The old line runs up to the next CR or LF, or to the end of the file when the key
                // sits on the last line with no line end after it.
                int nIndex2=fileData.IndexOfAny(new char[] { '\r', '\n' }, nIndex);
                if (nIndex2 < 0)
                    nIndex2 = fileData.Length;
                msLastValue = fileData.Substring(nIndex, nIndex2 - nIndex);
                // String.Replace swaps every occurrence of the old line text. Example: C2APIKey:
                // old followed by CRLF, with the key now new, becomes C2APIKey: new followed by
                // the same CRLF.
                fileData = fileData.Replace(msLastValue, msValueToChange);
            }
            else
            {
                // A last line with no line end gets one first, so the key starts a line of its own.
                if (fileData.Length > 0 && !fileData.EndsWith("\n"))
                    fileData += Environment.NewLine;
                // Appended lines end with the platform newline, so the next value starts on a line
                // of its own.
                fileData = fileData + msValueToChange + Environment.NewLine;
            }



            msValueToChange = "DoNotShowDialogInitialization: ";

            nIndex = fileData.IndexOf(msValueToChange);
            // The flag is stored as yes or no, which both INI readers read back as true and false.
            msValueToChange += (this.mbDoNotShowDialogInitialization ? "yes" : "no");

            if (nIndex >= 0)
            {
                int nIndex2 = fileData.IndexOfAny(new char[] { '\r', '\n' }, nIndex);
                if (nIndex2 < 0)
                    nIndex2 = fileData.Length;
                msLastValue = fileData.Substring(nIndex, nIndex2 - nIndex);
                // Same in-place replacement as for the key, run on the text that already holds the
                // updated key line.
                fileData = fileData.Replace(msLastValue, msValueToChange);
            }
            else
            {
                if (fileData.Length > 0 && !fileData.EndsWith("\n"))
                    fileData += Environment.NewLine;
                fileData = fileData + msValueToChange + Environment.NewLine;
            }


            // The whole text is written back in one call, replacing the file's earlier content.
            File.WriteAllText(msIniFile, fileData);
            return;
        }




        //NT7 and TS9 use these three functions
        public void getComDataFromIniFile()
        {
            // Same reading rules as getLiteComDataFromIniFile: both values are reset first, then
            // set from lines that start with the tag, a colon and a space.
            this.msC2APIKey = "";
            this.mbDoNotShowDialogInitialization = false;

            if (!File.Exists(msIniFile))
                return;

            string[] msRead = File.ReadAllLines(msIniFile);
            string msTagToRead = "";

            foreach (string msThisLine in msRead)
            {
                msTagToRead = "C2APIKey";
                if (msThisLine.IndexOf(msTagToRead + ": ") == 0)
                {
                    this.msC2APIKey = msThisLine.Substring(msTagToRead.Length + 2);
                }
                else
                {
                    msTagToRead = "DoNotShowDialogInitialization";
                    if (msThisLine.IndexOf(msTagToRead + ": ") == 0)
                    {
                        this.mbDoNotShowDialogInitialization = msThisLine.Substring(msTagToRead.Length + 2).ToLower() != "no";
                    }
                }
            }
            return;
        }





        /// <summary>
        /// Sets the shared folder and INI path for one source, and can start a new instance id. The
        /// folder is the user's application data, then PlatformTransmit, then the source's name,
        /// for example PlatformTransmit\c2nt8 for source 3, and it is created when missing. Because
        /// the fields are static, each call replaces the paths for every instance.
        /// </summary>
        public static void computeFilePath(int source, bool createInstanceId)
        {
            if (createInstanceId)
            {
                // A GUID string has 36 characters with hyphens, so the cut keeps its final group
                // of 12 hex digits.
                msInstanceId = Guid.NewGuid().ToString();
                if (msInstanceId.Length > 12)
                    msInstanceId = msInstanceId.Substring(msInstanceId.Length - 12);
            }

            // A source without a folder name leaves the path ending in a backslash, so the
            // PlatformTransmit folder itself is used.
            msFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + msFolderName + "\\" + sourceToString(source);
            if (!Directory.Exists(msFolder) && !String.IsNullOrEmpty(msFolder))
                Directory.CreateDirectory(msFolder);


            // If the folder still does not exist, msIniFile keeps whatever value it had before.
            if (Directory.Exists(msFolder))
                msIniFile = msFolder + "\\" + msIniFileName;
        }

        /// <summary>
        /// Announces this client's status and reports only one outcome. It returns -1 when the
        /// status is 1 and the reply's description is exactly the IP conflict text, and 1
        /// otherwise, also when the post fails. Statuses 0 and 2 always return 1.
        /// </summary>
        public int SendInitialize(int nStatus)      //0: Attempting to initialize, 1: Initialized and running, 2: Stopped
        {
            int nReturn = 1;

            string sData = "{";
            sData += "\"C2APIKey\":\"" + this.msC2APIKey + "\",";
            // Source and the status go in as bare numbers; the key, versions and address go in
            // between quotes.
            sData += "\"Source\":" + this.meSource.ToString() + ",";
            sData += "\"SourceVersion\":\"" + this.msSourceVersion + "\",";
            sData += "\"PlatformTransmitVersion\":\"" + this.msPlatformTransmitVersion + "\",";
            sData += "\"IPAddress\":\"" + this.localIPAddress() + "\",";
            sData += "\"IPAddressStatus\":" + nStatus.ToString();
            sData += "}";


            // The post's own result is not kept; only msLastError, which the post refreshes, is
            // tested below.
            postJsonToPlatformTransmitServer("sendInitialize", sData);

            if (nStatus == 1 && msLastError == msIPConflict)
                nReturn = -1;

            return nReturn;
        }

        /// <summary>
        /// Tells the service the client is stopping, with the same fields as SendInitialize minus
        /// the status. Nothing is returned, though msLastError is still refreshed for logToPT.
        /// </summary>
        public void SendDeinitialize()
        {
            string sData = "{";
            sData += "\"C2APIKey\":\"" + this.msC2APIKey + "\",";
            sData += "\"Source\":" + this.meSource.ToString() + ",";
            sData += "\"SourceVersion\":\"" + this.msSourceVersion + "\",";
            sData += "\"PlatformTransmitVersion\":\"" + this.msPlatformTransmitVersion + "\",";
            sData += "\"IPAddress\":\"" + this.localIPAddress() + "\"";
            sData += "}";


            postJsonToPlatformTransmitServer("sendDeinitialize", sData);
        }

        /// <summary>
        /// Posts one order in the NT7 layout inside an Order object and maps the outcome to a code.
        /// It returns 1 when the reply said OK true, -1 when the error text is the stop phrase, and
        /// 0 for any other failure or when order sending is off. The order must not be null.
        /// </summary>
        public int SendOrderData_NT7(COM_Order order)
        {
            if (!this.mbSendOrders)
                return 0;

            string msData = "{";
            msData += "\"Order\":{";
            msData += "\"C2APIKey\":\"" + this.msC2APIKey + "\",";
            msData += "\"Source\":" + this.meSource.ToString() + ",";
            msData += "\"SourceVersion\":\"" + this.msSourceVersion + "\",";
            msData += "\"PlatformTransmitVersion\":\"" + this.msPlatformTransmitVersion + "\",";
            msData += "\"IPAddress\":\"" + this.localIPAddress() + "\",";
            msData += "\"Account\":\"" + order.msAccount + "\",";
            // Invariant culture keeps a dot as the decimal mark, so a price of 1234.5 is written
            // as 1234.5 even where the local culture uses a comma, which JSON needs.
            msData += "\"AvgFillPrice\":" + order.mdAvgFillPrice.ToString(CultureInfo.InvariantCulture) + ",";
            msData += "\"ExecutionId\":\"" + order.msExecutionId + "\",";
            msData += "\"Instrument\":\"" + order.msInstrument + "\",";
            msData += "\"InstrumentType\":" + order.meInstrumentType.ToString() + ",";
            msData += "\"MarketPosition\":" + order.meMarketPosition.ToString() + ",";
            msData += "\"OrderAction\":" + order.meOrderAction.ToString() + ",";
            msData += "\"OrderId\":\"" + order.msOrderId + "\",";
            msData += "\"OrderType\":" + order.meOrderType.ToString() + ",";
            msData += "\"PositionQuantity\":" + order.mnPositionQuantity.ToString() + ",";
            msData += "\"Purpose\":" + order.mePurpose.ToString() + ",";
            msData += "\"Quantity\":" + order.mnQuantity.ToString() + ",";
            // Time goes out as a bare integer: the ticks of the Eastern wall-clock time from
            // getDateTimeTransformed.
            msData += "\"Time\":" + this.getDateTimeTransformed(order.mnTime).ToString();
            // The two braces close the Order object and then the outer object.
            msData += "}}";
            bool bOk = postJsonToPlatformTransmitServer("sendOrder", msData);

            int nReturn = 1;
            if (!bOk)
            {
                // The post has already cut any text containing the stop phrase down to exactly
                // that phrase, so equality is enough here.
                if (msLastError == msStopPT)
                    nReturn = -1;
                else
                    nReturn = 0;
            }


            return nReturn;
        }//SendOrderData





        /// <summary>
        /// Same flow and codes as SendOrderData_NT7, except that the fill price is read from
        /// mdAverageFillPrice and sent as AverageFillPrice.
        /// </summary>
        public int SendOrderData_NT8(COM_Order order)
        {
            if (!this.mbSendOrders)
                return 0;

            string msData = "{";
            msData += "\"Order\":{";
            msData += "\"C2APIKey\":\"" + this.msC2APIKey + "\",";
            msData += "\"Source\":" + this.meSource.ToString() + ",";
            msData += "\"SourceVersion\":\"" + this.msSourceVersion + "\",";
            msData += "\"PlatformTransmitVersion\":\"" + this.msPlatformTransmitVersion + "\",";
            msData += "\"IPAddress\":\"" + this.localIPAddress() + "\",";
            msData += "\"Account\":\"" + order.msAccount + "\",";
            msData += "\"AverageFillPrice\":" + order.mdAverageFillPrice.ToString(CultureInfo.InvariantCulture) + ",";
            msData += "\"ExecutionId\":\"" + order.msExecutionId + "\",";
            msData += "\"Instrument\":\"" + order.msInstrument + "\",";
            msData += "\"InstrumentType\":" + order.meInstrumentType.ToString() + ",";
            msData += "\"MarketPosition\":" + order.meMarketPosition.ToString() + ",";
            msData += "\"OrderAction\":" + order.meOrderAction.ToString() + ",";
            msData += "\"OrderId\":\"" + order.msOrderId + "\",";
            msData += "\"OrderType\":" + order.meOrderType.ToString() + ",";
            msData += "\"PositionQuantity\":" + order.mnPositionQuantity.ToString() + ",";
            msData += "\"Purpose\":" + order.mePurpose.ToString() + ",";
            msData += "\"Quantity\":" + order.mnQuantity.ToString() + ",";
            msData += "\"Time\":" + this.getDateTimeTransformed(order.mnTime).ToString();
            msData += "}}";
            bool bOk = postJsonToPlatformTransmitServer("sendOrder", msData);

            int nReturn = 1;
            if (!bOk)
            {
                if (msLastError == msStopPT)
                    nReturn = -1;
                else
                    nReturn = 0;
            }


            return nReturn;
        }//SendOrderData







        /// <summary>
        /// Posts one order in the TS9 layout and returns msLastError as the post left it: the
        /// reply's ErrorDescription, an exception message, the stop phrase, or empty. msNOK comes
        /// back when order sending is off. The OK flag itself is not returned, so the caller works
        /// from the text alone.
        /// </summary>
        public string SendOrderData_TS9(COM_Order order)
        {
            if (!this.mbSendOrders)
                return msNOK;

            string msData = "{";
            msData += "\"Order\":{";
            msData += "\"C2APIKey\":\"" + this.msC2APIKey + "\",";
            msData += "\"Source\":" + this.meSource.ToString() + ",";
            msData += "\"SourceVersion\":\"" + this.msSourceVersion + "\",";
            msData += "\"PlatformTransmitVersion\":\"" + this.msPlatformTransmitVersion + "\",";
            msData += "\"IPAddress\":\"" + this.localIPAddress() + "\",";
            msData += "\"AccountId\":\"" + order.msAccountId + "\",";
            msData += "\"AvgFilledPrice\":" + order.mdAvgFilledPrice.ToString(CultureInfo.InvariantCulture) + ",";
            // In this layout FilledTime takes the place of Time and goes through the same Eastern
            // ticks conversion.
            msData += "\"FilledTime\":" + this.getDateTimeTransformed(order.mnFilledTime).ToString() + ",";
            msData += "\"OrderId\":\"" + order.msOrderId + "\",";
            msData += "\"OrderAction\":" + order.meOrderAction.ToString() + ",";
            msData += "\"OrderType\":" + order.meOrderType.ToString() + ",";
            msData += "\"PositionQuantity\":" + order.mnPositionQuantity.ToString() + ",";
            msData += "\"Purpose\":" + order.mePurpose.ToString() + ",";
            msData += "\"Quantity\":" + order.mnQuantity.ToString() + ",";
            msData += "\"SecurityType\":" + order.meSecurityType.ToString() + ",";
            // Symbol is the last field, so it has no trailing comma before the closing braces.
            msData += "\"Symbol\":\"" + order.msSymbol + "\"";
            msData += "}}";
            postJsonToPlatformTransmitServer("sendOrder", msData);

            return msLastError;
        }//SendOrderData





        /// <summary>
        /// Builds exactly the same body as SendOrderData_TS9, and only the Source value, taken from
        /// meSource, tells the two apart in the body.
        /// </summary>
        public string SendOrderData_TS10(COM_Order order)
        {
            if (!this.mbSendOrders)
                return msNOK;

            string msData = "{";
            msData += "\"Order\":{";
            msData += "\"C2APIKey\":\"" + this.msC2APIKey + "\",";
            msData += "\"Source\":" + this.meSource.ToString() + ",";
            msData += "\"SourceVersion\":\"" + this.msSourceVersion + "\",";
            msData += "\"PlatformTransmitVersion\":\"" + this.msPlatformTransmitVersion + "\",";
            msData += "\"IPAddress\":\"" + this.localIPAddress() + "\",";
            msData += "\"AccountId\":\"" + order.msAccountId + "\",";
            msData += "\"AvgFilledPrice\":" + order.mdAvgFilledPrice.ToString(CultureInfo.InvariantCulture) + ",";
            msData += "\"FilledTime\":" + this.getDateTimeTransformed(order.mnFilledTime).ToString() + ",";
            msData += "\"OrderId\":\"" + order.msOrderId + "\",";
            msData += "\"OrderAction\":" + order.meOrderAction.ToString() + ",";
            msData += "\"OrderType\":" + order.meOrderType.ToString() + ",";
            msData += "\"PositionQuantity\":" + order.mnPositionQuantity.ToString() + ",";
            msData += "\"Purpose\":" + order.mePurpose.ToString() + ",";
            msData += "\"Quantity\":" + order.mnQuantity.ToString() + ",";
            msData += "\"SecurityType\":" + order.meSecurityType.ToString() + ",";
            msData += "\"Symbol\":\"" + order.msSymbol + "\"";
            msData += "}}";
            postJsonToPlatformTransmitServer("sendOrder", msData);

            return msLastError;
        }//SendOrderData









        /// <summary>
        /// Posts one order in the MT4 layout, with lots and prices as invariant decimals and the
        /// ticket as a bare integer, and returns msLastError as SendOrderData_TS9 does.
        /// </summary>
        public string SendOrderData_MT4(COM_Order order)
        {
            if (!this.mbSendOrders)
                return msNOK;

            string msData = "{";
            msData += "\"Order\":{";
            msData += "\"C2APIKey\":\"" + this.msC2APIKey + "\",";
            msData += "\"Source\":" + this.meSource.ToString() + ",";
            msData += "\"SourceVersion\":\"" + this.msSourceVersion + "\",";
            msData += "\"PlatformTransmitVersion\":\"" + this.msPlatformTransmitVersion + "\",";
            msData += "\"IPAddress\":\"" + this.localIPAddress() + "\",";
            msData += "\"AccountNumber\":\"" + order.msAccountNumber + "\",";
            msData += "\"Expert\":\"" + order.msExpert + "\",";
            msData += "\"Lots\":" + order.mdLots.ToString(CultureInfo.InvariantCulture) + ",";
            msData += "\"OrderTicket\":" + order.mnOrderTicket.ToString() + ",";
            msData += "\"OrderType\":" + order.meOrderType.ToString() + ",";
            msData += "\"PositionLots\":" + order.mdPositionLots.ToString(CultureInfo.InvariantCulture) + ",";
            msData += "\"Price\":" + order.mdPrice.ToString(CultureInfo.InvariantCulture) + ",";
            msData += "\"Purpose\":" + order.mePurpose.ToString() + ",";
            msData += "\"Symbol\":\"" + order.msSymbol + "\",";
            msData += "\"SymbolCalcMode\":" + order.meSymbolCalcMode.ToString() + ",";
            msData += "\"Time\":" + this.getDateTimeTransformed(order.mnTime).ToString();
            msData += "}}";
            postJsonToPlatformTransmitServer("sendOrder", msData);

            return msLastError;
        }//SendOrderData

        /// <summary>
        /// Posts one deal in the MT5 layout, identified by deal ticket and deal type, with volumes
        /// and price as invariant decimals, and returns msLastError as SendOrderData_TS9 does.
        /// </summary>
        public string SendOrderData_MT5(COM_Order order)
        {
            if (!this.mbSendOrders)
                return msNOK;

            string msData = "{";
            msData += "\"Order\":{";
            msData += "\"C2APIKey\":\"" + this.msC2APIKey + "\",";
            msData += "\"Source\":" + this.meSource.ToString() + ",";
            msData += "\"SourceVersion\":\"" + this.msSourceVersion + "\",";
            msData += "\"PlatformTransmitVersion\":\"" + this.msPlatformTransmitVersion + "\",";
            msData += "\"IPAddress\":\"" + this.localIPAddress() + "\",";
            msData += "\"AccountLogin\":\"" + order.msAccountLogin + "\",";
            msData += "\"DealTicket\":" + order.mnDealTicket.ToString() + ",";
            msData += "\"DealType\":" + order.meDealType.ToString() + ",";
            msData += "\"Expert\":\"" + order.msExpert + "\",";
            msData += "\"OrderType\":" + order.meOrderType.ToString() + ",";
            msData += "\"PositionType\":" + order.mePositionType.ToString() + ",";
            msData += "\"PositionVolume\":" + order.mdPositionVolume.ToString(CultureInfo.InvariantCulture) + ",";
            msData += "\"Price\":" + order.mdPrice.ToString(CultureInfo.InvariantCulture) + ",";
            msData += "\"Purpose\":" + order.mePurpose.ToString() + ",";
            msData += "\"Symbol\":\"" + order.msSymbol + "\",";
            msData += "\"SymbolCalcMode\":" + order.meSymbolCalcMode.ToString() + ",";
            msData += "\"Time\":" + this.getDateTimeTransformed(order.mnTime).ToString() + ",";
            // Volume is the last field here, so Time above carries the separating comma instead.
            msData += "\"Volume\":" + order.mdVolume.ToString(CultureInfo.InvariantCulture);
            msData += "}}";
            postJsonToPlatformTransmitServer("sendOrder", msData);

            return msLastError;
        }//SendOrderData








        /// <summary>
        /// Posts a snapshot of positions for the listed accounts in the NT7 layout, behind a
        /// failure back-off. It returns 0 when sending is off, skipped or has no accounts, or when
        /// the post failed, and -1 on the stop phrase. It returns 1 on success, and 2 when the post
        /// succeeded but the reply still held a description longer than 10 characters.
        /// </summary>
        public int SendPositionData_NT7(List<string> activeAccounts, List<COM_Position> positions)
        {
            // Cleared before any early return, so a skipped or empty call leaves no earlier text
            // for logToPT to report.
            msLastError="";

            if (!this.mbSendPositions)
                return 0;

            // Back-off trace with a retry limit of 10. A failure sets the counter to 1, and the
            // next call raises it to 2 and still posts. If that post fails too, the counter stays
            // at 2, and the eight calls that raise it from 3 to 10 return 0 without posting. The
            // call that raises it to 11 resets it to 0 and posts again, and any success resets it
            // to 0.
            if (mnSendPositionFailCyclesFromFail > 0)
            {
                mnSendPositionFailCyclesFromFail++;

                if (mnSendPositionFailCyclesFromFail >= 3)
                {
                    // With a retry limit below 3 this test is false as soon as it is reached, so
                    // no call is skipped.
                    if (mnSendPositionFailCyclesFromFail <= mnSendPositionFailCyclesUntilRetry)
                        return 0;

                    mnSendPositionFailCyclesFromFail = 0;
                }
            }


            // An empty account list returns before the post, so it neither resets nor starts the
            // back-off.
            if (activeAccounts.Count == 0)
                return 0;


            string msData = "{";
            msData += "\"PositionSync\":{";
            msData += "\"C2APIKey\":\"" + this.msC2APIKey + "\",";
            msData += "\"Source\":" + this.meSource.ToString() + ",";
            msData += "\"SourceVersion\":\"" + this.msSourceVersion + "\",";
            msData += "\"PlatformTransmitVersion\":\"" + this.msPlatformTransmitVersion + "\",";
            msData += "\"IPAddress\":\"" + this.localIPAddress() + "\",";
            msData += "\"ActiveAccounts\":[";
            foreach (string ac in activeAccounts)
            {
                msData += "\"" + ac + "\",";
            }
            msData = msData.TrimEnd(new char[] { ',' });                //limpar a ultima virgula do ultimo item do array
            msData += "],";


            msData += "\"Positions\":[";
            foreach (COM_Position pos in positions)
            {
                msData += "{";
                msData += "\"Account\":\"" + pos.msAccount + "\",";
                msData += "\"AvgPrice\":" + pos.mdAvgPrice.ToString(CultureInfo.InvariantCulture) + ",";
                msData += "\"Instrument\":\"" + pos.msInstrument + "\",";
                msData += "\"InstrumentType\":" + pos.meInstrumentType.ToString() + ",";
                msData += "\"MarketPosition\":" + pos.meMarketPosition.ToString() + ",";
                msData += "\"Quantity\":" + pos.mnQuantity.ToString();
                // Every position object ends with a comma; the trim below removes the one after
                // the last object.
                msData += "},";
            }
            // With no positions nothing is trimmed, because the text then ends in an opening
            // bracket, and an empty Positions array is sent.
            msData = msData.TrimEnd(new char[] { ',' });                //limpar a ultima virgula do ultimo item do array
            msData += "]";
            msData += "}}";


            bool bOk = postJsonToPlatformTransmitServer("sendPosition", msData);


            if (bOk)
            {
                mnSendPositionFailCyclesFromFail = 0;
            }
            else
            {
                // Only a first failure sets the counter. A failure while the counter is already
                // running leaves it as it is, so the skip window counts from the first failure and
                // not from the latest one.
                if (mnSendPositionFailCyclesFromFail == 0)
                {
                    mnSendPositionFailCyclesFromFail++;
                }
            }

            
            int nReturn = 1;
            if (!bOk)
            {
                if (msLastError == msStopPT)
                    nReturn = -1;
                else
                    nReturn = 0;
            }
            else
            {
                // A successful reply can still carry ErrorDescription text, and more than 10
                // characters of it is reported as 2.
                if (msLastError.Length > 10)
                    nReturn = 2;
            }

            return nReturn;
        }//SendPositionData










        /// <summary>
        /// Same flow, back-off and return codes as SendPositionData_NT7; only the average price is
        /// read from mdAveragePrice and sent as AveragePrice.
        /// </summary>
        public int SendPositionData_NT8(List<string> activeAccounts, List<COM_Position> positions)
        {
            msLastError = "";

            if (!this.mbSendPositions)
                return 0;

            if (mnSendPositionFailCyclesFromFail > 0)
            {
                mnSendPositionFailCyclesFromFail++;

                if (mnSendPositionFailCyclesFromFail >= 3)
                {
                    if (mnSendPositionFailCyclesFromFail <= mnSendPositionFailCyclesUntilRetry)
                        return 0;

                    mnSendPositionFailCyclesFromFail = 0;
                }
            }


            if (activeAccounts.Count == 0)
                return 0;


            string msData = "{";
            msData += "\"PositionSync\":{";
            msData += "\"C2APIKey\":\"" + this.msC2APIKey + "\",";
            msData += "\"Source\":" + this.meSource.ToString() + ",";
            msData += "\"SourceVersion\":\"" + this.msSourceVersion + "\",";
            msData += "\"PlatformTransmitVersion\":\"" + this.msPlatformTransmitVersion + "\",";
            msData += "\"IPAddress\":\"" + this.localIPAddress() + "\",";
            msData += "\"ActiveAccounts\":[";
            foreach (string ac in activeAccounts)
            {
                msData += "\"" + ac + "\",";
            }
            msData = msData.TrimEnd(new char[] { ',' });                //limpar a ultima virgula do ultimo item do array
            msData += "],";


            msData += "\"Positions\":[";
            foreach (COM_Position pos in positions)
            {
                msData += "{";
                msData += "\"Account\":\"" + pos.msAccount + "\",";
                msData += "\"AveragePrice\":" + pos.mdAveragePrice.ToString(CultureInfo.InvariantCulture) + ",";
                msData += "\"Instrument\":\"" + pos.msInstrument + "\",";
                msData += "\"InstrumentType\":" + pos.meInstrumentType.ToString() + ",";
                msData += "\"MarketPosition\":" + pos.meMarketPosition.ToString() + ",";
                msData += "\"Quantity\":" + pos.mnQuantity.ToString();
                msData += "},";
            }
            msData = msData.TrimEnd(new char[] { ',' });                //limpar a ultima virgula do ultimo item do array
            msData += "]";
            msData += "}}";


            bool bOk = postJsonToPlatformTransmitServer("sendPosition", msData);


            if (bOk)
            {
                mnSendPositionFailCyclesFromFail = 0;
            }
            else
            {
                if (mnSendPositionFailCyclesFromFail == 0)
                {
                    mnSendPositionFailCyclesFromFail++;
                }
            }


            int nReturn = 1;
            if (!bOk)
            {
                if (msLastError == msStopPT)
                    nReturn = -1;
                else
                    nReturn = 0;
            }
            else
            {
                if (msLastError.Length > 10)
                    nReturn = 2;
            }

            return nReturn;
        }//SendPositionData








        public string SendPositionData_TS9(string sActiveAccounts, List<COM_Position> positions)
        {
            // Same back-off as SendPositionData_NT7. The accounts arrive as one string, and the
            // result is the reply text rather than a code.
            msLastError = "";

            if (!this.mbSendPositions)
                return msNOK;

            if (mnSendPositionFailCyclesFromFail > 0)
            {
                mnSendPositionFailCyclesFromFail++;

                if (mnSendPositionFailCyclesFromFail >= 3)
                {
                    if (mnSendPositionFailCyclesFromFail <= mnSendPositionFailCyclesUntilRetry)
                        return msNOK;

                    mnSendPositionFailCyclesFromFail = 0;
                }
            }

            // Splits on space, bar, space and keeps only text that has a separator after it, so
            // each account needs a trailing separator. Example: A1 | A2 | gives A1 and A2, but A1
            // | A2 gives only A1. A string starting with the separator gives none, because a match
            // at index 0 also ends the loop.
            List<string> activeAccounts = new List<string>();
            int nIndex = 0;
            // Each pass starts three characters after the previous separator, so starting at -3
            // makes the first pass begin at index 0.
            int nIndex2 = -3;
            while (true)
            {
                nIndex = nIndex2 + 3;
                nIndex2 = sActiveAccounts.IndexOf(" | ", nIndex);

                if (nIndex2 <= 0)
                    break;
                activeAccounts.Add(sActiveAccounts.Substring(nIndex, nIndex2 - nIndex));
            }

            // Returns msNOK without posting and without touching the back-off counter.
            if (activeAccounts.Count == 0)
                return msNOK;


            string msData = "{";
            msData += "\"PositionSync\":{";
            msData += "\"C2APIKey\":\"" + this.msC2APIKey + "\",";
            msData += "\"Source\":" + this.meSource.ToString() + ",";
            msData += "\"SourceVersion\":\"" + this.msSourceVersion + "\",";
            msData += "\"PlatformTransmitVersion\":\"" + this.msPlatformTransmitVersion + "\",";
            msData += "\"IPAddress\":\"" + this.localIPAddress() + "\",";
            msData += "\"ActiveAccounts\":[";
            foreach (string ac in activeAccounts)
            {
                msData += "\"" + ac + "\",";
            }
            msData = msData.TrimEnd(new char[] { ',' });                //limpar a ultima virgula do ultimo item do array
            msData += "],";


            msData += "\"Positions\":[";
            foreach (COM_Position pos in positions)
            {
                msData += "{";
                msData += "\"AccountId\":\"" + pos.msAccountId + "\",";
                msData += "\"AveragePrice\":" + pos.mdAveragePrice.ToString(CultureInfo.InvariantCulture) + ",";
                msData += "\"PositionType\":" + pos.mePositionType.ToString() + ",";
                msData += "\"Quantity\":" + pos.mnQuantity.ToString() + ",";
                msData += "\"SecurityType\":" + pos.meSecurityType.ToString() + ",";
                msData += "\"Symbol\":\"" + pos.msSymbol + "\"";
                msData += "},";
            }
            msData = msData.TrimEnd(new char[] { ',' });                //limpar a ultima virgula do ultimo item do array
            msData += "]";
            msData += "}}";


            bool bOk = postJsonToPlatformTransmitServer("sendPosition", msData);

            if (bOk)
            {
                mnSendPositionFailCyclesFromFail = 0;
            }
            else
            {
                if (mnSendPositionFailCyclesFromFail == 0)
                {
                    mnSendPositionFailCyclesFromFail++;
                }
            }

            // A success with no description returns an empty string; a failure returns the error
            // text, or the stop phrase when the text contained it.
            return msLastError;
        }//SendPositionData //TS9






        /// <summary>
        /// Same flow as SendPositionData_TS9, including the account string format and the msNOK
        /// returns, with the same position layout; only the Source value differs.
        /// </summary>
        public string SendPositionData_TS10(string sActiveAccounts, List<COM_Position> positions)
        {
            msLastError = "";
            if (!this.mbSendPositions)
                return msNOK;

            if (mnSendPositionFailCyclesFromFail > 0)
            {
                mnSendPositionFailCyclesFromFail++;

                if (mnSendPositionFailCyclesFromFail >= 3)
                {
                    if (mnSendPositionFailCyclesFromFail <= mnSendPositionFailCyclesUntilRetry)
                        return msNOK;

                    mnSendPositionFailCyclesFromFail = 0;
                }
            }

            // Same splitting rule as SendPositionData_TS9: every account must be followed by
            // space, bar, space to be kept.
            List<string> activeAccounts = new List<string>();
            int nIndex=0;
            int nIndex2 = -3;
            while (true)
            {
                nIndex=nIndex2+3;
                nIndex2=sActiveAccounts.IndexOf(" | ", nIndex);

                if (nIndex2 <= 0)
                    break;
                activeAccounts.Add(sActiveAccounts.Substring(nIndex, nIndex2 - nIndex));
            }

            if (activeAccounts.Count == 0)
                return msNOK;


            string msData = "{";
            msData += "\"PositionSync\":{";
            msData += "\"C2APIKey\":\"" + this.msC2APIKey + "\",";
            msData += "\"Source\":" + this.meSource.ToString() + ",";
            msData += "\"SourceVersion\":\"" + this.msSourceVersion + "\",";
            msData += "\"PlatformTransmitVersion\":\"" + this.msPlatformTransmitVersion + "\",";
            msData += "\"IPAddress\":\"" + this.localIPAddress() + "\",";
            msData += "\"ActiveAccounts\":[";
            foreach (string ac in activeAccounts)
            {
                msData += "\"" + ac + "\",";
            }
            msData = msData.TrimEnd(new char[] { ',' });                //limpar a ultima virgula do ultimo item do array
            msData += "],";


            msData += "\"Positions\":[";
            foreach (COM_Position pos in positions)
            {
                msData += "{";
                msData += "\"AccountId\":\"" + pos.msAccountId + "\",";
                msData += "\"AveragePrice\":" + pos.mdAveragePrice.ToString(CultureInfo.InvariantCulture) + ",";
                msData += "\"PositionType\":" + pos.mePositionType.ToString() + ",";
                msData += "\"Quantity\":" + pos.mnQuantity.ToString() + ",";
                msData += "\"SecurityType\":" + pos.meSecurityType.ToString() + ",";
                msData += "\"Symbol\":\"" + pos.msSymbol + "\"";
                msData += "},";
            }
            msData = msData.TrimEnd(new char[] { ',' });                //limpar a ultima virgula do ultimo item do array
            msData += "]";
            msData += "}}";


            bool bOk = postJsonToPlatformTransmitServer("sendPosition", msData);

            if (bOk)
            {
                mnSendPositionFailCyclesFromFail = 0;
            }
            else
            {
                if (mnSendPositionFailCyclesFromFail == 0)
                {
                    mnSendPositionFailCyclesFromFail++;
                }
            }

            return msLastError;
        }//SendPositionData //TS10





        /// <summary>
        /// Same back-off, account parsing and returns as SendPositionData_TS9; each position is
        /// sent with its account number, average price, lots, symbol and calculation mode.
        /// </summary>
        public string SendPositionData_MT4(string sActiveAccounts, List<COM_Position> positions)
        {
            msLastError = "";
            if (!this.mbSendPositions)
                return msNOK;

            if (mnSendPositionFailCyclesFromFail > 0)
            {
                mnSendPositionFailCyclesFromFail++;

                if (mnSendPositionFailCyclesFromFail >= 3)
                {
                    if (mnSendPositionFailCyclesFromFail <= mnSendPositionFailCyclesUntilRetry)
                        return msNOK;

                    mnSendPositionFailCyclesFromFail = 0;
                }
            }

            List<string> activeAccounts = new List<string>();
            int nIndex = 0;
            int nIndex2 = -3;
            while (true)
            {
                nIndex = nIndex2 + 3;
                nIndex2 = sActiveAccounts.IndexOf(" | ", nIndex);

                if (nIndex2 <= 0)
                    break;
                activeAccounts.Add(sActiveAccounts.Substring(nIndex, nIndex2 - nIndex));
            }

            if (activeAccounts.Count == 0)
                return msNOK;


            string msData = "{";
            msData += "\"PositionSync\":{";
            msData += "\"C2APIKey\":\"" + this.msC2APIKey + "\",";
            msData += "\"Source\":" + this.meSource.ToString() + ",";
            msData += "\"SourceVersion\":\"" + this.msSourceVersion + "\",";
            msData += "\"PlatformTransmitVersion\":\"" + this.msPlatformTransmitVersion + "\",";
            msData += "\"IPAddress\":\"" + this.localIPAddress() + "\",";
            msData += "\"ActiveAccounts\":[";
            foreach (string ac in activeAccounts)
            {
                msData += "\"" + ac + "\",";
            }
            msData = msData.TrimEnd(new char[] { ',' });                //limpar a ultima virgula do ultimo item do array
            msData += "],";


            msData += "\"Positions\":[";
            foreach (COM_Position pos in positions)
            {
                msData += "{";
                msData += "\"AccountNumber\":\"" + pos.msAccountNumber + "\",";
                msData += "\"AveragePrice\":" + pos.mdAveragePrice.ToString(CultureInfo.InvariantCulture) + ",";
                msData += "\"Lots\":" + pos.mdLots.ToString(CultureInfo.InvariantCulture) + ",";
                msData += "\"Symbol\":\"" + pos.msSymbol + "\",";
                msData += "\"SymbolCalcMode\":" + pos.meSymbolCalcMode.ToString();
                msData += "},";
            }
            msData = msData.TrimEnd(new char[] { ',' });                //limpar a ultima virgula do ultimo item do array
            msData += "]";
            msData += "}}";


            bool bOk = postJsonToPlatformTransmitServer("sendPosition", msData);

            if (bOk)
            {
                mnSendPositionFailCyclesFromFail = 0;
            }
            else
            {
                if (mnSendPositionFailCyclesFromFail == 0)
                {
                    mnSendPositionFailCyclesFromFail++;
                }
            }

            return msLastError;
        }//SendPositionData //MT4








        /// <summary>
        /// Same back-off, account parsing and returns as SendPositionData_TS9; each position
        /// carries the login, opening price, symbol, calculation mode, type and volume.
        /// </summary>
        public string SendPositionData_MT5(string sActiveAccounts, List<COM_Position> positions)
        {
            msLastError = "";
            if (!this.mbSendPositions)
                return msNOK;

            if (mnSendPositionFailCyclesFromFail > 0)
            {
                mnSendPositionFailCyclesFromFail++;

                if (mnSendPositionFailCyclesFromFail >= 3)
                {
                    if (mnSendPositionFailCyclesFromFail <= mnSendPositionFailCyclesUntilRetry)
                        return msNOK;

                    mnSendPositionFailCyclesFromFail = 0;
                }
            }

            List<string> activeAccounts = new List<string>();
            int nIndex = 0;
            int nIndex2 = -3;
            while (true)
            {
                nIndex = nIndex2 + 3;
                nIndex2 = sActiveAccounts.IndexOf(" | ", nIndex);

                if (nIndex2 <= 0)
                    break;
                activeAccounts.Add(sActiveAccounts.Substring(nIndex, nIndex2 - nIndex));
            }

            if (activeAccounts.Count == 0)
                return msNOK;



            string msData = "{";
            msData += "\"PositionSync\":{";
            msData += "\"C2APIKey\":\"" + this.msC2APIKey + "\",";
            msData += "\"Source\":" + this.meSource.ToString() + ",";
            msData += "\"SourceVersion\":\"" + this.msSourceVersion + "\",";
            msData += "\"PlatformTransmitVersion\":\"" + this.msPlatformTransmitVersion + "\",";
            msData += "\"IPAddress\":\"" + this.localIPAddress() + "\",";
            msData += "\"ActiveAccounts\":[";
            foreach (string ac in activeAccounts)
            {
                msData += "\"" + ac + "\",";
            }
            msData = msData.TrimEnd(new char[] { ',' });                //limpar a ultima virgula do ultimo item do array
            msData += "],";


            msData += "\"Positions\":[";
            foreach (COM_Position pos in positions)
            {
                msData += "{";
                msData += "\"AccountLogin\":\"" + pos.msAccountLogin + "\",";
                msData += "\"PriceOpen\":" + pos.mdPriceOpen.ToString(CultureInfo.InvariantCulture) + ",";
                msData += "\"Symbol\":\"" + pos.msSymbol + "\",";
                msData += "\"SymbolCalcMode\":" + pos.meSymbolCalcMode.ToString() + ",";
                msData += "\"Type\":" + pos.meType.ToString() + ",";
                msData += "\"Volume\":" + pos.mdVolume.ToString(CultureInfo.InvariantCulture);
                msData += "},";
            }
            msData = msData.TrimEnd(new char[] { ',' });                //limpar a ultima virgula do ultimo item do array
            msData += "]";
            msData += "}}";


            bool bOk = postJsonToPlatformTransmitServer("sendPosition", msData);

            if (bOk)
            {
                mnSendPositionFailCyclesFromFail = 0;
            }
            else
            {
                if (mnSendPositionFailCyclesFromFail == 0)
                {
                    mnSendPositionFailCyclesFromFail++;
                }
            }

            return msLastError;
        }//SendPositionData //MT5





        /// <summary>
        /// Posts sContent as JSON to the chosen base address plus sName. It returns true only when
        /// the first reply line containing "OK": also contains "OK":true. On the way it fills
        /// msLastError with that line's ErrorDescription value, or with the message of any
        /// SystemException thrown. Lines before the first OK line are ignored, and reading stops
        /// there.
        /// </summary>
        protected bool postJsonToPlatformTransmitServer(string sName, string sContent)
        {
            // Cleared first, so a reply without a description leaves it empty instead of holding
            // the previous call's text.
            msLastError = "";

            bool bOk = false;
            string sURL = "";
            // The live switch is read on every call, so changing mbSendToWebServerLive between
            // posts redirects the next post.
            if (this.mbSendToWebServerLive)
                sURL = this.msWebServiceName_Live + sName;
            else
                sURL = this.msWebServiceName_Simulated + sName;

            // Declared outside the try so the finally block can close it on every path.
            HttpWebResponse httpResponse = null;
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(sURL);

                request.ContentType = "application/json";
                request.Method = "POST";

                // The body is written and the request stream closed before GetResponse sends the
                // request.
                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    streamWriter.Write(sContent);
                    streamWriter.Flush();
                    streamWriter.Close();
                }

                // GetResponse throws a WebException for 4xx and 5xx statuses, so the code after it
                // runs only for a success status.
                httpResponse = (HttpWebResponse)request.GetResponse();
                Stream responseStream = httpResponse.GetResponseStream();
                // Without a readable stream the method returns false at once; the finally block
                // still closes the response.
                if (responseStream == null || !responseStream.CanRead)
                {
                    return bOk;
                }

                StreamReader reader = new StreamReader(responseStream);
                string readerLine = "";
                int nIndex = 0;
                int nIndex2 = 0;
                while ((readerLine = reader.ReadLine()) != null)
                {
                    // The match ignores case, so "ok":TRUE counts as well. A line with OK set to
                    // false leaves bOk false but still has its description read.
                    if (readerLine.IndexOf("\"OK\":", StringComparison.InvariantCultureIgnoreCase) >= 0)
                    {
                        if (readerLine.IndexOf("\"OK\":true", StringComparison.InvariantCultureIgnoreCase) > 0)
                        {
                            bOk=true;
                        }

                        nIndex = readerLine.IndexOf("ErrorTitle", StringComparison.InvariantCultureIgnoreCase);
                        if (nIndex > 0)
                            nIndex2 = readerLine.IndexOf("\"", nIndex + "ErrorTitle".Length + 4);
                        else
                            nIndex2 = -1;

                        nIndex = readerLine.IndexOf("ErrorDescription", StringComparison.InvariantCultureIgnoreCase);
                        if (nIndex > 0)
                            nIndex2 = readerLine.IndexOf("\"", nIndex + "ErrorDescription".Length + 3);
                        else
                            nIndex2 = -1;

                        // When either ErrorDescription or its closing quote is missing, reading
                        // stops with msLastError still empty; an ErrorDescription at index 0 also
                        // counts as missing.
                        if (nIndex <= 0 || nIndex2 <= 0)
                            break;

                        // Slice math assumes the reply is compact, as in "ErrorDescription":"abc".
                        // The value starts 19 characters after the E (16 for the name plus the
                        // three characters ":"). Example: with the E at index 10, the value starts
                        // at 29. The closing quote is searched from 29, so an empty value ends at
                        // once; if it is found at 32, the length is 32-10-16-4+1 = 3, which gives
                        // "abc". Any space around the colon shifts these offsets.
                        msLastError = readerLine.Substring(nIndex + "ErrorDescription".Length + 4 - 1, nIndex2 - nIndex - "ErrorDescription".Length - 4 + 1);
                        break;
                    }
                }
            }
            catch (SystemException se)
            {
                // Any SystemException, including a WebException for a refused connection or an
                // error status, ends the call as a failure, with its message as the error text.
                bOk = false;
                msLastError = se.Message;
                string msMessage = se.Message + Environment.NewLine + se.Source + Environment.NewLine + se.StackTrace;
            }
            finally
            {
                // Closes the response on every path, also when reading the reply throws
                if (httpResponse != null)
                    httpResponse.Close();
            }

            // Text that merely contains the stop phrase, such as a longer server description or an
            // exception message, is cut down to the bare phrase.
            if (msLastError.Contains(msStopPT))
                msLastError = msStopPT;

            return bOk;
        }//postJsonToPlatformTransmitServer




        /// <summary>
        /// The source number itself indexes the table, so 3 gives c2nt8 and 7 gives c2ts10; 0, 1
        /// and any number outside the table give an empty name.
        /// </summary>
        private static string sourceToString(int source)
        { 
            string[] folders = { "", "", "c2nt7", "c2nt8", "c2ts9", "c2mt4", "c2mt5", "c2ts10" }; 
            if (source < 0 || source >= folders.Length)
                return "";

            return folders[source];
        }


        //Returns the text after "Version=" up to the next comma in the assembly full name
        public static string getVersionFromAssemblyFullName(string sFullName)
        {
            string sVersion = "";
            int nVersion = sFullName.IndexOf("Version=");
            int nVersion2 = -1;
            // Version= at index 0 is treated as absent and gives an empty string, and a comma must
            // follow the value, as it does in an assembly full name. Example: Name, Version=X,
            // Culture=neutral gives X, read from 8 characters past the V up to the comma.
            if (nVersion > 0)
            {
                nVersion2 = sFullName.IndexOf(",", nVersion);
                sVersion = sFullName.Substring(nVersion + 8, nVersion2 - nVersion - 8);
            }

            return sVersion;
        }

        /// <summary>
        /// Turns a description into order records. Text is cut at colons, and each stretch from one
        /// colon to the next is a row. Within a row, each value lies between two space-bar-space
        /// separators and fills the fields ok, signalid, systemid and so on, in the order of the
        /// notes at the top of the class, up to elapsed_time. Values past the fourteenth are
        /// dropped.
        /// </summary>
        private List<COM_C2OrderData> getC2OrdersFromDescription(string errorDescription)
        {
            List<COM_C2OrderData> c2Orders = new List<COM_C2OrderData>();
            string msDescription = errorDescription;

            while (msDescription.Length > 0)
            {
                string msRowInfo,msOneValue;
                int nIndex = msDescription.IndexOf(':');
                if (nIndex < 0)
                    break;
                int nIndex2 = msDescription.IndexOf(':', nIndex + 1);
                if (nIndex2 < 0)
                    nIndex2 = msDescription.Length;

                // Example: : | a | b | :x gives the row | a | b | with ok a and signalid b. The
                // remaining :x gives the row x, which has no separator and ends the parsing. Any
                // text before the first colon is skipped.
                msRowInfo = msDescription.Substring(msDescription.IndexOf(':') + 1, nIndex2 - nIndex - 1);
                // The rest keeps its leading colon, so the colon that ends one row also starts the
                // next.
                msDescription = msDescription.Substring(nIndex2);

                // A row without any separator stops all parsing, even when later rows would hold
                // values.
                if(msRowInfo.IndexOf(" | ")<0)
                    break;

                COM_C2OrderData c2Order=new COM_C2OrderData();
                int nSeparatedIndex=0;

                while (msRowInfo.Length > 0)
                {
                    nIndex = msRowInfo.IndexOf(" | ");
                    if (nIndex < 0)
                        break;
                    nIndex2 = msRowInfo.IndexOf(" | ", nIndex + 1);
                    if (nIndex2 < 0)
                        break;
                    msOneValue = msRowInfo.Substring(nIndex + 3, nIndex2 - nIndex - 3);
                    // Cutting at the second separator keeps it at the front, where it opens the
                    // next value; the last separator of a row only closes the final value.
                    msRowInfo = msRowInfo.Substring(nIndex2);

                    if (nSeparatedIndex == 0)
                        c2Order.ok = msOneValue;
                    else if (nSeparatedIndex == 1)
                        c2Order.signalid = msOneValue;
                    else if (nSeparatedIndex == 2)
                        c2Order.systemid = msOneValue;
                    else if (nSeparatedIndex == 3)
                        c2Order.platform = msOneValue;
                    else if (nSeparatedIndex == 4)
                        c2Order.typeofsymbol = msOneValue;
                    else if (nSeparatedIndex == 5)
                        c2Order.market = msOneValue;
                    else if (nSeparatedIndex == 6)
                        c2Order.symbol = msOneValue;
                    else if (nSeparatedIndex == 7)
                        c2Order.expiresat = msOneValue;
                    else if (nSeparatedIndex == 8)
                        c2Order.duration = msOneValue;
                    else if (nSeparatedIndex == 9)
                        c2Order.quant = msOneValue;
                    else if (nSeparatedIndex == 10)
                        c2Order.action = msOneValue;
                    else if (nSeparatedIndex == 11)
                        c2Order.error = msOneValue;
                    else if (nSeparatedIndex == 12)
                        c2Order.details = msOneValue;
                    else if (nSeparatedIndex == 13)
                        c2Order.elapsed_time = msOneValue;

                    nSeparatedIndex++;
                }//while (msRowInfo.Length > 0)
                // A row is added even when it yields fewer than fourteen values; its remaining
                // fields are not assigned here.
                c2Orders.Add(c2Order);
            }

            return c2Orders;
        }






        /// <summary>
        /// Returns the cached text sent as IPAddress, computing it once. The value is the hardware
        /// address of the first interface that is up and reports a non-empty one, as
        /// PhysicalAddress.ToString prints it, hex digits without separators. With no network or no
        /// such interface it stays empty, and the lookup runs again on the next call.
        /// </summary>
        private string localIPAddress()
        {
            if (String.IsNullOrEmpty(msLocalIPAddress))
            {
                string sPhysicalAddr = "";
                if (NetworkInterface.GetIsNetworkAvailable())
                {
                    NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();

                    foreach (NetworkInterface ni in interfaces)
                    {
                        if (ni.OperationalStatus == OperationalStatus.Up)
                        {
                            sPhysicalAddr = ni.GetPhysicalAddress().ToString();
                            if(!String.IsNullOrEmpty(sPhysicalAddr))
                                break;
                        }
                    }

                    string sIP4Addr = "";
                    foreach (var ip in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
                    {
                        if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            sIP4Addr = ip.ToString();
                            break;
                        }
                    }
                }
                this.msLocalIPAddress = sPhysicalAddr;
            }
            return this.msLocalIPAddress;
        }



        /// <summary>
        /// Converts a time to Eastern wall-clock time and returns its ticks, 100-nanosecond units
        /// counted from year 1. The input goes to UTC first, with an Unspecified kind treated as
        /// local. The Windows zone id covers daylight saving, so 14:30 UTC becomes 09:30 in winter
        /// and 10:30 in summer, and the ticks of that local reading are what gets sent.
        /// </summary>
        private Int64 getDateTimeTransformed(DateTime dt)
        {
            TimeZoneInfo easternZone = TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");

            return TimeZoneInfo.ConvertTimeFromUtc(dt.ToUniversalTime(), easternZone).Ticks;
        }





        /// <summary>
        /// Builds the text of one log line for the given type and returns it without writing
        /// anything; a caller passes it to an addToLogFile helper. Account types take dataObj as a
        /// string. Order types take dataObj for sources 2 and 3 but mOrderDataToSend for sources 4
        /// to 7, and response types format msLastError. An unhandled type gives an empty string.
        /// </summary>
        public string logToPT(Object dataObj, LogType logType)
        {
            string msMessage = "";
            if (logType == LogType.ACCOUNT_PT_Start)
            {
                // A dataObj that is not a string still returns here, with an empty message,
                // instead of falling through to later types.
                string str = dataObj as string;
                if (str != null)
                {
                    msMessage = "C2 | CLIENT | STARTED | " + str;
                }
                return msMessage;
            }
            if (logType == LogType.ACCOUNT_PT_Stop)
            {
                string str = dataObj as string;
                if (str != null)
                {
                    msMessage = "C2 | CLIENT | STOPPED | " + str;
                }
                return msMessage;
            }
            if (logType == LogType.ACCOUNT_PT_IPConflict_Stop)
            {
                msMessage = "C2 | CLIENT | Warn | For this C2 APIKey there is another Platform Transmit working from a different computer." +
                            "This Platform Transmit will be stopped.";
                return msMessage;
            }
            if (logType == LogType.ACCOUNT_PT_IPConflict_Replace)
            {
                msMessage = "C2 | CLIENT | Warn | For this C2 APIKey there is another Platform Transmit working from a different computer." +
                            " The other Platform Transmit will be stopped.";
                return msMessage;
            }
            if (logType == LogType.ACCOUNT_PT_APIKeyEmpty)
            {
                msMessage = "C2 | CLIENT | Warn | C2 APIKey is Empty!";
                return msMessage;
            }
            if (logType == LogType.ACCOUNT_PT_NoHedging)
            {
                msMessage = "C2 | CLIENT | Warn | Hedging Accounts are not supported by C2!";
                return msMessage;
            }
            if (logType == LogType.ACCOUNT_PT_InstanceExists)
            {
                msMessage = "C2 | CLIENT | Warn | C2 Platform Transmit is already started. There cannot be two C2 Platform Transmit sessions!";
                return msMessage;
            }
            
            
            
            // If no source branch below returns, the method falls through to the end with just the
            // prefix, so a post for another source, or with the wrong data, gives a bare POST
            // line.
            if (logType == LogType.ORDEREXE_PT_Post_OK ||
                logType == LogType.ORDEREXE_PT_Post_OK_QntRounded)
            {
                if (logType == LogType.ORDEREXE_PT_Post_OK)
                    msMessage = "C2 | ORD | POST";
                else
                    msMessage = "C2 | ORD | POST | Lots Rounded";

                if (dataObj is COM_Order)
                {
                    COM_Order orderInfo = dataObj as COM_Order;
                    // Sources 2 and 3 read the order straight from dataObj; when dataObj is not an
                    // order, the stored-order branches below do not match these sources either.
                    if (this.meSource == 2)
                    {
                        string sAction = (orderInfo.meOrderAction == COM_Order.OrderAction.Buy ? "Buy" : 
                            (orderInfo.meOrderAction == COM_Order.OrderAction.BuyToCover ? "BuyToCover" : 
                                (orderInfo.meOrderAction == COM_Order.OrderAction.Sell ? "Sell" :
                                    (orderInfo.meOrderAction == COM_Order.OrderAction.SellShort ? "SellShort" : ""))));
                        string sPurpose = (orderInfo.mePurpose == COM_Order.Purpose.ToOpen ? ".ToOpen" :
                            (orderInfo.mePurpose == COM_Order.Purpose.ToClose ? ".ToClose" : ""));

                        // Numbers here use the current culture and default formats, unlike the
                        // JSON bodies, and Time is the platform's own time, not Eastern ticks.
                        msMessage += " | Account=" + orderInfo.msAccount + " | Symbol=" + orderInfo.msInstrument + " | Action=" + sAction + sPurpose + " | Qty=" + orderInfo.mnQuantity.ToString() + " | Price=" + orderInfo.mdAvgFillPrice.ToString() + " | Time=" + orderInfo.mnTime.ToString() + " | OrderID=" + orderInfo.msOrderId;
                        return msMessage;
                    }
                    else if (this.meSource == 3)
                    {
                        string sAction = (orderInfo.meOrderAction == COM_Order.OrderAction.Buy ? "Buy" :
                            (orderInfo.meOrderAction == COM_Order.OrderAction.BuyToCover ? "BuyToCover" :
                                (orderInfo.meOrderAction == COM_Order.OrderAction.Sell ? "Sell" :
                                    (orderInfo.meOrderAction == COM_Order.OrderAction.SellShort ? "SellShort" : ""))));
                        string sPurpose = (orderInfo.mePurpose == COM_Order.Purpose.ToOpen ? ".ToOpen" :
                            (orderInfo.mePurpose == COM_Order.Purpose.ToClose ? ".ToClose" : ""));

                        msMessage += " | Account=" + orderInfo.msAccount + " | Symbol=" + orderInfo.msInstrument + " | Action=" + sAction + sPurpose + " | Qty=" + orderInfo.mnQuantity.ToString() + " | Price=" + orderInfo.mdAverageFillPrice.ToString() + " | Time=" + orderInfo.mnTime.ToString() + " | OrderID=" + orderInfo.msOrderId;
                        return msMessage;
                    }
                }

                if (this.mOrderDataToSend != null)
                {
                    if (this.meSource == 4)
                    {
                        // Sources 4 and 7 compare the action with plain numbers, 1 Buy, 2 Sell, 3
                        // SellShort and 4 BuyToCover, and any other value gives an empty action.
                        string sAction = (this.mOrderDataToSend.meOrderAction == 1 ? "Buy" :
                            (this.mOrderDataToSend.meOrderAction == 4 ? "BuyToCover" :
                                (this.mOrderDataToSend.meOrderAction == 2 ? "Sell" :
                                    (this.mOrderDataToSend.meOrderAction == 3 ? "SellShort" : ""))));
                        string sPurpose = (this.mOrderDataToSend.mePurpose == COM_Order.Purpose.ToOpen ? ".ToOpen" :
                            (this.mOrderDataToSend.mePurpose == COM_Order.Purpose.ToClose ? ".ToClose" : ""));

                        msMessage += " | Account=" + this.mOrderDataToSend.msAccountId + " | Symbol=" + this.mOrderDataToSend.msSymbol + " | Action=" + sAction + sPurpose + " | Qty=" + this.mOrderDataToSend.mnQuantity.ToString() + " | Price=" + this.mOrderDataToSend.mdAvgFilledPrice.ToString() + " | Time=" + this.mOrderDataToSend.mnFilledTime.ToString() + " | OrderID=" + this.mOrderDataToSend.msOrderId;
                        return msMessage;
                    }
                    else if (this.meSource == 5)
                    {
                        // Source 5 takes the side from the order type, so market, limit and stop
                        // buys read Buy and the matching sells read Sell; other types give an
                        // empty action.
                        string sAction = (this.mOrderDataToSend.meOrderType == COM_Order.OrderType.Buy ||
                                                 this.mOrderDataToSend.meOrderType == COM_Order.OrderType.BuyLimit ||
                                                 this.mOrderDataToSend.meOrderType == COM_Order.OrderType.BuyStop ? "Buy":
                            (this.mOrderDataToSend.meOrderType == COM_Order.OrderType.Sell ||
                             this.mOrderDataToSend.meOrderType == COM_Order.OrderType.SellLimit ||
                             this.mOrderDataToSend.meOrderType == COM_Order.OrderType.SellStop ? "Sell":""));
                        string sPurpose = (this.mOrderDataToSend.mePurpose == COM_Order.Purpose.ToOpen ? ".ToOpen" :
                            (this.mOrderDataToSend.mePurpose == COM_Order.Purpose.ToClose ? ".ToClose" : ""));

                        msMessage += " | Account=" + this.mOrderDataToSend.msAccountNumber + " | Symbol=" + this.mOrderDataToSend.msSymbol + " | Action=" + sAction + sPurpose + " | Qty=" + this.mOrderDataToSend.mdLots.ToString() + " | Price=" + this.mOrderDataToSend.mdPrice.ToString() + " | Time=" + this.mOrderDataToSend.mnTime.ToString() + " | OrderID=" + this.mOrderDataToSend.mnOrderTicket.ToString();
                        return msMessage;
                    }
                    else if (this.meSource == 6)
                    {
                        // Source 6 takes the side from the deal type, and its quantity and order
                        // id from volume and deal ticket.
                        string sAction = (this.mOrderDataToSend.meDealType == COM_Order.DealType.Buy ? "Buy" :
                            (this.mOrderDataToSend.meDealType == COM_Order.DealType.Sell ? "Sell":""));
                        string sPurpose = (this.mOrderDataToSend.mePurpose == COM_Order.Purpose.ToOpen ? ".ToOpen" :
                            (this.mOrderDataToSend.mePurpose == COM_Order.Purpose.ToClose ? ".ToClose" : ""));

                        msMessage += " | Account=" + this.mOrderDataToSend.msAccountLogin + " | Symbol=" + this.mOrderDataToSend.msSymbol + " | Action=" + sAction + sPurpose + " | Qty=" + this.mOrderDataToSend.mdVolume.ToString() + " | Price=" + this.mOrderDataToSend.mdPrice.ToString() + " | Time=" + this.mOrderDataToSend.mnTime.ToString() + " | OrderID=" + this.mOrderDataToSend.mnDealTicket.ToString();
                        return msMessage;
                    }
                    else if (this.meSource == 7)
                    {
                        string sAction = (this.mOrderDataToSend.meOrderAction == 1 ? "Buy" :
                            (this.mOrderDataToSend.meOrderAction == 4 ? "BuyToCover" :
                                (this.mOrderDataToSend.meOrderAction == 2 ? "Sell" :
                                    (this.mOrderDataToSend.meOrderAction == 3 ? "SellShort" : ""))));
                        string sPurpose = (this.mOrderDataToSend.mePurpose == COM_Order.Purpose.ToOpen ? ".ToOpen" :
                            (this.mOrderDataToSend.mePurpose == COM_Order.Purpose.ToClose ? ".ToClose" : ""));

                        msMessage += " | Account=" + this.mOrderDataToSend.msAccountId + " | Symbol=" + this.mOrderDataToSend.msSymbol + " | Action=" + sAction + sPurpose + " | Qty=" + this.mOrderDataToSend.mnQuantity.ToString() + " | Price=" + this.mOrderDataToSend.mdAvgFilledPrice.ToString() + " | Time=" + this.mOrderDataToSend.mnFilledTime.ToString() + " | OrderID=" + this.mOrderDataToSend.msOrderId;
                        return msMessage;
                    }
                }//if (this.mOrderDataToSend != null)
            }//if ORDEREXE_PT_Post_OK
            
            
            
            
            // Unlike the posted message, this one replaces the text instead of appending to it,
            // and the result stays empty when no branch matches.
            if (logType == LogType.ORDEREXE_PT_Post_NOK_QntLow)
            {
                if (dataObj is COM_Order)
                {
                    COM_Order orderInfo = dataObj as COM_Order;
                    if (this.meSource == 2)
                    {
                        string sAction = (orderInfo.meOrderAction == COM_Order.OrderAction.Buy ? "Buy" :
                            (orderInfo.meOrderAction == COM_Order.OrderAction.BuyToCover ? "BuyToCover" :
                                (orderInfo.meOrderAction == COM_Order.OrderAction.Sell ? "Sell" :
                                    (orderInfo.meOrderAction == COM_Order.OrderAction.SellShort ? "SellShort" : ""))));
                        string sPurpose = (orderInfo.mePurpose == COM_Order.Purpose.ToOpen ? ".ToOpen" :
                            (orderInfo.mePurpose == COM_Order.Purpose.ToClose ? ".ToClose" : ""));

                        msMessage = "C2 | ORD | Warn | Minimum Lot Size is 10000 | Symbol=" + orderInfo.msInstrument + " | Action=" + sAction + sPurpose + " | Qty=" + orderInfo.mnQuantity.ToString() + " | Price=" + orderInfo.mdAvgFillPrice.ToString() + " | OrderID=" + orderInfo.msOrderId;
                        return msMessage;
                    }
                    else if (this.meSource == 3)
                    {
                        string sAction = (orderInfo.meOrderAction == COM_Order.OrderAction.Buy ? "Buy" :
                            (orderInfo.meOrderAction == COM_Order.OrderAction.BuyToCover ? "BuyToCover" :
                                (orderInfo.meOrderAction == COM_Order.OrderAction.Sell ? "Sell" :
                                    (orderInfo.meOrderAction == COM_Order.OrderAction.SellShort ? "SellShort" : ""))));
                        string sPurpose = (orderInfo.mePurpose == COM_Order.Purpose.ToOpen ? ".ToOpen" :
                            (orderInfo.mePurpose == COM_Order.Purpose.ToClose ? ".ToClose" : ""));

                        msMessage = "C2 | ORD | Warn | Minimum Lot Size is 10000 | Symbol=" + orderInfo.msInstrument + " | Action=" + sAction + sPurpose + " | Qty=" + orderInfo.mnQuantity.ToString() + " | Price=" + orderInfo.mdAverageFillPrice.ToString() + " | OrderID=" + orderInfo.msOrderId;
                        return msMessage;
                    }
                }

                if (this.mOrderDataToSend != null)
                {
                    if (this.meSource == 4)
                    {
                        string sAction = (this.mOrderDataToSend.meOrderAction == 1 ? "Buy" :
                            (this.mOrderDataToSend.meOrderAction == 4 ? "BuyToCover" :
                                (this.mOrderDataToSend.meOrderAction == 2 ? "Sell" :
                                    (this.mOrderDataToSend.meOrderAction == 3 ? "SellShort" : ""))));
                        string sPurpose = (this.mOrderDataToSend.mePurpose == COM_Order.Purpose.ToOpen ? ".ToOpen" :
                            (this.mOrderDataToSend.mePurpose == COM_Order.Purpose.ToClose ? ".ToClose" : ""));

                        msMessage = "C2 | ORD | Warn | Minimum Lot Size is 10000 | Symbol=" + this.mOrderDataToSend.msSymbol + " | Action=" + sAction + sPurpose + " | Qty=" + this.mOrderDataToSend.mnQuantity.ToString() + " | Price=" + this.mOrderDataToSend.mdAvgFilledPrice.ToString() + " | OrderID=" + this.mOrderDataToSend.msOrderId;
                        return msMessage;
                    }
                    else if (this.meSource == 5)
                    {
                        string sAction = (this.mOrderDataToSend.meOrderType == COM_Order.OrderType.Buy ||
                                                 this.mOrderDataToSend.meOrderType == COM_Order.OrderType.BuyLimit ||
                                                 this.mOrderDataToSend.meOrderType == COM_Order.OrderType.BuyStop ? "Buy" :
                            (this.mOrderDataToSend.meOrderType == COM_Order.OrderType.Sell ||
                             this.mOrderDataToSend.meOrderType == COM_Order.OrderType.SellLimit ||
                             this.mOrderDataToSend.meOrderType == COM_Order.OrderType.SellStop ? "Sell" : ""));

                        // Sources 5 and 6 state a minimum of 0.1 and add no purpose suffix; the
                        // other sources state 10000.
                        msMessage = "C2 | ORD | Warn | Minimum Lot Size is 0.1 | Symbol=" + this.mOrderDataToSend.msSymbol + " | Action=" + sAction + " | Qty=" + this.mOrderDataToSend.mdLots.ToString() + " | Price=" + this.mOrderDataToSend.mdPrice.ToString() + " | OrderID=" + this.mOrderDataToSend.mnOrderTicket.ToString();
                        return msMessage;
                    }
                    else if (this.meSource == 6)
                    {
                        string sAction = (this.mOrderDataToSend.meDealType == COM_Order.DealType.Buy ? "Buy" :
                            (this.mOrderDataToSend.meDealType == COM_Order.DealType.Sell ? "Sell" : ""));

                        msMessage = "C2 | ORD | Warn | Minimum Lot Size is 0.1 | Symbol=" + this.mOrderDataToSend.msSymbol + " | Action=" + sAction + " | Qty=" + this.mOrderDataToSend.mdVolume.ToString() + " | Price=" + this.mOrderDataToSend.mdPrice.ToString() + " | OrderID=" + this.mOrderDataToSend.mnDealTicket.ToString();
                        return msMessage;
                    }
                    else if (this.meSource == 7)
                    {
                        string sAction = (this.mOrderDataToSend.meOrderAction == 1 ? "Buy" :
                            (this.mOrderDataToSend.meOrderAction == 4 ? "BuyToCover" :
                                (this.mOrderDataToSend.meOrderAction == 2 ? "Sell" :
                                    (this.mOrderDataToSend.meOrderAction == 3 ? "SellShort" : ""))));
                        string sPurpose = (this.mOrderDataToSend.mePurpose == COM_Order.Purpose.ToOpen ? ".ToOpen" :
                            (this.mOrderDataToSend.mePurpose == COM_Order.Purpose.ToClose ? ".ToClose" : ""));

                        msMessage = "C2 | ORD | Warn | Minimum Lot Size is 10000 | Symbol=" + this.mOrderDataToSend.msSymbol + " | Action=" + sAction + sPurpose + " | Qty=" + this.mOrderDataToSend.mnQuantity.ToString() + " | Price=" + this.mOrderDataToSend.mdAvgFilledPrice.ToString() + " | OrderID=" + this.mOrderDataToSend.msOrderId;
                        return msMessage;
                    }
                }//if (this.mOrderDataToSend != null)
            }//if ORDEREXE_PT_Post_NOK_QntLow



            // Only source 5 with a stored order produces this warning; for any other case the
            // result is empty.
            if (logType == LogType.ORDEREXE_PT_Post_NOK_OnlyForex)
            {
                if (this.mOrderDataToSend != null)
                {
                    if (this.meSource == 5)
                    {
                        // Forex maps to Forex, plain CFD and the two CFD currency-pair modes to
                        // Future, the two index modes to Index and CFD_Stock to Stock; any other
                        // mode gives an empty name.
                        string sCalcMode = (this.mOrderDataToSend.meSymbolCalcMode == COM_Order.SymbolCalcMode.Forex ? "Forex" :
                            (this.mOrderDataToSend.meSymbolCalcMode == COM_Order.SymbolCalcMode.CFD ||
                                    this.mOrderDataToSend.meSymbolCalcMode == COM_Order.SymbolCalcMode.CFD_CurrencyPair ||
                                        this.mOrderDataToSend.meSymbolCalcMode == COM_Order.SymbolCalcMode.CFD_RareCurrencyPair ? "Future" :
                            (this.mOrderDataToSend.meSymbolCalcMode == COM_Order.SymbolCalcMode.CFD_Index ||
                                this.mOrderDataToSend.meSymbolCalcMode == COM_Order.SymbolCalcMode.CFD_IndexBased ? "Index" : 
                            (this.mOrderDataToSend.meSymbolCalcMode == COM_Order.SymbolCalcMode.CFD_Stock) ? "Stock":"")));


                        msMessage = "C2 | ORD | Warn | Only Forex Symbols are supported | Symbol=" + this.mOrderDataToSend.msSymbol + " | CalcMode=" + sCalcMode;
                        return msMessage;
                    }
                }
            }//if (logType == LogType.ORDEREXE_PT_Post_NOK_OnlyForex)



            // |O| marks each record in the response text. Example: an error text of |O|abc|O|def
            // becomes C2 | ORD | RESP | abc||C2 | ORD | RESP | def|| after the replace and the cut
            // of the two leading bars. Text that does not start with |O|, an empty one included,
            // comes back with || appended and no prefix.
            if (logType == LogType.ORDEREXE_PT_Resp)
            {
                msMessage = msLastError + "||";

                if (msMessage.IndexOf("|O|") == 0)
                {
                    msMessage = msMessage.Replace("|O|", "||C2 | ORD | RESP | ");

                    msMessage = msMessage.Substring(2);
                }

                return msMessage;
            }//ORDEREXE_PT_Resp




            if (logType == LogType.POSSYNC_PT_Post)
            {
                msMessage = "";  //No need to Log the response now!


                return msMessage;
            }//POSSYNC_PT_Post

            // Both |P| and |O| markers turn into position-sync prefixes. Example: |P|x becomes C2
            // | POS | SYNC | x||. An empty error text gives ||, which the length test leaves as it
            // is.
            if (logType == LogType.POSSYNC_PT_Resp)
            {
                msMessage = msLastError + "||";

                if (msMessage.Length > 2)
                {
                    msMessage = msMessage.Replace("|P|", "||C2 | POS | SYNC | ");
                    msMessage = msMessage.Replace("|O|", "||C2 | POS | SYNC | ");

                    // TrimStart removes every leading bar, including the two that the first
                    // replace added.
                    msMessage = msMessage.TrimStart(new char[] { '|' });
                }

                return msMessage;
            }//POSSYNC_PT_Resp
            

            
            return msMessage;
        }



        /// <summary>
        /// Each of the four helpers names one log file in the shared folder: DEBUG, ACCOUNT,
        /// ORDEREXE or POSSYNC.
        /// </summary>
        public static void addToLogFile_DEBUG(string str)
        {
            addToLogFile("DEBUG.log", str);
        }



        public static void addToLogFile_ACCOUNT(string str)
        {
            addToLogFile("ACCOUNT.log", str);
        }

        public static void addToLogFile_ORDEREXE(string str)
        {
            addToLogFile("ORDEREXE.log", str);
        }

        public static void addToLogFile_POSSYNC(string str)
        {
            addToLogFile("POSSYNC.log", str);
        }

        //Appends one line, local time then str, to the log file in the platform's folder
        private static void addToLogFile(string sFileName, string str)
        {
            // AppendAllText creates the file when needed but not the folder, so computeFilePath
            // must have made msFolder first. The line holds the local time to the second, a bar,
            // then the text, and an empty str still writes a line.
            File.AppendAllText(msFolder + "\\" + sFileName, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " | " + str + Environment.NewLine);
        }


    }
}
