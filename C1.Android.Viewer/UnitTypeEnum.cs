namespace C1.Android.Viewer
{
    /// <summary>
    /// Measure units. The members follow the order of Unit.s_UnitsNames, which is indexed by their
    /// values.
    /// </summary>
    internal enum UnitTypeEnum
    {
        Document,
        Inch,
        Mm,
        Pica,
        Point,
        Twip,
        InHs,
        Display,
        Cm,
        Dip,
    }
}
