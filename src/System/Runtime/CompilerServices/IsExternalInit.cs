/*
 * Lets C# init accessors and records build on frameworks that do not define this type; it is
 * hidden from editor completion.
 */
using System.ComponentModel;

namespace System.Runtime.CompilerServices
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    class IsExternalInit
    {
    }
}
