/*
 * Holds an order's fields and a response's status fields as plain strings, each starting empty so
 * an unset field is never null.
 */
namespace PlatformTransmitCom
{
    public class COM_C2OrderData
    {
        public string ok = "";
        public string signalid = "";
        public string systemid = "";
        public string platform = "";
        public string typeofsymbol = "";
        public string market = "";
        public string symbol = "";
        public string expiresat = "";
        public string duration = "";
        public string quant = "";
        public string action = "";

        /// <summary>
        /// These three fields start empty like the rest, and nothing in the class links them to the
        /// order fields above.
        /// </summary>
        public string error = "";      
        public string details = "";
        public string elapsed_time = "";
    }
}
