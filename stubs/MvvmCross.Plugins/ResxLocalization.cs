// Stand-in for MvvmCross.Plugin.ResxLocalization 7 (not served): the app imports the namespace only; its text provider reads
// a ResourceManager by "namespace.type.name", else by name.
using System.Resources;
using MvvmCross.Localization;

namespace MvvmCross.Plugin.ResxLocalization
{
    public class MvxResxTextProvider : IMvxTextProvider
    {
        readonly ResourceManager _resourceManager;

        public MvxResxTextProvider(ResourceManager resourceManager)
        {
            _resourceManager = resourceManager;
        }

        public string GetText(string namespaceKey, string typeKey, string name)
            => _resourceManager.GetString(namespaceKey + "." + typeKey + "." + name) ?? _resourceManager.GetString(name);
    }
}
