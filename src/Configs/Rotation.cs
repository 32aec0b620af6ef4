namespace TerraScape.Configs
{
    /// <summary>
    /// Rotation of a placed card in 30° units: R0 is 0°, R11 is 330°. GameHelper turns it into
    /// degrees with (int)rotation * 30 and steps it modulo 12.
    /// </summary>
    public enum Rotation
    {
        R0, R1, R2, R3, R4, R5, R6, R7, R8, R9, R10, R11,

        /// <summary>
        /// One hex side (60°): (int)direction * whole gives a HexDirection's angle.
        /// </summary>
        whole = R2,

        /// <summary>
        /// Half a turn (180°).
        /// </summary>
        opposite = R6
    }

    /// <summary>
    /// The angle a card turns by per rotate input: 60° keeps it on the hex sides, 90° and 120°
    /// suit square and triangular footprints.
    /// </summary>
    public enum RotationStep
    {
        Degree60,
        Degree90,
        Degree120
    }
}
