// Stand-in for the game's server: one player record held in memory, the game's own defs, and the service
// functions the client calls, applied to the record with the game's data classes. It never touches the
// client's statics (PlayerManager, Game, DefManager, ServerManager, Resources): tests run it in-process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using PRIDALIN.DQ2;
using UnityEngine;

namespace GameServer;

public class Server
{
    public GameDef Defs;
    public PlayerData Record;
    /// <summary>Gets one line per request ("function -> success/refused"); null for none.</summary>
    public Action<string> Log;

    readonly Dictionary<string, Func<string, BaseServerResponse>> functions;
    HttpListener listener;

    public Server(string resourcesPath = null)
    {
        resourcesPath ??= Path.Combine(AppContext.BaseDirectory, "Resources");
        Defs = JsonUtility.FromJson<GameDef>(File.ReadAllText(Path.Combine(resourcesPath, "GameDef.json")));
        Record = JsonUtility.FromJson<PlayerData>(File.ReadAllText(Path.Combine(resourcesPath, "StartingPlayer.json")));
        functions = new()
        {
            ["ChestService.UnlockChest"] = UnlockChest,
            ["ChestService.SpeedUpUnlocking"] = SpeedUpUnlocking,
            ["ChestService.OpenChest"] = OpenChest,
            ["CharacterClassService.UpgradeSkill"] = UpgradeSkill,
            ["CharacterClassService.ResetSkillPoints"] = ResetSkillPoints,
            ["CharacterClassService.SwitchClass"] = SwitchClass,
            ["PlayerService.PurchaseGearInventoryRow"] = PurchaseGearInventoryRow,
            ["ToolService.EquipToolMod"] = EquipToolMod,
            ["ItemService.DeleteItem"] = DeleteItem,
            ["PlayerService.PurchaseMissingGold"] = PurchaseMissingGold,
        };
    }

    static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

    /// <summary>Listens on the prefix (e.g. "http://127.0.0.1:5181/"); each POST body is handed to Handle.</summary>
    public void Start(string url)
    {
        listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        HttpListener current = listener;
        new Thread(() => Serve(current)) { IsBackground = true, Name = "GameServer" }.Start();
    }

    public void Stop()
    {
        listener?.Close();
        listener = null;
    }

    void Serve(HttpListener http)
    {
        while (http.IsListening)
        {
            HttpListenerContext context;
            try { context = http.GetContext(); }
            catch (Exception) { return; }
            try
            {
                string body;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                byte[] reply = Encoding.UTF8.GetBytes(Handle(body));
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = reply.Length;
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            }
            catch (Exception) { context.Response.Abort(); }
        }
    }

    /// <summary>Applies one request to the record and returns the reply JSON: the function's response class,
    /// success or success false with the record unchanged. Unknown functions and bad JSON answer {"success":false}.</summary>
    public string Handle(string requestJson)
    {
        string function = null;
        string reply = "{\"success\":false}";
        bool ok = false;
        try
        {
            function = JsonUtility.FromJson<AuthenticatedServerRequest>(requestJson)?.function;
            if (function != null && functions.TryGetValue(function, out var apply))
            {
                BaseServerResponse response;
                lock (Record) response = apply(requestJson);
                ok = (bool)response.GetType().GetField("success").GetValue(response);
                reply = JsonUtility.ToJson(response);
            }
        }
        catch (Exception) { ok = false; }
        Log?.Invoke((function ?? "?") + " -> " + (ok ? "success" : "refused"));
        return reply;
    }

    static T Parse<T>(string json) => JsonUtility.FromJson<T>(json);

    // ---- Chests ----

    BaseServerResponse UnlockChest(string json)
    {
        UnlockChestRequest req = Parse<UnlockChestRequest>(json);
        long now = Now;
        ChestInst chest = Record.chests.Find(c => c.id == req.chestId);
        ChestDef def = chest == null ? null : Defs.GetChestDef(chest.defId);
        if (def == null || chest.openedAfterUnixTime != 0 || Record.chests.Exists(c => c.openedAfterUnixTime > now))
            return new UnlockChestResponse();
        chest.openedAfterUnixTime = now + def.unlockTimeSeconds;
        return new UnlockChestResponse { success = true, openedAfterUnixTimestamp = chest.openedAfterUnixTime };
    }

