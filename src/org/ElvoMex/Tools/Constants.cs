/*
 * Builds names from a field name: for example "Sound" gives "OnSoundChanged" or "BtnSoundEnable".
 */
namespace org.ElvoMex.Tools
{
    public class Constants
    {
        public static string OnChanged(string field)
        {
            return $"On{field}Changed";
        }
        public static string BtnEnable(string field)
        {
            return $"Btn{field}Enable";
        }
    }
}
