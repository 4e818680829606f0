using org.ElvoMex.Core;
using UnityEngine;

namespace org.ElvoMex.Tools.Texts
{
    /// <summary>
    /// A component with a text format set in the scene ("{0}" unless set).
    /// </summary>
    public abstract class AHaveFormatField : MonoBehaviourTool
    {
        [SerializeField] private string _format = "{0}";

        protected string Format => _format;
    }
}
