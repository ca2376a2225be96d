namespace norneVik.Rhino.SnappingGecko
{
    /// <summary>A horizontal guide holds a Y, a vertical one an X.</summary>
    public enum SnapGuideOrientation
    {
        Horizontal,
        Vertical
    }
}
