/*
 * Turns phase changes into status text with the remaining time and hands it to SetTextStatus,
 * which does nothing here.
 */
using org.ElvoMex.Core.Translation;
using ZalmeNo.Internal.Proto.QuadaNia;

namespace RocketGame.UI.State
{
    public class StateViewBinder : ARocketStateBehaviour
    {
        /// <summary>
        /// Gives whole seconds by integer division, so 9800 ms gives 9.
        /// </summary>
        protected long StatusTime => (StateCurrent.EndTime - StateCurrent.CurrentTime) / 1000;
        
        protected override void SetPlayStatus()
        {
            SetTextStatus(Text.Get("app.game.phase_play", ""), StateCurrent.GameState);
        }

        protected override void SetBetStatus()
        {
            // D2 pads the seconds, so 7 gives "00:07". At 1000 s or more an empty argument is
            // passed instead.
            SetTextStatus(
                StatusTime < 1000 ? Text.Get("app.game.phase_bet", $"00:{StatusTime:D2}") : Text.Get("app.game.phase_bet", ""),
                StateCurrent.GameState
            );
        }

        protected override void SetLoseStatus()
        {
            SetTextStatus(Text.Get("app.game.phase_win", $"00:{StatusTime:D2}"), StateCurrent.GameState);
        }

        protected virtual void SetTextStatus(string text, PEventGameState status) { }
    }
}
