/*
 * Keeps named loot tables built from config commands and hands out drops from them.
 * registerConfigsMethods empties the tables and registers defineLootEntry with the command
 * dispatcher. Each later defineLootEntry command adds one weighted item to a table, creating the
 * table the first time its name appears. Table names are lower-cased on both store and lookup, so
 * "Chests" and "chests" reach one table. An unknown name logs an error, after which
 * dropLootFromBag returns null and resetBag does nothing.
 */
using System.Collections.Generic;

public sealed class LootDropTableController
{
    /// <summary>
    /// Created lazily by the instance getter on first access; it is a plain object, not a scene
    /// component.
    /// </summary>
    private static LootDropTableController sharedInstance;

    private readonly Dictionary<string, LootDropTable> tables = new Dictionary<string, LootDropTable>(16);

    public static LootDropTableController instance
    {
        get
        {
            if (sharedInstance == null)
            {
                sharedInstance = new LootDropTableController();
            }
            return sharedInstance;
        }
    }

    public void registerConfigsMethods()
    {
        // Emptied on each registration, so the tables hold only entries defined after it.
        tables.Clear();
        CommandDispatch.dispatcher.registerFunction("defineLootEntry", defineLootEntry);
    }

    private void defineLootEntry(Command theCommand)
    {
        // Arguments are read in order from index 1: table name, item ID, weight.
        int argIndex = 1;
        string tableName = theCommand[argIndex++];
        string itemID = theCommand[argIndex++];
        int weight = theCommand.intForArg(argIndex++);

        if (string.IsNullOrEmpty(tableName) || string.IsNullOrEmpty(itemID))
        {
            MDebug.LogError("[LootDropTableController] defineLootEntry needs a table name and an item: " + theCommand);
            return;
        }

        LootDropTable table;
        if (!tables.TryGetValue(tableName.ToLower(), out table))
        {
            table = new LootDropTable();
            // Stored under the lower-cased name, which is the form tableWithName looks up.
            tables[tableName.ToLower()] = table;
        }

        table.addEntry(itemID, weight);
    }

    public LootDropTable tableWithName(string tableName)
    {
        LootDropTable table;
        if (string.IsNullOrEmpty(tableName) || !tables.TryGetValue(tableName.ToLower(), out table))
        {
            MDebug.LogError("[LootDropTableController] No loot table named '" + tableName + "'");
            return null;
        }

        return table;
    }

    public string dropLootFromBag(string tableName)
    {
        LootDropTable table = tableWithName(tableName);
        if (table == null)
        {
            return null;
        }

        return table.dropLootFromBag();
    }

    public void resetBag(string tableName)
    {
        LootDropTable table = tableWithName(tableName);
        if (table != null)
        {
            table.resetBag();
        }
    }
}
