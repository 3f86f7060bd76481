namespace NAMMBLLib
{
    /// <summary>
    /// How a business-logic condition compares a field with its value. The numbers are stored in
    /// condition lines; 8 to 11 are taken by the same-field and empty-value tests.
    /// </summary>
    public enum ComparisonOpEnum
    {
        opEqual = 0,
        opNotEqual = 1,
        opTRGreater = 2,
        opTRLess = 3,
        opTRGreaterOrEqual = 4,
        opTRLessOrEqual = 5,
        opTRLike = 6,
        opTRNotLike = 7
    }

    /// <summary>
    /// How a condition joins the one before it; opLast where there is none.
    /// </summary>
    public enum LogicalOpEnum
    {
        opAND = 0,
        opOR = 1,
        opLast = 2
    }
}
