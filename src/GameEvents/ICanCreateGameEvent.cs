namespace TerraScape.GameEvents
{
    /// <summary>
    /// A component beside a game event that has a say in whether the event is created.
    /// </summary>
    public interface ICanCreateGameEvent
    {
        bool CanCreate();
    }
}
