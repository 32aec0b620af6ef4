namespace TerraScape.Audio
{
    /// <summary>
    /// The mixer channels sounds play on; AudioSystem routes each source to the group set up for
    /// its channel.
    /// </summary>
    public enum AudioChannel
    {
        Ambient,
        AmbientIndoorOneShot,
        Menu,
        UI,
        /// <summary>
        /// Sounds of the points labels.
        /// </summary>
        usages
    }
}
