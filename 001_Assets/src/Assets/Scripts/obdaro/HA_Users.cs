/*
 * Result holders that are passed back from calls which save, read or log in a user, plus the
 * status codes a login can end in. Each class only stores its constructor arguments.
 */
using UnityEngine;
using LitJson;


namespace ObdaRo
{
    public class SaveUserSuccessResult
    {
        public HA_DataID userID;
        public HA_DataID patientID;
        public string displayMsgTxt;
        public string urlToOpen;
        public SaveUserSuccessResult(HA_DataID _userID, HA_DataID _patientID, string _displayMsgTxt, string _urlToOpen)
        {
            userID = _userID;
            patientID = _patientID;
            displayMsgTxt = _displayMsgTxt;
            urlToOpen = _urlToOpen;
        }
    }

    public class ReadUserSuccessResult
    {
        public HA_User user;
        public HA_Patient pat;
        public string displayMsgTxt;
        public string urlToOpen;
        public ReadUserSuccessResult(HA_User _user, HA_Patient _pat, string _displayMsgTxt, string _urlToOpen)
        {
            user = _user;
            pat = _pat;
            displayMsgTxt = _displayMsgTxt;
            urlToOpen = _urlToOpen;
        }
    }

    /// <summary>
    /// Several names are aliases. Success, LoginSuccessful and LoggedIn all equal GOOD, and
    /// WrongPassword equals WRONG_PWD. A switch statement therefore cannot list an alias and its
    /// original as separate cases.
    /// </summary>
    public enum LoginResultStatus
    {
        WRONG_PWD,
        NEW_PWD_NEEDED,
        NEW_PWD_TOO_SHORT,
        NEW_PWD_TOO_LONG,
        NEW_PWD_CONTAINS_BAD_CHAR,
        ALBD_LICENSE_CEASED,
        GOOD,
        NEW_EMAIL_VERIF_NEEDED,
        RESEND_EMAIL_VERIF,
        CLIENT_TRIAL_TIME_NOT_YET_STARTED,
        TOO_HIGH_RELEASE_NR,
        APHB_LICENSE_CEASED,
        CLOSE_INFORM_MSG,
        UnknownEMail,
        OtherConnectionProblem,
        UnknownSelfTrainingLoginID,
        Success = GOOD,
        LoginSuccessful = GOOD,
        LoggedIn = GOOD,
        WrongPassword = WRONG_PWD,
    }

    public class LoginResult
    {
        /// <summary>
        /// Exposes the success value as LoginResult.Status.success, which equals GOOD.
        /// </summary>
        public static class Status { public const LoginResultStatus success = LoginResultStatus.Success; }
        public LoginResultStatus status;
        public HA_User user;
        public string detailedErrorMsg;
        public string displayMsgTxt;
        public string urlToOpen;
        /// <summary>
        /// Only the status is required; the other fields default to null, so failure results
        /// usually carry no user.
        /// </summary>
        public LoginResult(LoginResultStatus _status, HA_User _user = null, string _detailedErrorMsg = null, string _displayMsgTxt = null, string _urlToOpen = null)
        {
            status = _status;
            user = _user;
            detailedErrorMsg = _detailedErrorMsg;
            displayMsgTxt = _displayMsgTxt;
            urlToOpen = _urlToOpen;
        }
    }

}
