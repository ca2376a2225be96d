/*
 * Solves the two text components through Solver.Solve, one Items list per input in order, and
 * reads each output tree back as text.
 */
using AlneVia;
using WildBoar;
using Xunit;
using static Solver;

public class TextComponentTests
{
    [Fact]
    public void StringSearchFlagsTextsHoldingAnyKeywordIgnoringCaseByDefault()
    {
        // The empty keyword and the null text match nothing, while "B" finds "ab" and "xb"
        // whatever the case.
        var c = Solve(new StringSearchComponent(), Items("B", ""), Items("ab", null, "xb", "cd"));
        Assert.Equal("{0}:True,False,True,False", c.Tree(0));
        Assert.Equal("{0}:0,2", c.Tree(1));
    }

    [Fact]
    public void StringSearchWithCaseSensitivityMatchesExactly()
    {
        var c = Solve(new StringSearchComponent(), Items("B"), Items("ab", "xB"), Items(true));
        Assert.Equal("{0}:False,True", c.Tree(0));
        Assert.Equal("{0}:1", c.Tree(1));
    }

    [Fact]
    public void StringDuplicateListsRepeatsTheirFirstIndexAndOneFlagPerItem()
    {
        // "c" is the only text that occurs once and the only one flagged True; output 1 holds the
        // first indices of "a" and "b".
        object[] texts = Items("a", "b", "a", "c", "b", "a");
        var all = Solve(new StringDuplicateComponent(), texts);
        Assert.Equal("{0}:a,b,a,b,a", all.Tree(0));
        Assert.Equal("{0}:0,1", all.Tree(1));
        Assert.Equal("{0}:False,False,False,True,False,False", all.Tree(2));
        Assert.Equal("{0}:a,b", Solve(new StringDuplicateComponent(), texts, Items(true)).Tree(0));
    }
}
