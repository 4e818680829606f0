// Stands in for the seats' button panels, the cabinet's input hardware: a panel per seat, its
// buttons pressed and released by typed lines.
using System;
using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Core;
using SolreTec.Common.Device;

namespace Device
{
    public class ButtonPanel : APlayerDevice
    {
        private ButtonPanel(int seat) : base(seat)
        {
        }

        /// <summary>
        /// Connects a panel for each seat (1-based); GlobalModel "PlayersDevices" lists them in
        /// seat order, replacing the panels connected before.
        /// </summary>
        public static void Connect(params int[] seats) => Settings.GlobalModel.Set("PlayersDevices",
            seats.Distinct().OrderBy(s => s).Select(s => (APlayerDevice)new ButtonPanel(s)).ToList());

        /// <summary>
        /// "3 first" presses and releases seat 3's first button; "3 first down" holds it and
        /// "3 first up" releases it. A button is named by a part of its ECustomInputCode name:
        /// first, second, double, up, down, take. False, and nothing pressed, when the line is not
        /// for a connected panel's button.
        /// </summary>
        public static bool Input(string line)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length is < 2 or > 3 || !int.TryParse(words[0], out var seat)) return false;
            var panel = Settings.GlobalModel.Get<List<APlayerDevice>>("PlayersDevices")
                ?.OfType<ButtonPanel>().FirstOrDefault(p => p.PlayerIndex == seat);
            var codes = Enum.GetValues<ECustomInputCode>()
                .Where(c => c.ToString().Contains(words[1], StringComparison.OrdinalIgnoreCase)).ToList();
            var action = words.Length == 3 ? words[2].ToLowerInvariant() : "click";
            if (panel == null || codes.Count == 0 || action is not ("click" or "down" or "up")) return false;
            if (action != "up") panel.SetBtnValue(codes[0], true);
            if (action != "down") panel.SetBtnValue(codes[0], false);
            return true;
        }
    }
}