    BaseServerResponse SpeedUpUnlocking(string json)
    {
        SpeedUpUnlockingChestRequest req = Parse<SpeedUpUnlockingChestRequest>(json);
        long now = Now;
        ChestInst chest = Record.chests.Find(c => c.id == req.chestId);
        ChestDef def = chest == null ? null : Defs.GetChestDef(chest.defId);
        if (def == null || chest.openedAfterUnixTime <= now)
            return new SpeedUpUnlockingChestResponse { newGemBalance = Record.gems };
        int cost = def.SpeedUpGemCost(chest.openedAfterUnixTime - now);
        if (Record.gems < cost)
            return new SpeedUpUnlockingChestResponse { newGemBalance = Record.gems };
        Record.gems -= cost;
        chest.openedAfterUnixTime = now;
        return new SpeedUpUnlockingChestResponse { success = true, purchasedSpeedUp = true, newGemBalance = Record.gems, openedAfterUnixTimestamp = now };
    }

    BaseServerResponse OpenChest(string json)
    {
        OpenChestRequest req = Parse<OpenChestRequest>(json);
        long now = Now;
        ChestInst chest = Record.chests.Find(c => c.id == req.chestId);
        ChestDef def = chest == null ? null : Defs.GetChestDef(chest.defId);
        if (def == null)
            return new OpenChestResponse();
        bool unlocked = chest.openedAfterUnixTime > 0 && now >= chest.openedAfterUnixTime;
        int cost = unlocked ? 0 : def.openNowGemCost;
        if (!unlocked && (!req.purchasedOpen || Record.gems < cost))
            return new OpenChestResponse();

        Record.gems -= cost;
        Record.chests.Remove(chest);
        Record.gold += def.rewardGold;
        Record.gems += def.rewardGems;
        RewardData rewards = new RewardData { gold = def.rewardGold, gems = def.rewardGems };
        long gearId = 0, itemId = 0;
        Record.gear.ForEach(g => gearId = Math.Max(gearId, g.id));
        Record.items.ForEach(i => itemId = Math.Max(itemId, i.id));
        foreach (int defId in def.rewardGearDefIds)
            rewards.gear.Add(new GearInstance { id = ++gearId, defId = defId, rarity = def.rarity, level = 1, isNew = true });
        foreach (int defId in def.rewardItemDefIds)
        {
            // One stack per kind: a reward adds to the owned item of its def, else it is a new item.
            ItemInst owned = Record.items.Find(i => i.defId == defId);
            if (owned == null)
                Record.items.Add(owned = new ItemInst { id = ++itemId, defId = defId, count = 0 });
            owned.count++;
            owned.isNew = true;
            rewards.items.Add(new ItemInst { id = owned.id, defId = defId, count = 1, isNew = true });
        }
        Record.gear.AddRange(rewards.gear);
        rewards.goldBalance = Record.gold;
        rewards.gemBalance = Record.gems;
        return new OpenChestResponse { success = true, rewardData = rewards };
    }

    // ---- Classes and skills ----

    int CostPerLevel(int skillDefId) => Defs.GetSkillDef(skillDefId)?.costPerLevel ?? 0;

