// Stand-in for EasyAlphabetArabic's EasyArabicCore: text shaping for display is not done here, the text passes through.
namespace EasyAlphabetArabic
{
    public static partial class EasyArabicCore
    {
        public static string CorrectTextMeshPro(string text, int mode = 0) { return text; }
    }
}
