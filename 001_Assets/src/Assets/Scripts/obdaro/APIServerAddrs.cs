/*
 * Holds the base address of each backend service and switches all of them together. The choices
 * are production, a development set, a local set, or any host the user types in. The static
 * constructor reads the saved choice from HaPlayerPrefs and applies it without writing it back, so
 * a choice lasts across launches. SwitchToThis applies a new choice and also saves it. Callers
 * read the current bases through the accessor methods and append endpoint paths. CurrentAddr keeps
 * the typed value for prefilling the input field and for the server label.
 */
using UnityEngine;


namespace ObdaRo
{
    public static class APIServerAddrs
    {
        /// <summary>
        /// Keywords that _SwitchToThis recognises, compared after the input is lowercased and
        /// trimmed.
        /// </summary>
        private const string PROD_INPUT = "prod";
        private const string DEV_INPUT = "dev";
        private const string LOCAL_INPUT = "local";
        private const string PLAYERPREFS_LOCAL_HEADAPP_SERVER_ADDR = "LOCAL_HEADAPP_SERVER_ADDR";

        /// <summary>
        /// Empty for production; otherwise the chosen keyword or custom host, shown back in the
        /// input field and the label.
        /// </summary>
        static private string CurrentAddr = "";

        // ClinicLogoServer
        static private string _ClinicLogoServer = PROD_CLINIC_LOGO_SERVER;
        private const string PROD_CLINIC_LOGO_SERVER = "https://gw.service.example/";

        // MemoImgUploadServer
        static private string _MemoImgUploadServer = PROD_MEMO_IMG_UPLOAD_SERVER;
        private const string PROD_MEMO_IMG_UPLOAD_SERVER = "https://bef.service.example/";
        private const string LOCALHOST_MEMO_IMG_UPLOAD_SERVER = "";

        // UserDataServer
        static private string _UserDataServer = PROD_USER_DATA_SERVER;
        private const string PROD_USER_DATA_SERVER = "https://ff.service.example/";
        private const string DEVEL_USER_DATA_SERVER = "";
        private const string LOCALHOST_USER_DATA_SERVER = "";

        // ImageServer
        static private string _ImageServer = PROD_IMAGE_SERVER;
        public static string DEVEL_IMAGE_SERVER = "", PROD_IMAGE_SERVER = "https://ldg.service.example/", LOCALHOST_IMAGE_SERVER = "";

        // ViscResultImageServer
        static private string _ViscResultImageServer = PROD_VISC_RESULT_IMAGE_SERVER;
        public static string DEVEL_VISC_RESULT_IMAGE_SERVER = "", PROD_VISC_RESULT_IMAGE_SERVER = "https://ew.service.example/", LOCALHOST_VISC_RESULT_IMAGE_SERVER = "";

        // ViscResultEmailServer
        static private string _ViscResultEmailServer = PROD_VISC_RESULT_IMAGE_SERVER;
        public static string DEVEL_VISC_RESULT_EMAIL_SERVER = "", PROD_VISC_RESULT_EMAIL_SERVER = "https://mw.service.example/", LOCALHOST_VISC_RESULT_EMAIL_SERVER = "";
        
        // TranslationsServer
        static private string _TranslationsServer = PROD_TRANSLATION_SERVER;
        public static string PROD_TRANSLATION_SERVER = "https://dlp.service.example/", LOCALHOST_TRANSLATION_SERVER = "";

        /// <summary>
        /// Runs before any accessor is used. Whenever _SwitchToThis completes, it assigns all seven
        /// service fields, so the saved choice replaces the field initializers above.
        /// </summary>
        static APIServerAddrs()
        {
            _SwitchToThis(HaPlayerPrefs.GetString(PLAYERPREFS_LOCAL_HEADAPP_SERVER_ADDR), doPlayerprefsWrite: false);
        }

        public static string ClinicLogoServer()
        {
            return _ClinicLogoServer;
        }
        public static string MemoImgUploadServer()
        {
            return _MemoImgUploadServer;
        }
        public static string UserDataServer()
        {
            return _UserDataServer;
        }
        public static string ImageServer()
        {
            return _ImageServer;
        }
        public static string VISCResultImageServer()
        {
            return _ViscResultImageServer;
        }
        public static string VISCResultEMailServer()
        {
            return _ViscResultEmailServer;
        }
        public static string TranslationsServer()
        {
            return _TranslationsServer;
        }