    BaseServerResponse UpgradeSkill(string json)
    {
        UpgradeSkillClassRequest req = Parse<UpgradeSkillClassRequest>(json);
        CharacterClassInst cls = Record.GetClass((CharacterClass)req.classDefId);
        SkillInst skill = cls?.GetSkillInstance((Skill)req.skillDefId);
        SkillTreeNodeDef node = skill == null ? null : Defs.GetSkillTree(cls.classDefId)?.GetNodeDef(req.skillDefId);
        SkillDef def = Defs.GetSkillDef(req.skillDefId);
        if (node == null || def == null || node.requiredLevel > cls.level || skill.level >= node.maxLevel || cls.skillPoints < def.costPerLevel)
            return new UpgradeSkillClassResponse();

        cls.skillPoints -= def.costPerLevel;
        skill.level++;
        List<SkillInst> newSkills = new();
        foreach (SkillTreeNodeDef child in node.childSkills)
        {
            if (cls.GetSkillInstance((Skill)child.skillDefId) == null && child.parentSkillRequiredLevel <= skill.level && child.requiredLevel <= cls.level)
                newSkills.Add(new SkillInst { skillDefId = child.skillDefId, level = child.startLevel, isNew = true });
        }
        cls.skills.AddRange(newSkills);
        List<AbilityInst> newAbilities = new();
        if (skill.level == 1 && def.unlockAbilityDefId >= 0 && cls.GetAbilityInstance(def.unlockAbilityDefId) == null)
            newAbilities.Add(new AbilityInst { abilityDefId = def.unlockAbilityDefId, level = 1, isNew = true });
        cls.abilities.AddRange(newAbilities);
        return new UpgradeSkillClassResponse { success = true, newSkills = newSkills.ToArray(), newAbilities = newAbilities.ToArray() };
    }

    /// <summary>The nodes reachable at their start levels: each node whose requiredLevel the class has reached,
    /// roots, and children whose parent's start level meets parentSkillRequiredLevel.</summary>
    static void AddResetSkills(List<SkillTreeNodeDef> nodes, SkillTreeNodeDef parent, int classLevel, List<SkillInst> skills)
    {
        foreach (SkillTreeNodeDef node in nodes)
        {
            if (node.requiredLevel > classLevel || (parent != null && node.parentSkillRequiredLevel > parent.startLevel))
                continue;
            skills.Add(new SkillInst { skillDefId = node.skillDefId, level = node.startLevel });
            AddResetSkills(node.childSkills, node, classLevel, skills);
        }
    }

    BaseServerResponse ResetSkillPoints(string json)
    {
        ResetSkillPointsRequest req = Parse<ResetSkillPointsRequest>(json);
        CharacterClassInst cls = Record.GetClass((CharacterClass)req.classDefId);
        SkillTreeDef tree = cls == null ? null : Defs.GetSkillTree(cls.classDefId);
        if (tree == null)
            return new ResetSkillPointsResponse { goldTotal = Record.gold, wasForced = req.isForcedReset };

        int total = cls.skillPoints;
        cls.skills.ForEach(s => total += s.level * CostPerLevel(s.skillDefId));
        List<SkillInst> skills = new();
        AddResetSkills(tree.nodes, null, cls.level, skills);
        int resetPoints = 0;
        skills.ForEach(s => resetPoints += s.level * CostPerLevel(s.skillDefId));
        int refundable = total - resetPoints - cls.skillPoints;
        long cost = req.isForcedReset ? 0 : (long)Math.Max(0, refundable) * Defs.goldResetCostPerSkillPoint;
        if (!req.isForcedReset && (req.goldCost != cost || Record.gold < cost))
            return new ResetSkillPointsResponse { goldTotal = Record.gold, wasForced = req.isForcedReset };

        // Abilities that no skill of the tree teaches stay; those the reset skills teach at level 1+ come back.
        HashSet<int> taught = new();
        tree.AllNodes.ForEach(n => taught.Add(Defs.GetSkillDef(n.skillDefId)?.unlockAbilityDefId ?? -1));
        List<AbilityInst> abilities = cls.abilities.FindAll(a => !taught.Contains(a.abilityDefId));
        foreach (SkillInst s in skills)
        {
            int abilityId = Defs.GetSkillDef(s.skillDefId)?.unlockAbilityDefId ?? -1;
            if (s.level >= 1 && abilityId >= 0 && !abilities.Exists(a => a.abilityDefId == abilityId))
                abilities.Add(cls.GetAbilityInstance(abilityId) ?? new AbilityInst { abilityDefId = abilityId, level = 1, isNew = true });
        }

        Record.gold -= cost;
        int oldPoints = cls.skillPoints;
        cls.skillPoints = total - resetPoints;
        cls.skills = skills;
        cls.abilities = abilities;
        cls.invalidSkillsFlag = false;
        return new ResetSkillPointsResponse
        {
            success = true,
            skillPointsToAdd = cls.skillPoints - oldPoints,
            wasForced = req.isForcedReset,
            goldTotal = Record.gold,
            skills = skills.ToArray(),
            abilities = abilities.ToArray(),
        };
    }

