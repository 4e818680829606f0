using System;
using System.Globalization;
using SmartFormat.Core.Extensions;

namespace org.ElvoMex.Core.SmartFormat
{
    /// <summary>
    /// "{0:point:}" writes a number kept in hundredths with a decimal point: 150 gives "1.50".
    /// </summary>
    public class PointFormater : IFormatter
    {
        public string Name { get; set; } = "point";

        public bool CanAutoDetect { get; set; }

        public bool TryEvaluateFormat(IFormattingInfo formattingInfo)
        {
            if (formattingInfo.CurrentValue is not IConvertible value) return false;
            formattingInfo.Write((value.ToDecimal(CultureInfo.InvariantCulture) / 100).ToString("0.00", CultureInfo.InvariantCulture));
            return true;
        }
    }
}
