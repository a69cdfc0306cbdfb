/*
 * Draws a segmented progress bar: a number of filled chunks equal to count, followed by total
 * minus count empty chunks, all sized to share the bar's width. The two template chunks are cloned
 * into pools of full and empty chunks, with full ones placed at the start of the parent and empty
 * ones at the end. Each update hides every chunk and then activates only the ones it needs. The
 * pools only grow, and setFillValue adds clones when a count exceeds what was prefilled.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public sealed class ChunkedProgressMeter : MonoBehaviour
{
    public RectTransform firstCompletedChunk;
    public RectTransform firstEmptyChunk;

    /// <summary>
    /// Starts at -1, so the first setFillValue call is never skipped as unchanged.
    /// </summary>
    public int myCount { get; private set; } = -1;

    public int myTotal { get; private set; } = -1;

    private RectTransform myRect;
    private HorizontalLayoutGroup myLayout;
    private readonly List<RectTransform> fullOnes = new List<RectTransform>(50);
    private readonly List<RectTransform> emptyOnes = new List<RectTransform>(50);
    public Text numberDisplay;

    private float myWidth;

    /// <summary>
    /// Changes only the count, keeping the last total passed to setFillValue.
    /// </summary>
    public void updateCount(int newCount)
    {
        setFillValue(newCount, myTotal);
    }

    public void setFillValue(int count, int total)
    {
        // Skips all work when neither the count nor the total has changed.
        if ((count == myCount) && (total == myTotal))
        {
            return;
        }

        myCount = count;
        myTotal = total;
        int remaining = total - count;

        // The first call builds the pools.
        if (fullOnes.Count == 0)
        {
            prefill();
        }

        if (numberDisplay != null)
        {
            numberDisplay.text = count.ToString();
        }

        if (myRect == null)
        {
            myRect = GetComponent<RectTransform>();
        }

        myWidth = myRect.rect.size.x;

        if (myLayout == null)
        {
            myLayout = GetComponent<HorizontalLayoutGroup>();
        }

        float spacing = myLayout.spacing;
        // Splits the width that remains after the gaps evenly. Example: width 300, spacing 10 and
        // total 5 give (300 - 40) / 5 = 52 per chunk.
        float singleDotWidth = (myWidth - (spacing * (total - 1))) / total;

        // Hides everything first, so chunks from a larger earlier count or total do not stay
        // visible.
        resetEverything();

        // Grows the pools only when the prefilled clones are not enough.
        while (fullOnes.Count < count)
        {
            addFullOne();
        }

        while (emptyOnes.Count < remaining)
        {
            addEmptyOne();
        }

        for (int iter = 0; iter < count; iter++)
        {
            turnOnFullOne(iter, singleDotWidth);
        }

        for (int iter = 0; iter < remaining; iter++)
        {
            turnOnEmptyOne(iter, singleDotWidth);
        }
    }

    private void turnOnFullOne(int index, float width)
    {
        fullOnes[index].SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
        fullOnes[index].gameObject.SetActive(true);
    }

    private void turnOnEmptyOne(int index, float width)
    {
        emptyOnes[index].SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
        emptyOnes[index].gameObject.SetActive(true);
    }

    /// <summary>
    /// Adds the two template chunks as the first pool entries, then clones 50 of each, so each pool
    /// holds 51 chunks before any growth; all of them are hidden at the end.
    /// </summary>
    private void prefill()
    {
        fullOnes.Add(firstCompletedChunk);
        firstCompletedChunk.SetAsFirstSibling();
        emptyOnes.Add(firstEmptyChunk);
        firstEmptyChunk.SetAsLastSibling();

        for (int iter = 0; iter < 50; iter++)
        {
            addFullOne();
            addEmptyOne();
        }

        resetEverything();
    }

    private void addFullOne()
    {
        GameObject newFull = Instantiate(firstCompletedChunk.gameObject, firstCompletedChunk.parent, false);
        // New full chunks go first among the siblings and new empty ones go last, which keeps
        // filled chunks ahead of empty ones in the layout.
        newFull.transform.SetAsFirstSibling();
        fullOnes.Add(newFull.GetComponent<RectTransform>());
    }

    private void addEmptyOne()
    {
        GameObject newEmpty = Instantiate(firstEmptyChunk.gameObject, firstEmptyChunk.parent, false);
        newEmpty.transform.SetAsLastSibling();
        emptyOnes.Add(newEmpty.GetComponent<RectTransform>());
    }

    private void resetEverything()
    {
        for (int iter = 0; iter < fullOnes.Count; iter++)
        {
            fullOnes[iter].gameObject.SetActive(false);
        }

        for (int iter = 0; iter < emptyOnes.Count; iter++)
        {
            emptyOnes[iter].gameObject.SetActive(false);
        }
    }

}
