// Replaces the provider manifest of EntityFramework6.Npgsql (not served by the package registries):
// the PostgreSQL store types (NpgsqlProviderManifest.xml, embedded) and their mapping to and from EDM types.
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Metadata.Edm;
using System.Linq;
using System.Xml;

namespace Npgsql
{
    class NpgsqlProviderManifest : DbXmlEnabledProviderManifest
    {
        public NpgsqlProviderManifest() : base(Load()) { }

        static XmlReader Load()
        {
            var asm = typeof(NpgsqlProviderManifest).Assembly;
            var name = asm.GetManifestResourceNames().First(n => n.EndsWith("NpgsqlProviderManifest.xml"));
            return XmlReader.Create(asm.GetManifestResourceStream(name));
        }

        internal static object Facet(TypeUsage t, string name) =>
            t.Facets.TryGetValue(name, false, out var f) && !f.IsUnbounded ? f.Value : null;

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            var name = storeType.EdmType.Name;
            var edm = StoreTypeNameToEdmPrimitiveType[name];
            switch (edm.PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.String:
                    return name == "varchar" && Facet(storeType, MaxLengthFacetName) is int n
                        ? TypeUsage.CreateStringTypeUsage(edm, true, false, n) : TypeUsage.CreateStringTypeUsage(edm, true, false);
                case PrimitiveTypeKind.Decimal:
                    return Facet(storeType, PrecisionFacetName) is byte p && Facet(storeType, ScaleFacetName) is byte s
                        ? TypeUsage.CreateDecimalTypeUsage(edm, p, s) : TypeUsage.CreateDecimalTypeUsage(edm);
                case PrimitiveTypeKind.Binary: return TypeUsage.CreateBinaryTypeUsage(edm, false);
                case PrimitiveTypeKind.DateTime: return TypeUsage.CreateDateTimeTypeUsage(edm, null);
                default: return TypeUsage.CreateDefaultTypeUsage(edm);
            }
        }

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            PrimitiveType T(string n) => StoreTypeNameToStorePrimitiveType[n];
            switch (((PrimitiveType)edmType.EdmType).PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.Boolean: return TypeUsage.CreateDefaultTypeUsage(T("bool"));
                case PrimitiveTypeKind.Int32: return TypeUsage.CreateDefaultTypeUsage(T("int4"));
                case PrimitiveTypeKind.Binary: return TypeUsage.CreateBinaryTypeUsage(T("bytea"), false);
                case PrimitiveTypeKind.DateTime: return TypeUsage.CreateDateTimeTypeUsage(T("timestamp"), null);
                case PrimitiveTypeKind.Decimal:
                    return TypeUsage.CreateDecimalTypeUsage(T("numeric"), Facet(edmType, PrecisionFacetName) as byte? ?? 18,
                        Facet(edmType, ScaleFacetName) as byte? ?? 2);
                case PrimitiveTypeKind.String:
                    return Facet(edmType, MaxLengthFacetName) is int max
                        ? TypeUsage.CreateStringTypeUsage(T("varchar"), true, false, max) : TypeUsage.CreateStringTypeUsage(T("text"), true, false);
            }
            // Kinds other than these six throw here; the real manifest also maps others, such as
            // Int64 to int8.
            throw new System.NotSupportedException("No PostgreSQL type for " + edmType);
        }

        /// <summary>
        /// Gives null for every information type; the real manifest returns the store schema
        /// definition and mapping.
        /// </summary>
        protected override XmlReader GetDbInformation(string informationType) => null;

        public override bool SupportsEscapingLikeArgument(out char escapeCharacter)
        {
            escapeCharacter = '\\';
            return true;
        }

        public override string EscapeLikeArgument(string argument) =>
            argument.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_");
    }
}
