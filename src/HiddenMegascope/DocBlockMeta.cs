/*
 * Configures a level's doc block and rolls the random values it needs. The string constructor
 * reads an 18-field comma-separated definition in the same order that export writes it, and any
 * missing field keeps its default. IsEnabled and allEffects depend on which of the three effect
 * weightings are positive, and getNextEffect picks one of them by weight. The other get methods
 * draw the visit timing, heal counts and amounts, block counts, HP and block types from the stored
 * ranges, swapping reversed bounds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

[Serializable]
public sealed class DocBlockMeta
{
    /// <summary>
    /// Fields are comma-separated, and the two block-list fields separate names with '|'. A full
    /// definition has exactly 18 fields, in the order the constructor reads them.
    /// </summary>
    const char fieldSeparator = ',';
    const char blockSeparator = '|';
    const int fieldCount = 18;

    /// <summary>
    /// Turn range between visits; getTurnsUntilNextVisit picks from it inclusively, swapping the
    /// ends if they are reversed.
    /// </summary>
    public int minTurnsBetweenVisits = 3;
    public int maxTurnsBetweenVisits = 5;

    /// <summary>
    /// Relative chances of each effect. All three start at zero, so the definition stays disabled
    /// until at least one weighting is positive.
    /// </summary>
    public int healingEffectWeighting;
    public int transformEffectWeighting;
    public int addBlocksEffectWeighting;

    public BlockType preferredBlock = BlockType.square;
    /// <summary>
    /// countPercent is the fraction range of active blocks healed per visit; hpPercent is the
    /// fraction of a block's current hit points restored.
    /// </summary>
    public float countPercentMin = 0.2f;
    public float countPercentMax = 0.4f;
    public float hpPercentMin = 0.2f;
    public float hpPercentMax = 0.5f;

    /// <summary>
    /// Types a transformed or added block may become; an empty list falls back to square in
    /// getEffectBlockType.
    /// </summary>
    public List<BlockType> blocksToChangeTo = new List<BlockType>(3);
    public int minBlocksToTransform = 1;
    public int maxBlocksToTransform = 3;

    public List<BlockType> blocksToAdd = new List<BlockType>(3);
    public int minBlocksToAdd = 1;
    public int maxBlocksToAdd = 3;
    public int minBlockHP = 1;
    public int maxBlockHP = 10;

    public DocBlockMeta()
    {
    }

    /// <summary>
    /// A blank reference, or "-", "0" or "none" in any case, keeps every default, so the meta stays
    /// disabled.
    /// </summary>
    public DocBlockMeta(string reference, string levelID)
    {
        if (string.IsNullOrEmpty(reference))
        {
            return;
        }

        string trimmed = reference.Trim();
        if (trimmed.Length == 0 || trimmed == "-" || trimmed == "0" || string.Equals(trimmed, "none", StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        string[] fields = trimmed.Split(fieldSeparator);
        // A wrong field count is logged but parsing continues: missing trailing fields keep their
        // defaults, and extra fields are ignored.
        if (fields.Length != fieldCount)
        {
            MDebug.LogError(string.Format("[DocBlockMeta] Level '{0}' has a doc block definition with {1} fields instead of {2}: '{3}'", levelID, fields.Length, fieldCount, reference));
        }

        // index++ walks the fields in the same order that export writes them, so reordering either
        // side shifts every later value.
        int index = 0;
        minTurnsBetweenVisits = intField(fields, index++, minTurnsBetweenVisits);
        maxTurnsBetweenVisits = intField(fields, index++, maxTurnsBetweenVisits);
        healingEffectWeighting = intField(fields, index++, healingEffectWeighting);
        transformEffectWeighting = intField(fields, index++, transformEffectWeighting);
        addBlocksEffectWeighting = intField(fields, index++, addBlocksEffectWeighting);
        preferredBlock = blockField(fields, index++, preferredBlock);
        countPercentMin = floatField(fields, index++, countPercentMin);
        countPercentMax = floatField(fields, index++, countPercentMax);
        hpPercentMin = floatField(fields, index++, hpPercentMin);
        hpPercentMax = floatField(fields, index++, hpPercentMax);
        blockListField(fields, index++, blocksToChangeTo);
        minBlocksToTransform = intField(fields, index++, minBlocksToTransform);
        maxBlocksToTransform = intField(fields, index++, maxBlocksToTransform);
        blockListField(fields, index++, blocksToAdd);
        minBlocksToAdd = intField(fields, index++, minBlocksToAdd);
        maxBlocksToAdd = intField(fields, index++, maxBlocksToAdd);
        minBlockHP = intField(fields, index++, minBlockHP);
        maxBlockHP = intField(fields, index++, maxBlockHP);
    }

    public bool IsEnabled
    {
        // Same test as allEffects: any positive weighting enables the doc block.
        get { return healingEffectWeighting > 0 || transformEffectWeighting > 0 || addBlocksEffectWeighting > 0; }
    }

    public string export()
    {
        StringBuilder sb = new StringBuilder(96);
        sb.Append(minTurnsBetweenVisits).Append(fieldSeparator);
        sb.Append(maxTurnsBetweenVisits).Append(fieldSeparator);
        sb.Append(healingEffectWeighting).Append(fieldSeparator);
        sb.Append(transformEffectWeighting).Append(fieldSeparator);
        sb.Append(addBlocksEffectWeighting).Append(fieldSeparator);
        sb.Append(preferredBlock).Append(fieldSeparator);
        // Floats are written with the invariant culture so the decimal mark is '.'; reading goes
        // through MathfExtensions.parseFloat.
        sb.Append(countPercentMin.ToString(CultureInfo.InvariantCulture)).Append(fieldSeparator);
        sb.Append(countPercentMax.ToString(CultureInfo.InvariantCulture)).Append(fieldSeparator);
        sb.Append(hpPercentMin.ToString(CultureInfo.InvariantCulture)).Append(fieldSeparator);
        sb.Append(hpPercentMax.ToString(CultureInfo.InvariantCulture)).Append(fieldSeparator);
        // Block lists are written '|'-separated, with BlockType.none written for an empty list.
        appendBlockList(sb, blocksToChangeTo);
        sb.Append(fieldSeparator);
        sb.Append(minBlocksToTransform).Append(fieldSeparator);
        sb.Append(maxBlocksToTransform).Append(fieldSeparator);
        appendBlockList(sb, blocksToAdd);
        sb.Append(fieldSeparator);
        sb.Append(minBlocksToAdd).Append(fieldSeparator);
        sb.Append(maxBlocksToAdd).Append(fieldSeparator);
        sb.Append(minBlockHP).Append(fieldSeparator);
        sb.Append(maxBlockHP);
        return sb.ToString();
    }

    /// <summary>
    /// Maps each effect to its tag string; any value outside the three named effects gives null.
    /// </summary>
    public static string tagForEffect(DocBlockEffect effect)
    {
        switch (effect)
        {
            case DocBlockEffect.healing:
                return "docblock_healing";
            case DocBlockEffect.blockTransformation:
                return "docblock_transformation";
            case DocBlockEffect.addBlocks:
                return "docblock_addblocks";
            default:
                return null;
        }
    }

    /// <summary>
    /// Lists the effects with a positive weighting, in healing, transformation, add-blocks order.
    /// </summary>
    public List<DocBlockEffect> allEffects()
    {
        List<DocBlockEffect> effects = new List<DocBlockEffect>(3);
        if (healingEffectWeighting > 0)
        {
            effects.Add(DocBlockEffect.healing);
        }
        if (transformEffectWeighting > 0)
        {
            effects.Add(DocBlockEffect.blockTransformation);
        }
        if (addBlocksEffectWeighting > 0)
        {
            effects.Add(DocBlockEffect.addBlocks);
        }
        return effects;
    }

    /// <summary>
    /// Weighted pick with negative weightings treated as 0. With weightings 2, 0 and 3 the total is
    /// 5: rolls 0-1 give healing, and rolls 2-4 fail both checks and give addBlocks.
    /// </summary>
    public DocBlockEffect getNextEffect()
    {
        int healing = Mathf.Max(healingEffectWeighting, 0);
        int transform = Mathf.Max(transformEffectWeighting, 0);
        int add = Mathf.Max(addBlocksEffectWeighting, 0);

        int total = healing + transform + add;
        // With no positive weighting this falls back to healing instead of rolling.
        if (total <= 0)
        {
            return DocBlockEffect.healing;
        }

        int roll = MightyRandom.Range(0, total);
        if (roll < healing)
        {
            return DocBlockEffect.healing;
        }
        if (roll < healing + transform)
        {
            return DocBlockEffect.blockTransformation;
        }
        return DocBlockEffect.addBlocks;
    }

    public int getTurnsUntilNextVisit()
    {
        return rangeInclusive(minTurnsBetweenVisits, maxTurnsBetweenVisits);
    }

    /// <summary>
    /// Example: 10 active blocks at 0.3 heals 3. With 2 active blocks at 0.2, 0.4 rounds to 0 and
    /// is clamped up to 1, so any positive count heals at least one block.
    /// </summary>
    public int getNumberOfBlocksToHeal(int activeBlockCount)
    {
        if (activeBlockCount <= 0)
        {
            return 0;
        }

        float percent = MightyRandom.Range(Mathf.Min(countPercentMin, countPercentMax), Mathf.Max(countPercentMin, countPercentMax));
        int count = Mathf.RoundToInt(activeBlockCount * Mathf.Clamp01(percent));
        return Mathf.Clamp(count, 1, activeBlockCount);
    }

    /// <summary>
    /// Example: 7 hit points at 0.2 gives 1.4, which rounds up to 2. The result is never below 1,
    /// even for 0 hit points.
    /// </summary>
    public int getAmountToHeal(int currentHitPoints)
    {
        float percent = MightyRandom.Range(Mathf.Min(hpPercentMin, hpPercentMax), Mathf.Max(hpPercentMin, hpPercentMax));
        return Mathf.Max(Mathf.CeilToInt(currentHitPoints * Mathf.Max(percent, 0f)), 1);
    }

    public int getNumberOfBlocksToTransform()
    {
        // Configured ranges can include negatives, so the block counts are floored at 0, while
        // added block HP below is floored at 1.
        return Mathf.Max(rangeInclusive(minBlocksToTransform, maxBlocksToTransform), 0);
    }

    public int getNumberOfBlocksToAdd()
    {
        return Mathf.Max(rangeInclusive(minBlocksToAdd, maxBlocksToAdd), 0);
    }

    public int getAddedBlockHP()
    {
        return Mathf.Max(rangeInclusive(minBlockHP, maxBlockHP), 1);
    }

    public BlockType getEffectBlockType(DocBlockEffect effect)
    {
        // addBlocks draws from blocksToAdd; healing and blockTransformation both draw from
        // blocksToChangeTo.
        List<BlockType> candidates = effect == DocBlockEffect.addBlocks ? blocksToAdd : blocksToChangeTo;
        if (candidates.Count == 0)
        {
            return BlockType.square;
        }
        return candidates[MightyRandom.Range(0, candidates.Count)];
    }

    /// <summary>
    /// Reversed bounds are swapped and max + 1 is passed as the upper argument, e.g. (5, 3) becomes
    /// Range(3, 6).
    /// </summary>
    static int rangeInclusive(int min, int max)
    {
        if (max < min)
        {
            int swap = min;
            min = max;
            max = swap;
        }
        return MightyRandom.Range(min, max + 1);
    }

    /// <summary>
    /// An index past the end, from a short definition, returns the fallback, which is the field's
    /// current default.
    /// </summary>
    static int intField(string[] fields, int index, int defaultValue)
    {
        return index < fields.Length ? MathfExtensions.parseInt(fields[index], defaultValue) : defaultValue;
    }

    static float floatField(string[] fields, int index, float defaultValue)
    {
        return index < fields.Length ? MathfExtensions.parseFloat(fields[index], defaultValue) : defaultValue;
    }

    /// <summary>
    /// A blank or missing name keeps the fallback; any other name is trimmed and lowercased before
    /// parsing.
    /// </summary>
    static BlockType blockField(string[] fields, int index, BlockType defaultValue)
    {
        if (index >= fields.Length || fields[index].Trim().Length == 0)
        {
            return defaultValue;
        }
        return BlockController.fastParseBlockType(fields[index].Trim().ToLowerInvariant(), defaultValue);
    }

    /// <summary>
    /// A missing field leaves the list untouched. A present field replaces the list, dropping empty
    /// names and names that parse to BlockType.none, e.g. "square| " gives [square].
    /// </summary>
    static void blockListField(string[] fields, int index, List<BlockType> blocks)
    {
        if (index >= fields.Length)
        {
            return;
        }

        blocks.Clear();
        string[] names = fields[index].Split(blockSeparator);
        for (int ii = 0; ii < names.Length; ii++)
        {
            string name = names[ii].Trim().ToLowerInvariant();
            if (name.Length == 0)
            {
                continue;
            }

            BlockType blockType = BlockController.fastParseBlockType(name, BlockType.none);
            if (blockType != BlockType.none)
            {
                blocks.Add(blockType);
            }
        }
    }

    /// <summary>
    /// An empty list is written as BlockType.none; blockListField skips names that resolve to none
    /// when reading.
    /// </summary>
    static void appendBlockList(StringBuilder sb, List<BlockType> blocks)
    {
        if (blocks.Count == 0)
        {
            sb.Append(BlockType.none);
            return;
        }

        for (int ii = 0; ii < blocks.Count; ii++)
        {
            if (ii > 0)
            {
                sb.Append(blockSeparator);
            }
            sb.Append(blocks[ii]);
        }
    }
}
