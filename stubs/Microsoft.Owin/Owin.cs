// Replaces the Microsoft.Owin package's context and path types: the package is served, but it cannot load without
// the Owin package, which the registries do not serve. The per-request context is made by Host.SystemWeb.cs.
namespace Microsoft.Owin
{
    public interface IOwinContext
    {
        Security.IAuthenticationManager Authentication { get; }
        T Get<T>(string key);
        IOwinContext Set<T>(string key, T value);
    }

    public struct PathString
    {
        public PathString(string value)
        {
            if (!string.IsNullOrEmpty(value) && value[0] != '/') throw new System.ArgumentException("The path must start with '/'.", nameof(value));
            Value = value;
        }

        public string Value { get; }
        public bool HasValue => !string.IsNullOrEmpty(Value);
        public override string ToString() => Value ?? "";
    }
}
