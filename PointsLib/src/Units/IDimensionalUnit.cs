namespace PointsLib.Units
{
    /// <summary>
    /// A quantity held in a named unit.
    /// </summary>
    public interface IDimensionalUnit
    {
        string UnitSymbol { get; }
        string UnitName { get; }
        double UnitValue { get; }
    }
}
