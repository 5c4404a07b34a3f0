/*
 * Always returns null, which PluginManager reads as no shared-structure migration being needed.
 */
using VelsaRo.SDK.Mi.Descriptor;

namespace TeldaDor.SdkManager.Mi.Migrations
{
    public class CommonStructuresMigrationManager
    {
        public string MigrateJsonDescriptorIfNeeded(BaseDescriptor descriptor, string jsonDescriptor)
        {
            return null;
        }
    }
}