        /// <summary>
        /// CurrentAddr is cleared so the input field shows nothing when production is active.
        /// </summary>
        static void SwitchToProdServers()
        {
            CurrentAddr = "";

            _ClinicLogoServer = PROD_CLINIC_LOGO_SERVER;
            _MemoImgUploadServer = PROD_MEMO_IMG_UPLOAD_SERVER;
            _UserDataServer = PROD_USER_DATA_SERVER;
            _ImageServer = PROD_IMAGE_SERVER;
            _ViscResultImageServer = PROD_VISC_RESULT_IMAGE_SERVER;
            _ViscResultEmailServer = PROD_VISC_RESULT_EMAIL_SERVER;
            _TranslationsServer = PROD_TRANSLATION_SERVER;
        }
        static void SwitchToDevelServers()
        {
            CurrentAddr = DEV_INPUT;

            // In the dev set, clinic logos, memo uploads and translations stay on production.
            _ClinicLogoServer = PROD_CLINIC_LOGO_SERVER;
            _MemoImgUploadServer = PROD_MEMO_IMG_UPLOAD_SERVER;

            _UserDataServer = DEVEL_USER_DATA_SERVER;
            _ImageServer = DEVEL_IMAGE_SERVER;
            _ViscResultImageServer = DEVEL_VISC_RESULT_IMAGE_SERVER;
            _ViscResultEmailServer = DEVEL_VISC_RESULT_EMAIL_SERVER;
            _TranslationsServer = PROD_TRANSLATION_SERVER;
        }
        static void SwitchToLocalServers()
        {
            CurrentAddr = LOCAL_INPUT;

            _ClinicLogoServer = PROD_CLINIC_LOGO_SERVER;
            // In the local set, only clinic logos stay on production.
            _MemoImgUploadServer = LOCALHOST_MEMO_IMG_UPLOAD_SERVER;

            _UserDataServer = LOCALHOST_USER_DATA_SERVER;
            _ImageServer = LOCALHOST_IMAGE_SERVER;
            _ViscResultImageServer = LOCALHOST_VISC_RESULT_IMAGE_SERVER;
            _ViscResultEmailServer = LOCALHOST_VISC_RESULT_EMAIL_SERVER;
            _TranslationsServer = LOCALHOST_TRANSLATION_SERVER;
        }

        /// <summary>
        /// Normalizes the input, then either matches a preset or treats the input as a host name.
        /// An empty value or prod deletes the saved key instead of storing it, so the next launch
        /// also starts on production. For example, " MyHost " becomes "myhost", is saved, and each
        /// service gets plain http on that host with its own fixed port, such as 8000 for user
        /// data.
        /// </summary>
        public static void _SwitchToThis(string addr, bool doPlayerprefsWrite)
        {
            // addr must not be null, because ToLower would throw before any branch is reached.
            addr = addr.ToLower().Trim();
            if (string.IsNullOrEmpty(addr) || addr == PROD_INPUT)
            {
                if (doPlayerprefsWrite)
                {
                    HaPlayerPrefs.DeleteKey(PLAYERPREFS_LOCAL_HEADAPP_SERVER_ADDR);
                }
                SwitchToProdServers();
                return;
            }
            if (addr == DEV_INPUT)
            {
                if (doPlayerprefsWrite)
                {
                    HaPlayerPrefs.SetString(PLAYERPREFS_LOCAL_HEADAPP_SERVER_ADDR, DEV_INPUT);
                }
                SwitchToDevelServers();
                return;
            }
            if (addr == LOCAL_INPUT)
            {
                if (doPlayerprefsWrite)
                {
                    HaPlayerPrefs.SetString(PLAYERPREFS_LOCAL_HEADAPP_SERVER_ADDR, LOCAL_INPUT);
                }
                SwitchToLocalServers();
                return;
            }

            // A custom host is saved in its lowercased and trimmed form, which is what the static
            // constructor reads back.
            if (doPlayerprefsWrite)
            {
                HaPlayerPrefs.SetString(PLAYERPREFS_LOCAL_HEADAPP_SERVER_ADDR, addr);
            }

            CurrentAddr = addr;

            // Clinic logos come from production in every branch, even for a custom host.
            _ClinicLogoServer = PROD_CLINIC_LOGO_SERVER;

            _MemoImgUploadServer = "http://" + addr + ":8002/";
            _UserDataServer = "http://" + addr + ":8000/";
            _ImageServer = "http://" + addr + ":5000/";
            _ViscResultImageServer = "http://" + addr + ":8003/";
            _ViscResultEmailServer = "http://" + addr + ":8005/";
            _TranslationsServer = "http://" + addr + ":8007/";
        }
        /// <summary>
        /// Entry point for a user's choice; unlike the static constructor path, it saves the value.
        /// </summary>
        public static void SwitchToThis(string addr)
        {
            _SwitchToThis(addr, doPlayerprefsWrite: true);
        }

        public static string GetAddrInputFieldPrefill()
        {
            return CurrentAddr;
        }

        /// <summary>
        /// Identifies the current choice by comparing the user-data base against the presets.
        /// Production gets no label, and anything that matches no preset is labelled with the typed
        /// host.
        /// </summary>
        public static string GetChosenServerDisplay()
        {
            if (_UserDataServer == PROD_USER_DATA_SERVER)
            {
                return "";
            }
            if (_UserDataServer == DEVEL_USER_DATA_SERVER)
            {
                return "API-Server: dev";
            }
            if (_UserDataServer == LOCALHOST_USER_DATA_SERVER)
            {
                return "API-Server: local";
            }
            return "API-Server: " + CurrentAddr;
        }
    }
}
