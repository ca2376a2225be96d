/*
 * Solves the duplicate-point remover on four points with tolerance 0.01 and checks the points kept
 * and the indices grouped under each.
 */
using Rhino.Geometry;
using WildBoar;
using Xunit;
using static Solver;

public class PointComponentTests
{
    [Fact]
    public void RemoveDuplicatePointsGroupsPointsWithinTheDistanceOfTheFirst()
    {
        var c = Solve(new RemoveDuplicatePoints(),
            Items(new Point3d(0, 0, 0), new Point3d(0.01, 0, 0), new Point3d(1, 0, 0), new Point3d(0.02, 0, 0)),
            Items(0.01));
        Assert.Equal("{0}:{0, 0, 0},{1, 0, 0},{0.02, 0, 0}", c.Tree(0));
        // The point at 0.01 is within 0.01 of the origin and joins its group; 0.02 lies 0.02 away
        // and forms its own group.
        Assert.Equal("{0;0;0}:1,0 {0;0;1}:2 {0;0;2}:3", c.Tree(1));
    }
}
