using System.Collections;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Resources;
using WildBoar;
using Xunit;

public class ResourceTests
{
    [Fact]
    public void EveryEmbeddedImageAndTypedResourceLoads()
    {
        Assembly plugin = typeof(WB_Component).Assembly;
        string[] sets = plugin.GetManifestResourceNames().Where(n => n.EndsWith(".resources")).ToArray();
        Assert.Equal(5, sets.Length);
        foreach (string name in sets)
            using (var reader = new ResourceReader(plugin.GetManifestResourceStream(name)))
                foreach (DictionaryEntry entry in reader)
                    Assert.True(entry.Value is Bitmap || entry.Value is Icon, name + " " + entry.Key);

        foreach (System.Type type in plugin.GetTypes().Where(t => t.Name == "Resources"))
            foreach (PropertyInfo p in type.GetProperties(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).Where(p => p.PropertyType != typeof(ResourceManager) && p.PropertyType != typeof(System.Globalization.CultureInfo)))
                Assert.NotNull(p.GetValue(null));
    }
}
