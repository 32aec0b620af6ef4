namespace TerraScape.Audio
{
    //! --------------------- Audio Data Types defined here --------------------- 

    #region Ambience
    public enum AmbientLayerType
    {
        /// <summary>
        /// Layers ordered from nearest to most distant sound source.
        /// </summary>
        Close,
        Medium,
        Far
    }
    #endregion Ambience

}
