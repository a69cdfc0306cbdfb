/*
 * Sizes a single UI rectangle around level editor content and saves it as a PNG through
 * LevelEditorSnapshotMaker. Callers first place the rect with resetRect, addRect or
 * setSnapshotRect, then call snapshotLevel or snapshotLevelSet, which build a file path under the
 * configured directory and capture it. When showTitle is on, the rect is made taller by the title
 * rect's height so the label fits above the content, and the title rect is visible only during a
 * capture.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;


public sealed class LevelEditorSnapshotRect : SingletonMono<LevelEditorSnapshotRect>
{
    public RectTransform myRect;
    public RectTransform extraRect;
    public Text snapLabel;

    public bool showTitle = true;

    protected override void Awake()
    {
        base.Awake();

        // The title rect stays hidden outside captures; takeSnapshot turns it on only for the
        // capture.
        extraRect.gameObject.SetActive(false);
    }

    private void takeSnapshot(string contents, string path)
    {
        // we need the extra rect enabled, to change the height
        extraRect.gameObject.SetActive(showTitle);

        // The label must be set before the capture so the text appears in the saved image.
        snapLabel.text = contents;
        LevelEditorSnapshotMaker.snapshotUIRect(myRect, path);

        extraRect.gameObject.SetActive(false);
    }

    public Texture2D textureFromRect()
    {
        return LevelEditorSnapshotMaker.textureFromUIRect(myRect);
    }

    /// <summary>
    /// Names shorter than 6 characters are left-padded with zeros, e.g. "42" becomes "000042",
    /// giving "snapshot_000042.png"; longer names are kept. Spaces become underscores. The
    /// directory is created as a side effect.
    /// </summary>
    public static string levelSnapshotPath(string name)
    {
        string snapshotDir = ConfigurationController.levelSnapshotDirectory();

        // pad the name out with zeros if it's too small
        if (name.Length < 6)
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder(name);
            while( builder.Length < 6)
            {
                builder.Insert(0, "0");
            }

            name = builder.ToString();
        }

        // pre-create the directory if needed
        if (!Directory.Exists(snapshotDir))
        {
            Directory.CreateDirectory(snapshotDir);

        }

        string path = Path.Combine(snapshotDir, "snapshot_" + name.Replace(" ", "_") + ".png");

        return path;
    }

    public static void snapshotLevel(string contents)
    {
        // The same string is used both as the title label and as the file name.
        instance.takeSnapshot(contents, levelSnapshotPath(contents));
    }

    public static string levelSetSnapshotPath(string name)
    {
        // Unlike levelSnapshotPath, the name is not zero-padded here.
        string snapshotDir = ConfigurationController.levelSetSnapshotDirectory();


        if (!Directory.Exists(snapshotDir))
        {
            Directory.CreateDirectory(snapshotDir);

        }

        string path = Path.Combine(snapshotDir, "snapshot_" + name.Replace(" ", "_") + ".png");
        return path;
    }

    public static void snapshotLevelSet(string contents)
    {
        // don't allow saves of blank level names
        if(string.IsNullOrEmpty(contents))
        {
            return;
        }

        instance.takeSnapshot(contents, levelSetSnapshotPath(contents));
    }

    public static void resetRect(RectTransform baseRect)
    {
        // The rect keeps its size but is centered on the transform's position.
        Rect theRect = baseRect.rect;
        theRect.center = baseRect.position;

        setSnapshotRect(theRect);
    }

    public static void addRect(RectTransform newRect)
    {
        // Grows the current snapshot rect to the bounding box of itself and newRect.
        Rect theRect = joinRects(instance.myRect, newRect);

        setSnapshotRect(theRect);
    }

    public static void setSnapshotRect(Rect theRect)
    {
        // With a title the height grows by the title height and the center moves up by half of it,
        // so only the top edge moves. Example: 400x300 at (0,0) with a title 40 high gives 400x340
        // at (0,20), spanning -150 to 190.
        if (instance.showTitle)
        {
            Rect extraRect = instance.extraRect.rect;
            instance.myRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, theRect.size.x);
            instance.myRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, theRect.size.y + extraRect.height);
            instance.myRect.position = theRect.center + new Vector2(0f, extraRect.height / 2);
        }
        else
        {
            instance.myRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, theRect.size.x);
            instance.myRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, theRect.size.y);
            instance.myRect.position = theRect.center;
        }
    }

    private static Rect joinRects(RectTransform a, RectTransform b)
    {
        // Both rects are centered on their positions, then merged into their bounding box.
        // Example: x spans -100..100 and 50..300 give -100..300.
        Rect rectA = a.rect;
        rectA.center = a.position;
        Rect rectB = b.rect;
        rectB.center = b.position;

        float maxX = rectA.xMax > rectB.xMax ? rectA.xMax : rectB.xMax;
        float minX = rectA.xMin < rectB.xMin ? rectA.xMin : rectB.xMin;
        float maxY = rectA.yMax > rectB.yMax ? rectA.yMax : rectB.yMax;
        float minY = rectA.yMin < rectB.yMin ? rectA.yMin : rectB.yMin;

        return Rect.MinMaxRect(minX, minY, maxX, maxY);
    }
}
