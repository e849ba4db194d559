namespace Project
{
    /// <summary>
    /// Whether MainPage is running a calculation; while Calculating, '=' is ignored and Draw waits.
    /// </summary>
    enum CalculationState
    {
        None,
        Calculating
    }
}
