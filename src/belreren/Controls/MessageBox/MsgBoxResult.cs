namespace belreren.Controls.MessageBox
{
    /// <summary>
    /// Ok is the zero value, so an unset result reads as Ok.
    /// </summary>
    public enum MsgBoxResult
    {
        Ok,
        No,
        Cancel
    }
}
