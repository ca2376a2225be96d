/*
 * Solves the document components with fixed inputs against a new active RhinoDoc and checks what
 * they output, draw and add to the document. The three cases are a text entity that is previewed
 * and baked, two objects baked onto a named layer, and items exported one per file into a
 * temporary folder. The constructor gives each test an empty document, and Dispose removes the
 * export folder, which only the save test fills.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using WildBoar;
using Xunit;
using static Solver;

public class DocumentComponentTests : IDisposable
{
    /// <summary>
    /// The folder is unique to each test instance. Nothing here creates it; the save component
    /// writes into it.
    /// </summary>
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "wb-doc-" + Guid.NewGuid().ToString("N"));

    public DocumentComponentTests()
    {
        // An empty document is what lets the counts hold: two objects after baking, and none after
        // saving.
        RhinoDoc.ActiveDoc = new RhinoDoc();
    }

    public void Dispose()
    {
        if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
    }

    /// <summary>
    /// The two items are of different kinds, a point and a line. Baking them yields two objects,
    /// and saving them yields one file whose line starts with each kind.
    /// </summary>
    private static object[] Geometry() => Items(new GH_Point(new Point3d(1, 2, 3)), new GH_Line(new Line(Point3d.Origin, new Point3d(1, 0, 0))));

    [Fact]
    public void TextEntityIsPreviewedAndBakedWithItsColour()
    {
        var c = Solve(new TextEntityComponent(), Items("Hi"), null, Items(2.0), Items(4), Items("255,0,0"), Items("Arial"), Items(1));
        var goo = (WbTextGoo)c.Params.Output[0].VolatileData.AllData(true).Single();
        Assert.Equal(TextJustification.TopCenter, goo.Value.Justification);
        Assert.True(goo.Value.Font.Bold);

        var pipeline = new DisplayPipeline();
        goo.DrawViewportWires(new GH_PreviewWireArgs(pipeline, Color.Black));
        // The drawn record carries the text, the colour as hex, height 2 and the font. It ends
        // with the TopCenter justification split into Center and Top.
        Assert.Equal("text|Hi|#FF0000|2|Arial|Center|Top", pipeline.Drawn.Single());

        Assert.True(goo.BakeGeometry(RhinoDoc.ActiveDoc, new ObjectAttributes(), out Guid id));
        RhinoObject baked = RhinoDoc.ActiveDoc.Objects.FindId(id);
        Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), baked.Attributes.ObjectColor.ToArgb());
        Assert.Equal("Hi", ((TextEntity)baked.Geometry).PlainText);
    }

    [Fact]
    public void TextEntityWarnsOfEmptyText()
    {
        var c = Solve(new TextEntityComponent(), Items(""));
        // Empty text gives exactly one warning and an empty first output rather than a text item.
        Assert.Single(c.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
        Assert.Equal("", c.Tree(0));
    }

    [Fact]
    public void BakeAddsTheGeometryToANewLayerWithNameColourAndUserStrings()
    {
        var c = Solve(new ObjectBakeComponent(), Items(true), Geometry(), Items("L1"), Items("n"), Items("0,0,255"), null, Items("v"), Items("k"));
        RhinoDoc doc = RhinoDoc.ActiveDoc;
        int layer = doc.Layers.Find("L1", true);
        Assert.True(layer >= 0);
        Assert.Equal(2, doc.Objects.Count());
        foreach (RhinoObject o in doc.Objects)
        {
            Assert.Equal(layer, o.Attributes.LayerIndex);
            Assert.Equal("n", o.Attributes.Name);
            Assert.Equal(ObjectColorSource.ColorFromObject, o.Attributes.ColorSource);
            Assert.Equal(Color.FromArgb(0, 0, 255).ToArgb(), o.Attributes.ObjectColor.ToArgb());
            Assert.Equal("v", o.Attributes.GetUserString("k"));
        }
        // The output holds one entry per baked object, matching the two found in the document.
        Assert.Equal(2, c.Params.Output[0].VolatileData.DataCount);
    }

    [Fact]
    public void SaveExportsEachItemAloneAndNamesTheFilesWritten()
    {
        var c = Solve(new ObjectSaveComponent(), Items(true), Items(_folder), Items("a", "b"), Geometry(), Items("Set1"));
        string[] paths = c.Params.Output[0].VolatileData.AllData(true).Select(g => g.ToString()).ToArray();
        Assert.Equal(new[] { Path.Combine(_folder, "a.3dm"), Path.Combine(_folder, "b.3dm") }, paths);
        // Each file holds a single line for its single item, tagged with the set name between
        // tabs, and the active document stays empty.
        Assert.StartsWith("Point", File.ReadAllLines(paths[0]).Single());
        Assert.StartsWith("Line", File.ReadAllLines(paths[1]).Single());
        Assert.Contains("\tSet1\t", File.ReadAllLines(paths[0]).Single());
        Assert.Empty(RhinoDoc.ActiveDoc.Objects);
    }
}
