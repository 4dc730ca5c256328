/*
 * Sets up a BepInEx plugin that binds the settings used to route items into nearby chests, then
 * applies every Harmony patch in the assembly. Settings and the plugin instance are held in static
 * fields so patch classes can read them without a plugin reference. A postfix on
 * InventoryGui.UpdateContainer hands the GUI to CliquePatch.GarantirBotao after each container
 * update.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RotaDoBau
{
    [BepInPlugin("renrivo.ChestRoute", "Chest Route", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Default for the Groups/List entry: groups split by semicolons, each written as
        /// name=item,item. It only applies when the config file has no value yet.
        /// </summary>
        const string GruposPadrao =
            "valuables=coins,ruby,amber,amberpearl;" +
            "ore=copperore,tinore,ironore,silverore,ironscrap,blackmetalscrap,flametalore;" +
            "stone=stone,flint,obsidian;" +
            "bars=copper,tin,bronze,iron,silver,blackmetal,flametal;" +
            "wood=wood,finewood,corewood,roundlog,yggdrasilwood;" +
            "mushrooms=mushroom,mushroomblue,mushroomyellow;" +
            "fruit=blueberries,cloudberry,cloudberries,raspberry,raspberries,honey;" +
            "crops=carrot,turnip,onion;" +
            "food=cookedmeat,necktailgrilled,fishcooked,serpentmeatcooked,cookedloxmeat," +
            "carrotsoup,sausages,queensjam,serpentstew,turnipstew,bloodpudding,onionsoup";

        /// <summary>
        /// Set in Awake and null until then, so code reading these statics must run after the
        /// plugin has loaded.
        /// </summary>
        public static Plugin Instancia;
        public static ConfigFile Arquivo;

        /// <summary>
        /// Each entry is created by Config.Bind in Awake; readers should use .Value at call time so
        /// file edits take effect.
        /// </summary>
        public static ConfigEntry<bool> Ligado;
        public static ConfigEntry<float> Distancia;
        public static ConfigEntry<bool> SoEmpilhavel;
        public static ConfigEntry<bool> Aviso;
        public static ConfigEntry<bool> Agrupar;
        public static ConfigEntry<bool> MesmoTipo;
        public static ConfigEntry<string> Grupos;
        public static ConfigEntry<string> Prefixos;
        public static ConfigEntry<string> Sufixos;
        public static ConfigEntry<string> Pular;

        void Awake()
        {
            Instancia = this;
            Arquivo = Config;
            Ligado = Config.Bind("General", "Enabled", true, "Turns the mod on. Only your own game needs this mod.");
            Distancia = Config.Bind("General", "Distance", 15f, "Distance, in meters, used to look for chests.");
            SoEmpilhavel = Config.Bind("General", "StacksOnly", true, "Weapons, tools and armor do not leave the inventory through the Store button.");
            Aviso = Config.Bind("General", "Notice", true, "Shows a notice when an item moves to another chest.");
            Agrupar = Config.Bind("General", "Group", true, "Uses groups, prefixes and suffixes. Ore goes to an ore chest, seeds go to a seed chest.");
            MesmoTipo = Config.Bind("General", "SameType", false, "If no group is found, a chest with the same game type is accepted, such as material or food.");
            Grupos = Config.Bind("Groups", "List", GruposPadrao, "Groups separated by semicolons. Example: fish=fishraw,fishcooked");
            Prefixos = Config.Bind("Groups", "Prefixes", "trophy,arrow,mead", "Items that start the same stay together. trophy groups the trophies.");
            Sufixos = Config.Bind("Groups", "Suffixes", "seeds,pelt,hide,cone", "Items that end the same stay together. seeds groups the seeds.");
            Pular = Config.Bind("Store", "Skip", "", "Items the Store button does not touch. Ctrl+click the Group button adds that chest to this list.");
            // Called last so that any patch running after this finds every entry already bound;
            // PatchAll also picks up BotaoPatch through its attribute.
            new Harmony("renrivo.ChestRoute").PatchAll();
        }
    }

    /// <summary>
    /// Pairs a group name with its item names.
    /// </summary>
    public class GrupoInfo
    {
        public string Nome;
        public List<string> Itens;
    }

    [HarmonyPatch(typeof(InventoryGui), "UpdateContainer")]
    public static class BotaoPatch
    {
        /// <summary>
        /// Harmony fills __instance by its exact name, so the parameter must keep it; this runs on
        /// every UpdateContainer call.
        /// </summary>
        static void Postfix(InventoryGui __instance)
        {
            CliquePatch.GarantirBotao(__instance);
        }
    }
}
