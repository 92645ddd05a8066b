// Stand-in for Unity.Mathematics' math (the one call the program makes: remap).
namespace Unity.Mathematics
{
    public static class math
    {
        public static float remap(float srcStart, float srcEnd, float dstStart, float dstEnd, float x)
        {
            return dstStart + (x - srcStart) / (srcEnd - srcStart) * (dstEnd - dstStart);
        }
    }
}
