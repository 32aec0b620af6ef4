namespace TerraScape
{

    /// <summary>
    /// Returns a string so a console command can report its result back to the caller.
    /// </summary>
    public delegate string CommandHandler(string[] args);
    //! --------------------- Script/Game Data Types defined here --------------------- 

    public enum YesNoInput
    {
        /// <summary>
        /// First member, so a default or unset value reads as invalid rather than yes.
        /// </summary>
        invalid,
        yes,
        no
    }
}
