namespace belreren.Classes
{
    /// <summary>
    /// The operation a <see cref="MathConverter"/> performs; None (the default) produces no value.
    /// </summary>
    public enum MathOperation
    {
        None,
        Add,
        Subtract,
        Multiply,
        Divide
    }
}
