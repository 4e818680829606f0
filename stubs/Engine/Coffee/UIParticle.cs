// Stands in for Coffee.UIExtensions' UIParticle (particles in UI): holds its scale; nothing is simulated or drawn.
using UnityEngine.UI;

namespace Coffee.UIExtensions
{
    public class UIParticle : Graphic
    {
        public float scale { get; set; } = 1;

        public void Play()
        {
        }
    }
}