    BaseServerResponse SwitchClass(string json)
    {
        SwitchCharacterClassRequest req = Parse<SwitchCharacterClassRequest>(json);
        CharacterClassInst cls = Record.GetClass((CharacterClass)req.classDefId);
        CharacterClassDef def = cls == null ? null : Defs.GetCharacterClassDef(cls.classDefId);
        if (def == null || def.disabled || cls.classDefId == Record.currentClass
            || (def.requiredKeyItemDefId >= 0 && !Record.keyItems.keyItemDic.ContainsKey(def.requiredKeyItemDefId)))
            return new SwitchCharacterClassResponse();
        Record.currentClass = cls.classDefId;
        Record.emberPrint = null;
        return new SwitchCharacterClassResponse { success = true };
    }

    // ---- Player, tools, items ----

    BaseServerResponse PurchaseGearInventoryRow(string json)
    {
        PurchaseGearInventoryRowRequest req = Parse<PurchaseGearInventoryRowRequest>(json);
        List<GearInventoryRowDef> rows = Defs.gearInventoryRowDefs;
        GearInventoryRowDef row = req.rowIndex == Record.gearInventoryRows && req.rowIndex >= 0 && req.rowIndex < rows.Count ? rows[req.rowIndex] : null;
        bool ok = row != null && (row.currencyType == CurrencyType.Gold ? Record.gold >= row.cost
            : row.currencyType == CurrencyType.Gem && Record.gems >= row.cost);
        if (ok)
        {
            if (row.currencyType == CurrencyType.Gold) Record.gold -= row.cost;
            else Record.gems -= row.cost;
            Record.gearInventoryRows++;
        }
        return new PurchaseGearInventoryRowResponse { success = ok, numGearRows = Record.gearInventoryRows, goldBalance = Record.gold, gemBalance = Record.gems };
    }

    BaseServerResponse EquipToolMod(string json)
    {
        EquipToolModRequest req = Parse<EquipToolModRequest>(json);
        ToolInst tool = Record.tools.Find(t => t.id == req.toolId);
        ToolDef toolDef = tool == null ? null : Defs.GetToolDef(tool.defId);
        ToolModDef modDef = Defs.GetToolModDef(req.toolModDefId);
        if (toolDef == null || modDef == null || Array.IndexOf(toolDef.modificationDefIds, req.toolModDefId) < 0
            || !(modDef.isDefaultMod || Record.toolMods.Exists(m => m.defId == req.toolModDefId && m.count > 0)))
            return new EquipToolModResponse();
        tool.equippedModDefId = req.toolModDefId;
        return new EquipToolModResponse { success = true };
    }

    BaseServerResponse DeleteItem(string json)
    {
        DeleteItemRequest req = Parse<DeleteItemRequest>(json);
        ItemInst item = Record.items.Find(i => i.defId == req.itemDefId);
        ItemDef def = Defs.GetItemDef(req.itemDefId);
        if (item == null || def == null || def.type == ItemType.Quest)
            return new DeleteItemResponse();
        Record.items.Remove(item);
        Record.classes.ForEach(c => c.equipment.RemoveAll(e => e.slotType == EquipSlotType.Item && e.itemId == item.id));
        return new DeleteItemResponse { success = true };
    }

    BaseServerResponse PurchaseMissingGold(string json)
    {
        PurchaseMissingGoldRequest req = Parse<PurchaseMissingGoldRequest>(json);
        int perGem = Defs.goldPerGem;
        long cost = perGem > 0 ? (req.goldAmount + perGem - 1) / perGem : 0;
        bool ok = req.goldAmount > 0 && perGem > 0 && Record.gems >= cost;
        if (ok)
        {
            Record.gems -= cost;
            Record.gold += req.goldAmount;
        }
        return new PurchaseMissingGoldResponse { success = ok, serverGoldBalance = Record.gold, serverGemBalance = Record.gems };
    }
}
