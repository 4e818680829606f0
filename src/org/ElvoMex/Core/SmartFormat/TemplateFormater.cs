using SmartFormat.Core.Extensions;
using org.ElvoMex.Core.Translation;

namespace org.ElvoMex.Core.SmartFormat
{
    /// <summary>
    /// "{0:template:some.key}" writes the text of another key, formatted with the value.
    /// </summary>
    public class TemplateFormater : IFormatter
    {
        public string Name { get; set; } = "template";

        public bool CanAutoDetect { get; set; }

        public bool TryEvaluateFormat(IFormattingInfo formattingInfo)
        {
            formattingInfo.Write(Text.Get(formattingInfo.Format?.GetLiteralText() ?? "", formattingInfo.CurrentValue));
            return true;
        }
    }
}
