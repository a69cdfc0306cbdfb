using System.IO;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

//  This class contains a set of named textures. It loads the textures the first time
//  they're asked for. For hard-coded textures, a plain ol' atlas is fine. The image reference
//  can cache the result from this class, as long as the levelset id has not changed.
//  Because of the potential for the levelset process to change all the textures at
//  runtime (thus requiring an invalidation), this cache is not kept on the individual
//  LevelEditorSnapHolder items.


public sealed class NamedTexture
{
    public Texture2D texture;
    public string textureID;

    public NamedTexture(string theID, Texture2D tex)
    {
        textureID = theID;
        texture = tex;
    }
}

/// <summary>
/// Lazily created shared cache of snapshot textures, keyed by level set ID with case ignored. It
/// also holds one shuffle bag of atlas rows per set.
/// </summary>
public sealed class LevelEditorSnapTextureLibrary
{
    static LevelEditorSnapTextureLibrary sharedInstance = null;

    List<NamedTexture> textures = new List<NamedTexture>();

    Dictionary<string, ShuffleBag<int>> atlasShuffleBags = new Dictionary<string, ShuffleBag<int>>();

    public static LevelEditorSnapTextureLibrary instance
    {
        get
        {
            if (sharedInstance == null)
            {
                sharedInstance = new LevelEditorSnapTextureLibrary();
            }

            return sharedInstance;
        }
    }

    /// <summary>
    /// Drops the cached texture so the next request reloads it from disk. Unknown IDs do nothing,
    /// and the set's shuffle bag is kept.
    /// </summary>
    public void invalidateSet(string levelSetID)
    {
        NamedTexture foundTexture = setWithName(levelSetID);

        // didn't find a texture
        if(foundTexture == null)
        {
            return;
        }

        textures.Remove(foundTexture);
    }

    /// <summary>
    /// Linear search ignoring case, so "SetA" and "seta" share one entry.
    /// </summary>
    NamedTexture setWithName(string levelSetID)
    {
        // first check if we've already cached this name
        for (int i = 0; i < textures.Count; i++)
        {
            if (textures[i].textureID.Equals(levelSetID, System.StringComparison.OrdinalIgnoreCase))
            {
                return textures[i];
            }
        }

        return null;
    }

    public static void invalidateTextureForSet(string levelSetID)
    {
        instance.invalidateSet(levelSetID);
    }

    //  Use this function to set the texture + uvrect on the rawimage snapshot
    //  NOTE this function should NEVER have to check for nulls on the snapshot passed in
    //  since the levelseteditor should check for a missing or invalid directory BEFORE trying to load
    //  ANY snapshot images. The only images we should ever try to load are those we know exist.
    public static float setTextureOnImage(RawImage snapshot, string levelSetID, int maxWidth)
    {
        snapshot.texture = textureForLevelSet(levelSetID);

        if (snapshot.texture == null)
        {
            // images might not exist yet if this is a new level.
            // so just return a default cell height
            return 50;

        }

        snapshot.enabled = true;
        snapshot.color = Color.white;

        float cellSnapHeight;

        bool isProcedural = LevelEditorController.instance.factory.levelSetHasProceduralContent(levelSetID);

        if (isProcedural)
        {
            // Procedural sets use a vertical atlas of ten equal thumbnails, each one tenth of the
            // texture height.
            int imageThumbHeight = snapshot.texture.height / 10;

            int atlasIndex = instance.atlasTextureIndexForSet(levelSetID);

            // Selects one atlas row, e.g. index 3 covers v 0.3 to 0.4. The row comes from the
            // set's shuffle bag, so it can differ between calls.
            Rect atlasRect = new Rect(0f, 0.1f * atlasIndex, 1f, 0.1f);
            snapshot.uvRect = atlasRect;

            // the snapshot height is the width of the thumb, times the aspect ratio of a single thumb
            float thumbAspectRatio = (float)imageThumbHeight / (float)snapshot.texture.width;
            cellSnapHeight = maxWidth * thumbAspectRatio;

        }
        else
        {
            // get the aspect ratio of the image for a non procedural level
            // the snapshot height is the width of the cell, * image aspectratio
            // aka 'h' = w * (h/w)
            float imageAspectRatio = (float)(snapshot.texture.height) / (float)(snapshot.texture.width);
            cellSnapHeight = maxWidth * imageAspectRatio;

            // just show the whole image
            snapshot.uvRect = new Rect(0, 0, 1, 1);
        }

        return cellSnapHeight;
    }

    // Get the texture for a given snapshot.
    public static Texture2D textureForLevelSet(string levelSetID)
    {
        string path = LevelEditorSnapshotRect.levelSetSnapshotPath(levelSetID);

        Texture2D texture = instance.textureWithName(levelSetID);
        if (texture != null)
        {
            return texture;
        }

        texture = new Texture2D(2, 2);

        // A missing file returns null and caches nothing, so the file is checked again on every
        // call until it exists.
        if (!File.Exists(path))
        {
            return null;
        }

        byte[] imageData = File.ReadAllBytes(path);

        // LoadImage replaces the 2x2 placeholder size with the decoded image's size.
        texture.LoadImage(imageData);

        NamedTexture namedTexture = new NamedTexture(levelSetID, texture);
        instance.addNamedTexture(namedTexture);

        return namedTexture.texture;
    }
    //  Fetch the UV rect to use for an atlased texture of the given set
    //  We keep a shuffle bag of textures to use, and pluck one from the bag per levelsetid
    public int atlasTextureIndexForSet(string levelSetID)
    {
        ShuffleBag<int> shuffleBag;
        if(atlasShuffleBags.TryGetValue(levelSetID, out shuffleBag))
        {
            return shuffleBag.Next();
        }

        //  No shuffle bag exists, lets create one and store it in our dic
        shuffleBag = new ShuffleBag<int>();

        // Ten indices, one per atlas row, matching the 0.1 UV row height used in
        // setTextureOnImage.
        for(int i = 0; i < 10; i++)
        {
            shuffleBag.Add(i);
        }

        atlasShuffleBags[levelSetID] = shuffleBag;

        return shuffleBag.Next();
    }

    public Texture2D textureWithName(string name)
    {
        // first check if we've already cached this name
        NamedTexture namedTexture = setWithName(name);
        if (namedTexture != null)
        {
            return namedTexture.texture;
        }

        return null;
    }

    public void addNamedTexture(NamedTexture texHolder)
    {
        textures.Add(texHolder);
    }
}
