/*
 * APHA image-list request fields; ImgHelper sets at from its shared token before the pool is
 * built.
 */
namespace ObdaRo
{
    public class GetImgListRequestHelper_APHA
    {
        public string at;
        public string clientVer;
        public string lang;
        public string region;
        public string usrEmail;
        public bool child;
        public string[] words;
    }
}
