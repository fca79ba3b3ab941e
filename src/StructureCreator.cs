/*
 * Coroutine that finds the placement's definition, yields until its prefab has loaded,
 * instantiates it and hands the Structure component to the callback. It does not call Init, so
 * positioning and initialisation are left to the callback.
 */
using System;
using System.Collections;
using UnityEngine;

public static class StructureCreator
{
    public static IEnumerator CreateStructure(StructurePlacement a_Placement, Action<Structure> a_OnStructureReady)
    {
        GameData.StructureDefinition def;
        GameData.FindValidStructureDefinition(a_Placement.StructureType, a_Placement.Level, out def);

        AssetManager.AssetLoader<GameObject> structureLoader;
        yield return AssetManager.GetInstance().LoadAsset(def.m_Prefab, out structureLoader);

        GameObject structureGO = UnityEngine.Object.Instantiate(structureLoader.Result) as GameObject;
        Structure structure = structureGO.GetComponent<Structure>();

        a_OnStructureReady(structure);
    }
}
