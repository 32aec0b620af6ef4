/*
 * Serializable record of one placed extra card: owner id, extra id, card type, rotation and hex
 * position. Both constructors fill every field and call Helper.GetUniqueId for a new id when the
 * given id is null or empty.
 */
using System;
using TerraScape.Configs;
using TerraScape.Utilities;

namespace TerraScape.Gameplay
{
    [Serializable]
    public struct BuiltExtra
    {
        public string playerId;

        public string extraId;
        public ExtraCardType extraType;
        public Rotation rotation;
        public HexCoordinates coordinates;

        public BuiltExtra(string playerId, string extraId, ExtraCardType extraType, Rotation rotation, HexCoordinates coordinates)
        {
            this.playerId = playerId;
            this.extraId = !String.IsNullOrEmpty(extraId) ? extraId : Helper.GetUniqueId();
            this.extraType = extraType;
            this.rotation = rotation;
            this.coordinates = coordinates;
        }
        /// <summary>
        /// Copies every field from the source value, but an empty or null source id is replaced
        /// with a newly generated one instead of being copied.
        /// </summary>
        public BuiltExtra(BuiltExtra builtExtra)
        {
            this.playerId = builtExtra.playerId;
            this.extraId = !String.IsNullOrEmpty(builtExtra.extraId) ? builtExtra.extraId : Helper.GetUniqueId();
            this.extraType = builtExtra.extraType;
            this.rotation = builtExtra.rotation;
            this.coordinates = builtExtra.coordinates;
        }
    }
}
