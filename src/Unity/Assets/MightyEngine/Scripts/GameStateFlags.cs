/// <summary>
/// Holds up to 32 boolean flags as the bits of one int, indexed 0 to 31; an index outside that
/// range logs an error, reads as false and is not written. Built from a key, it loads the int
/// stored under that key in GameStateController, and save writes it back and forces a write. Built
/// from a plain value, it cannot be saved. E.g. flags 5 (binary 101) has flags 0 and 2 set, and
/// setFlag(1, true) makes it 7.
/// </summary>
public sealed class GameStateFlags
{
    private const int flagCount = 32;

    private readonly string stateKey;
    private int flags;

    public GameStateFlags(int value)
    {
        flags = value;
    }

    public GameStateFlags(string key)
    {
        stateKey = key;
        flags = GameStateController.playerIntForKey(stateKey, 0);
    }

    public bool this[int index]
    {
        get { return flagIsSet(index); }
        set { setFlag(index, value); }
    }

    public bool flagIsSet(int index)
    {
        if (index < 0 || index >= flagCount)
        {
            MDebug.LogError("[GameStateFlags] Flag " + index + " is out of range");
            return false;
        }

        return (flags & (1 << index)) != 0;
    }

    public void setFlag(int index, bool isSet)
    {
        if (index < 0 || index >= flagCount)
        {
            MDebug.LogError("[GameStateFlags] Flag " + index + " is out of range");
            return;
        }

        if (isSet)
        {
            flags |= 1 << index;
        }
        else
        {
            flags &= ~(1 << index);
        }
    }

    public int intValue()
    {
        return flags;
    }

    public void save()
    {
        if (string.IsNullOrEmpty(stateKey))
        {
            MDebug.LogError("[GameStateFlags] save() needs flags made with a state key");
            return;
        }

        GameStateController.setPlayerIntForKey(stateKey, flags);
        GameStateController.save();
    }

    public void removeFromState()
    {
        flags = 0;
        if (string.IsNullOrEmpty(stateKey))
        {
            return;
        }

        GameStateController.removePlayerKey(stateKey);
        GameStateController.save();
    }
}
