namespace TerraScape.TickSystem
{
    /// <summary>
    /// The ticks a TimeTickSystem offers; each needs an entry in its list of custom ticks.
    /// </summary>
    public enum TickType
    {
        /// <summary>
        /// The game's common tick, e.g. for objectives.
        /// </summary>
        GlobalTick,
        /// <summary>
        /// Once per second.
        /// </summary>
        SECOND_TICK,
        /// <summary>
        /// For getters that poll often, e.g. a tooltip following the mouse.
        /// </summary>
        GETTER_10TPS,
        /// <summary>
        /// For getters that poll rarely.
        /// </summary>
        GETTER_2TPS,
        /// <summary>
        /// For updates that ignore time scaling, e.g. ambient audio; the game scales no time, so it
        /// advances like the others.
        /// </summary>
        Unscaled
    }
}
