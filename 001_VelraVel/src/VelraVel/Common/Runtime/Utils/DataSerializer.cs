/*
 * Converts objects to compact JSON and back with FullSerializer, sharing one static fsSerializer
 * across calls. Each call asserts success without warnings, so a failure or warning surfaces as an
 * exception rather than a partial result.
 */
using FullSerializer;

namespace VelraVel.Common.Runtime.Utils
{
    public static class DataSerializer
    {
        private static readonly fsSerializer Serializer = new fsSerializer();

        public static string Serialize<T>(T instanceToSerialize)
        {
            fsData data;
            Serializer.TrySerialize(instanceToSerialize, out data).AssertSuccessWithoutWarnings();
            return fsJsonPrinter.CompressedJson(data);
        }

        public static T Deserialize<T>(string dataToDeserialize) where T : new()
        {
            fsData data = fsJsonParser.Parse(dataToDeserialize);
            T deserialized = new T();
            Serializer.TryDeserialize(data, ref deserialized).AssertSuccessWithoutWarnings();

            return deserialized;
        }

        /// <summary>
        /// Fills an existing instance instead of constructing one, so types without a parameterless
        /// constructor work and a caller-owned object is populated in place.
        /// </summary>
        public static void Deserialize<T>(string dataToDeserialize, ref T actualData)
        {
            fsData data = fsJsonParser.Parse(dataToDeserialize);

            Serializer.TryDeserialize(data, ref actualData).AssertSuccessWithoutWarnings();
        }
    }
}
