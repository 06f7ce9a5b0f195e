namespace Utilities.FSharp
{
    /// <summary>
    /// Named by the program (as the alias FSMaths) for the maths it takes from the F# libraries;
    /// the program calls no member of it.
    /// </summary>
    public static class MathsProvider
    {
    }
}
