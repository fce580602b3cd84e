/*
 * Defines numeric log-entry codes grouped by hundreds: 1xx debug entries, 2xx account entries, 3xx
 * order-execution entries, 4xx position-sync entries, and 999 as Unknown.
 */
namespace PlatformTransmitCom
{
	public enum LogType 
	{
        /// <summary>
        /// Every value is explicit, so inserting or reordering members leaves each code unchanged;
        /// the hundreds digit marks the group.
        /// </summary>
        DEBUG_TXT_FunctionStart = 101,
        DEBUG_TXT_FunctionStart2 = 102,
        DEBUG_TXT_FunctionEnd = 103,
        DEBUG_TXT_FunctionEnd2 = 104,
        DEBUG_TXT_Exception = 105,

        /// <summary>
        /// Initialize and Deinitialize each follow a Post, OK, NOK triple, numbered consecutively
        /// from 201 to 206.
        /// </summary>
        ACCOUNT_TXT_Initialize_Post = 201,
        ACCOUNT_TXT_Initialize_OK = 202,
        ACCOUNT_TXT_Initialize_NOK = 203,

        ACCOUNT_TXT_Deinitialize_Post = 204,
        ACCOUNT_TXT_Deinitialize_OK = 205,
        ACCOUNT_TXT_Deinitialize_NOK = 206,

        ACCOUNT_TXT_Account_Connected = 207,
        ACCOUNT_TXT_Account_Disconnected = 208,

        ACCOUNT_PT_Start = 209,
        ACCOUNT_PT_Stop = 210,
        ACCOUNT_PT_IPConflict_Stop = 211,
        ACCOUNT_PT_IPConflict_Replace = 212,
        ACCOUNT_PT_APIKeyEmpty = 213,
        ACCOUNT_PT_NoHedging = 214,
        ACCOUNT_PT_InstanceExists = 215,

        ORDEREXE_TXT_Post = 301,
        ORDEREXE_TXT_OK = 302,
        ORDEREXE_TXT_NOK = 303,

        /// <summary>
        /// PT codes share their group's hundreds digit and continue numbering after the TXT triple.
        /// </summary>
        ORDEREXE_PT_Post_OK = 304,
        ORDEREXE_PT_Post_OK_QntRounded = 305,
        ORDEREXE_PT_Post_NOK_QntLow = 306,
        ORDEREXE_PT_Post_NOK_OnlyForex = 307,
        ORDEREXE_PT_Resp = 308,

        POSSYNC_TXT_Post = 401,
        POSSYNC_TXT_OK = 402,
        POSSYNC_TXT_NOK = 403,

        POSSYNC_PT_Post = 404,
        POSSYNC_PT_Resp = 405,

		Unknown = 999
	}
}
