namespace TerraScape.Loca
{
    /// <summary>
    /// Types of styles used in localization
    /// </summary>
    public enum LocaStyleType
    {
        Bold,
        Italic,
        Colon,
        Color,
        Underline,
        Strikethrough,
        UpperCase,
        LowerCase
    }

    /// <summary>
    /// Types of tags used in localization
    /// </summary>
    public enum LocaTagType
    {
        /// <summary>
        /// NONE is the default, meaning text carries no tag.
        /// </summary>
        NONE,
        Deck,
        Building,
        Feature,
        Biome,
        Points,
        Player,
        Card,
        Nesting,
        Level
    }
}
