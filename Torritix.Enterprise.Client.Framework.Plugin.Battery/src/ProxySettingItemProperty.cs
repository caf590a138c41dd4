/*
 * Holds one proxy setting's name, allowed values, description and read-only, internal and locked
 * flags, without behavior.
 */
namespace Torritix.Enterprise.Client.Framework.Plugin.Battery
{
  internal class ProxySettingItemProperty
  {
    public string SettingName { get; set; }

    public string[] SupportedValues { get; set; }

    public string Description { get; set; }

    public bool IsReadOnly { get; set; }

    public bool IsInternal { get; set; }

    public bool IsLocked { get; set; }
  }
}
