// Replaces the Microsoft.Owin package's context and path types: the package is served, but it cannot load without
// the Owin package, which the registries do not serve. The per-request context is made by Host.SystemWeb.cs.
namespace Microsoft.Owin
{
    public interface IOwinContext
    {
        Security.IAuthenticationManager Authentication { get; }
        T Get<T>(string key);
    }

    public struct PathString
    {
        public PathString(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }
}
