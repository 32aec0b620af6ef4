namespace TerraScape.GameEvents
{
    /// <summary>
    /// Life of a game event, in order: created, set up, running, then one of the two ends.
    /// </summary>
    public enum GameEventState
    {
        Awake,
        Initialized,
        Active,
        Completed,
        Failed
    }
}
