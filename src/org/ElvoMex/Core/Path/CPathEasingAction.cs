/*
 * Receives each eased value that EasingPath computes for a path step.
 */
namespace org.ElvoMex.Core.Path
{
    public delegate void CPathEasingAction(float value);
}
