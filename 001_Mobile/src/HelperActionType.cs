namespace Mobile
{
    /// <summary>
    /// The action a HelperAction asks for; no caller names one yet.
    /// </summary>
    public enum HelperActionType
    {
    }
}
