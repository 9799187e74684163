namespace CVCalc
{
    // Imported with "using static" by CCVCalc.cs; the sizing routines themselves live in CCVCalc.
    public static class CVSizingCalcs
    {
    }

    public static class Dirty
    {
    }
}
