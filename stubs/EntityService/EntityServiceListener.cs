// Stand-in for the VALRELIO.Runtime.EntityService product module, which is not part of this code: a plain listener that
// lets the runtime start, since the runtime registers it by name.
using VALRELIO.Runtime.Core;

namespace VALRELIO.Runtime.EntityService
{
    public class EntityServiceListener : AbstractRuntimeListener
    {
    }
}
