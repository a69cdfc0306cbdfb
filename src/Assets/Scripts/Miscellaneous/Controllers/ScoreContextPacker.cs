/*
 * Packs a blocks-destroyed count and a ball count into one 32-bit value and pairs it with an
 * FNV-1a style check hashed over the context, the score and that packed value. Both are returned
 * as ints by reinterpreting their bits.
 */
using System;

public sealed class ScoreContextPacker
{
    private const uint fnvOffsetBasis = 2166136261u;

    private const uint fnvPrime = 16777619u;

    private readonly uint context;

    private readonly uint score;

    private readonly uint blocksDestroyed;

    private readonly uint ballCount;

    public ScoreContextPacker(uint context, uint score, uint blocksDestroyed, uint ballCount)
    {
        this.context = context;
        this.score = score;
        this.blocksDestroyed = blocksDestroyed;
        this.ballCount = ballCount;
    }

    public Tuple<int, int> GetPackedInt32Tuple()
    {
        // Each count is capped at 65535 to fit 16 bits; e.g. 70000 blocks and 3 balls pack as
        // 0xFFFF0003.
        uint blocks = Math.Min(blocksDestroyed, 0xFFFFu);
        uint balls = Math.Min(ballCount, 0xFFFFu);
        uint packedCounts = (blocks << 16) | balls;

        uint check = fnvOffsetBasis;
        check = mix(check, context);
        check = mix(check, score);
        check = mix(check, packedCounts);

        return new Tuple<int, int>(unchecked((int)packedCounts), unchecked((int)check));
    }

    private static uint mix(uint hash, uint value)
    {
        for (int i = 0; i < 4; i++)
        {
            // Each value is fed in four bytes, lowest byte first, each XORed in before the
            // multiply.
            hash ^= (value >> (i * 8)) & 0xFFu;
            hash = unchecked(hash * fnvPrime);
        }

        return hash;
    }
}
