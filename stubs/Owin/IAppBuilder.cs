// Replacement for the Owin package (not served by the registries): the application-builder interface
// that DRAMELIA.Startup receives from the host in Microsoft.Owin.Host.SystemWeb.
using System.Collections.Generic;

namespace Owin
{
    public interface IAppBuilder
    {
        IDictionary<string, object> Properties { get; }
    }
}
