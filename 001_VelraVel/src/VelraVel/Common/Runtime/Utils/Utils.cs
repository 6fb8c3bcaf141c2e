namespace VelraVel.Common.Runtime.Utils
{
    public static class Utils
    {
        /// <summary>
        /// Brings an index back into 0..count-1 from either side, e.g. -1 gives count - 1 and count gives 0.
        /// </summary>
        public static int WrapIndex(int index, int count)
        {
            return ((index % count) + count) % count;
        }
    }
}
