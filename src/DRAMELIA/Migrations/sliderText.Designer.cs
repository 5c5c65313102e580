namespace DRAMELIA.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;

    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed partial class sliderText : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(sliderText));

        string IMigrationMetadata.Id
        {
            get { return "202003251201490_sliderText"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}
