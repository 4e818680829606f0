using System;
using org.ElvoMex.Core;

namespace SolreTec.Common.Tools.Indexing
{
    /// <summary>
    /// Binding follows Index: 0 means unbound, and any other value binds.
    /// </summary>
    public abstract class AIndexedBinder : MonoBehaviourTool, IIndexed
    {
        public AIndexedBinder()
        {
            AddDestroy(Unbind);
        }

        private int _index;

        public int Index
        {
            get => _index;
            set
            {
                // Unbind and Bind both run for any nonzero value, so a negative index is unbound too.
                if (_index != 0)
                {
                    Unbind();
                }

                _index = value;

                if (value != 0)
                {
                    Bind();
                }
            }
        }

        protected virtual void Bind()
        {
        }

        protected virtual void Unbind()
        {
        }
    }
}
