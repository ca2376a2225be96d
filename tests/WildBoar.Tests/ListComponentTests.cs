using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using WildBoar;
using Xunit;
using static Solver;

public class ListComponentTests
{
    private static object[] Letters(int n) => Enumerable.Range(0, n).Select(i => (object)((char)('a' + i)).ToString()).ToArray();

    [Fact]
    public void DivideListSplitsIntoEqualBranchesAndPutsTheRestOnTheNextPath()
    {
        var c = Solve(new DivideListComponent(), Letters(10), Items(3));
        Assert.Equal("{0}:a,b,c {1}:d,e,f {2}:g,h,i", c.Tree(0));
        Assert.Equal("{3}:j", c.Tree(1));
    }

    [Fact]
    public void DivideListLeavesBothOutputsEmptyWithFewerItemsThanParts()
    {
        var c = Solve(new DivideListComponent(), Letters(2), Items(3));
        Assert.Equal("", c.Tree(0));
        Assert.Equal("", c.Tree(1));
    }

    [Fact]
    public void CleanDataDropsNullInvalidAndBlankItems()
    {
        object[] data = { new GH_String("a"), null, new GH_String(""), new GH_String("  "), new GH_Number(double.NaN), new GH_Integer(4) };
        var c = Solve(new CleanDataComponent(), Items(true), Items(true), Items(true), data);
        Assert.Equal("{0}:a,4", c.Tree(0));
    }

    [Fact]
    public void CleanDataFlagsKeepNullsAndBlanksOrSkipTheOutput()
    {
        object[] data = { new GH_String("a"), null, new GH_String(" ") };
        Assert.Equal("{0}:a,null, ", Solve(new CleanDataComponent(), Items(true), Items(false), Items(false), data).Tree(0));
        Assert.Equal("", Solve(new CleanDataComponent(), Items(false), Items(true), Items(true), data).Tree(0));
    }

    [Fact]
    public void SplitListKeepsSortedUniqueInteriorIndices()
    {
        var c = Solve(new SplitListMultiComponent(), Letters(10), Items(7, 3, 3, 0, 12));
        Assert.Equal("{0}:a,b,c {1}:d,e,f,g {2}:h,i,j", c.Tree(0));
    }

    [Fact]
    public void PartitionListRepeatsThePatternAndSendsAnIncompleteCycleToTheRemainder()
    {
        var c = Solve(new PartitionListAdvComponent(), Letters(11), Items(2, 3));
        Assert.Equal("{0}:a,b {1}:c,d,e {2}:f,g {3}:h,i,j", c.Tree(0));
        Assert.Equal("{4}:k", c.Tree(1));
    }

    [Fact]
    public void PartitionListRejectsAZeroCount()
    {
        var c = Solve(new PartitionListAdvComponent(), Letters(4), Items(2, 0));
        Assert.Single(c.RuntimeMessages(GH_RuntimeMessageLevel.Error));
        Assert.Equal("", c.Tree(0));
    }
}
