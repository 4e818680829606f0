/*
 * Lets a key be translated in place: "key".Text() looks it up through Translation.Text.Get.
 */
namespace org.ElvoMex.Core.Translation
{
    public static class TextExtensions
    {
        public static string Text(this string key) => Translation.Text.Get(key);
    }
}
