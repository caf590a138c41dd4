// Stands in for the WPFLocalizeExtension NuGet package (not served here): the lex:Loc / lex:LocText markup
// extensions and the LocalizeDictionary.ProviderName attached property the 129 views use.
using System;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Markup;
using System.Xaml;

[assembly: XmlnsDefinition("http://wpflocalizeextension.codeplex.com", "WPFLocalizeExtension.Engine")]
[assembly: XmlnsDefinition("http://wpflocalizeextension.codeplex.com", "WPFLocalizeExtension.Extensions")]

namespace WPFLocalizeExtension.Engine
{
    /// <summary>Names the provider a view's keys are looked up with ("ResourceManager": the view assembly's .resx).</summary>
    public static class LocalizeDictionary
    {
        public static readonly DependencyProperty ProviderNameProperty = DependencyProperty.RegisterAttached(
            "ProviderName", typeof(string), typeof(LocalizeDictionary), new PropertyMetadata(null));

        public static string GetProviderName(DependencyObject obj) => (string)obj.GetValue(ProviderNameProperty);

        public static void SetProviderName(DependencyObject obj, string value) => obj.SetValue(ProviderNameProperty, value);
    }
}

namespace WPFLocalizeExtension.Extensions
{
    /// <summary>
    /// Gives the string under Key from the resources of the assembly that holds the view (the first .resources
    /// that has the key); the key itself where none has it.
    /// </summary>
    [MarkupExtensionReturnType(typeof(object))]
    public class LocExtension : MarkupExtension
    {
        public LocExtension()
        {
        }

        public LocExtension(string key)
        {
            Key = key;
        }

        [ConstructorArgument("key")]
        public string Key { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var root = (serviceProvider?.GetService(typeof(IRootObjectProvider)) as IRootObjectProvider)?.RootObject;
            Assembly assembly = root?.GetType().Assembly;
            if (assembly != null && Key != null)
            {
                foreach (var name in assembly.GetManifestResourceNames().Where(n => n.EndsWith(".resources", StringComparison.Ordinal)))
                {
                    var value = new ResourceManager(name.Substring(0, name.Length - ".resources".Length), assembly).GetString(Key);
                    if (value != null)
                    {
                        return value;
                    }
                }
            }

            return Key;
        }
    }

    public class LocTextExtension : LocExtension
    {
        public LocTextExtension()
        {
        }

        public LocTextExtension(string key) : base(key)
        {
        }
    }
}
