/// <summary>
/// Returns a debris item to its pool, ignoring null or already inactive items.
/// </summary>
public static class DebrisController
{
    public static void returnDebrisToPool(DebrisItem debris)
    {
        if (debris == null || !debris.gameObject.activeSelf)
        {
            return;
        }

        debris.returnSelfToPool();
    }
}
