/*
 * Checks that every embedded non-WPF resource set of the plug-in holds only bitmaps and icons,
 * that every static property of its Resources classes returns a value, and that each concrete
 * component with a parameterless constructor builds and yields an id and a 24-pixel icon. Both
 * type scans go through LoadableTypes, so a type that fails to load is skipped instead of stopping
 * the whole scan.
 */
using System.Collections;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Resources;
using WildBoar;
using Xunit;

public class ResourceTests
{
    /// <summary>The plug-in's types that load here: those built on WPF don't under Mono.</summary>
    private static System.Collections.Generic.IEnumerable<System.Type> LoadableTypes(Assembly a)
    {
        // GetTypes throws if any type fails to load; the exception's Types array holds the loaded
        // types with null for the rest, so dropping the nulls keeps what did load.
        try { return a.GetTypes(); }
        catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
    }

    [Fact]
    public void EveryEmbeddedImageAndTypedResourceLoads()
    {
        Assembly plugin = typeof(WB_Component).Assembly;
        // Not the compiled WPF pages (.g.resources).
        string[] sets = plugin.GetManifestResourceNames().Where(n => n.EndsWith(".resources") && !n.EndsWith(".g.resources")).ToArray();
        // The count pins the number of sets, so adding or removing a resource set makes this fail
        // until it is updated.
        Assert.Equal(5, sets.Length);
        foreach (string name in sets)
            using (var reader = new ResourceReader(plugin.GetManifestResourceStream(name)))
                foreach (DictionaryEntry entry in reader)
                    Assert.True(entry.Value is Bitmap || entry.Value is Icon, name + " " + entry.Key);

        // Only the entry properties are checked; the ResourceManager and CultureInfo properties
        // are not entries and are skipped.
        foreach (System.Type type in LoadableTypes(plugin).Where(t => t.Name == "Resources"))
            foreach (PropertyInfo p in type.GetProperties(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).Where(p => p.PropertyType != typeof(ResourceManager) && p.PropertyType != typeof(System.Globalization.CultureInfo)))
                Assert.NotNull(p.GetValue(null));
    }

    [Fact]
    public void EveryJoinedComponentHasItsIconAndAGuidThatParses()
    {
        var types = LoadableTypes(typeof(WB_Component).Assembly)
            .Where(t => typeof(Grasshopper.Kernel.GH_Component).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(System.Type.EmptyTypes) != null)
            .Where(t => t != typeof(TextWriter)).ToList(); // its constructor can't bind here (README)
        Assert.True(types.Count >= 25, types.Count.ToString());
        foreach (System.Type type in types)
        {
            var component = (Grasshopper.Kernel.GH_Component)System.Activator.CreateInstance(type);
            // Reading the id parses its text, tokens from Module1 included; a bad one throws.
            System.Guid id = component.ComponentGuid;
            Assert.NotNull(component.Icon_24x24);
        }
    }
}
