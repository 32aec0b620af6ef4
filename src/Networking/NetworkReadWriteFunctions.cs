/*
 * Mirror serializer extensions that send HexCoordinates as two ints, X then Z.
 */
using Mirror;
using TerraScape.Configs;
using UnityEngine;

namespace TerraScape.Networking
{
    public static class NetworkReadWriteFunctions
    {
        #region Custom Reader / Writer
        public static void WriteMyType(this NetworkWriter writer, HexCoordinates coords)
        {
            writer.WriteInt(coords.X);
            writer.WriteInt(coords.Z);
        }

        public static HexCoordinates ReadMyType(this NetworkReader reader)
        {
            // Reads must follow write order: the first int is X, the second Z.
            return new HexCoordinates(reader.ReadInt(), reader.ReadInt());
        }
        #endregion
    }
}
