/*
 * Lists the outcomes an API response reports in its requeststatus; several members differ only in
 * spelling or case.
 */
namespace Fendetec.Artwork
{
    /// <summary>
    /// The outcome of an API request (response.requeststatus).
    /// </summary>
    public enum status
    {
        /// <summary>
        /// Values count from 0 in declaration order, so error is 0 and success is 1; errorCodes
        /// takes its two codes from these, so inserting or reordering members changes them.
        /// </summary>
        error,
        success,
        failure,
        failed,
        fail,
        invalid,
        invalidsession,
        completedsearch,
        errordetailsfetched,
        nok,
        ok,
        warning,
        unauthenticated_user,
        SUCCESS,
        ERROR,
        ERROR_UNKNOWN,
        FAIL,
        FAILED,
        FAILURE,
        Fail,
        GENERIC_FAILURE,
        INVALIDSESSION,
        Invalid,
        LOGIN_INVALID,
        OK,
        SESSIONDB_INVALID,
        SYSFAIL,
        AUTHENTICATIONFAILED,
        DB_CONNECT_FAILURE
    }
}
