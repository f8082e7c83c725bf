namespace TormeBex.API
{
    /// <summary>
    /// Members take implicit values 0 to 6, so reordering renumbers them.
    /// </summary>
    public enum UpdateCheckResults
    {
        ConnectionProblem,
        CheckError,
        ValidationError,
        ParseError,
        UpdateDoesNotExist,
        UpdateExist,
        Cancelled
    };
}
