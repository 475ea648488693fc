/*
 * Serializable save model that SaveService writes to JSON with Newtonsoft and reads back; GameData
 * is the root, and every other class here is reached through its fields. Newtonsoft builds each
 * object with its constructor before filling it, so a field missing from an older file keeps its
 * initializer value, such as an empty list or isFirstLaunch set to true.
 */
using System;
using System.Collections.Generic;
using Db.Teleport;
using Game.Core.Uids;
using Game.Teleport.Signals;
using UnityEngine;

namespace Core.SaveSystem
{
    /// <summary>
    /// Everything the save file holds. Lists start empty, so callers may Clear, Add and iterate
    /// them on a new game.
    /// </summary>
    [Serializable]
    public class GameData
    {
        /// <summary>
        /// True on every GameData built with new, which is what SaveService.Load returns when no
        /// save file exists and what Reset installs.
        /// </summary>
        public bool isFirstLaunch = true;
        public List<WalletData> wallets = new();
        public List<InventoryData> inventories = new();
        public List<QuestSaveData> quests = new();
        public List<DialogSaveData> dialogs = new();
        public List<StationSaveData> stations = new();
        /// <summary>
        /// Built up front like the lists, so a new game never sees it null.
        /// </summary>
        public OrderMenuSaveData orderMenu = new();
        public List<PlacedObjectSaveData> placedObjects = new();
        public List<string> removedScenePlaceables = new();
        public List<TeleportedObjectSaveData> teleportedObjects = new();
    }

    [Serializable]
    public class WalletData
    {
        public Uid owner;
        public List<WalletCurrencyData> currencies = new();
    }

    [Serializable]
    public class WalletCurrencyData
    {
        public Uid currencyId;
        /// <summary>
        /// Stored as long, so values past the int range still load.
        /// </summary>
        public long value;
    }

    [Serializable]
    public class InventoryData
    {
        public Uid id;
        public Uid owner;
        public List<InventoryCellData> cells = new();
    }

    [Serializable]
    public class InventoryCellData
    {
        public int index;
        public Uid currencyId;
        public long currencyValue;
        /// <summary>
        /// Starts empty, so a cell that holds no container just writes an empty list.
        /// </summary>
        public List<ContainerChildData> containerChildren = new();
    }

    [Serializable]
    public class ContainerChildData
    {
        public Uid childCurrencyId;
        public int count;
    }

    /// <summary>
    /// status holds QuestStatus as an int.
    /// </summary>
    [Serializable]
    public class QuestSaveData
    {
        public Uid questId;
        public int status;
        public long startTimeMs;
        public long completionTimeMs;
        public List<ObjectiveSaveData> objectives = new();
        public int version;
    }

    [Serializable]
    public class ObjectiveSaveData
    {
        public Uid objectiveId;
        public long currentProgress;
        public bool isCompleted;
    }

    /// <summary>
    /// status holds DialogStatus as an int.
    /// </summary>
    [Serializable]
    public class DialogSaveData
    {
        public Uid dialogId;
        public int status;
        public int currentLineIndex;
        public int version;
    }

    [Serializable]
    public class StationSaveData
    {
        public Uid stationId;
        public Uid activeProcessId;
        public Uid lastCookDishId;
        public bool isProcessing;
        public bool hasVacuum;
        /// <summary>
        /// A long is needed here, since a Unix time in milliseconds is far past the int range.
        /// </summary>
        public long finishUnixTimeMs;
        public long processStepDurationMs;
        public int processTotalCount;
        public int processRemainingCount;
        public List<StationCurrencyData> input = new();
        public List<StationCurrencyData> output = new();
        public List<BriquetteWeightData> briquetteWeights = new();
    }

    [Serializable]
    public class StationCurrencyData
    {
        public Uid currencyId;
        public long value;
    }

    [Serializable]
    public class BriquetteWeightData
    {
        public int index;
        public int weight;
    }

    [Serializable]
    public class OrderMenuSaveData
    {
        public List<Uid> availableDishes = new();
        public bool isInitialized;
    }

    [Serializable]
    public class PlacedObjectSaveData
    {
        public string instanceId;
        public Uid currencyId;
        /// <summary>
        /// Written by SaveService's Vector3Converter as an object with only x, y and z.
        /// </summary>
        public Vector3 position;
        public float yawDeg;
    }

    [Serializable]
    public class TeleportedObjectSaveData
    {
        /// <summary>
        /// Enums are written as numbers, since the save settings add no string enum converter, so
        /// renumbering TeleportTargetKind or ETeleportLocationId changes what older saves load as.
        /// </summary>
        public TeleportTargetKind targetKind;
        public Uid targetUid;
        public string persistentSceneId;
        public ETeleportLocationId destination;
    }
}
