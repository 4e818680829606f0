/*
 * A DynamicModel backed by a fresh, empty dictionary for each instance.
 */
using System.Collections.Generic;

namespace org.ElvoMex.Core.Model
{
    public class SimpleModel : DynamicModel
    {
        public SimpleModel() : base(new Dictionary<string, object>())
        {
        }
    }
}
