using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace Requisite
{
	internal sealed class Need
	{
		public ItemDrop Item;
		public string Name;
		public int Amount;
	}

	internal sealed class Ask
	{
		public Kind Kind;
		public readonly List<Need> Items = new List<Need>();
		/// <summary>
		/// Placed, Total and Tier start at -1, distinct from a count of zero.
		/// </summary>
		public int Placed = -1, Total = -1, Tier = -1;
		public bool UsedUp, HasTool;
		public string Best, Source;
	}

	internal enum Kind { Offering, Stand, Key, Fuel, Ammo, Saddle, Tool, Mod }

	/// <summary>
	/// One strike an item deals: the tier it reaches, its damage, and whether it uses the item up.
	/// </summary>
	internal sealed class Hit
	{
		public int Tier;
		public HitData.DamageTypes Damage;
		public bool UsedUp;
	}

	/// <summary>
	/// When the ToolTier setting shows the tool line.
	/// </summary>
	internal enum ToolHint { WhenTooWeak, Always, Off }

	/// <summary>
	/// Harmony patches on the game: the hover text gets the lines, and item stands register.
	/// </summary>
	internal static class Hooks
	{
		private static MethodBase Crosshair() => AccessTools.Method(typeof(Hud), "UpdateCrosshair");

		internal static bool HoverHooked => Crosshair() is MethodBase m && Harmony.GetPatchInfo(m) != null;

		[HarmonyPatch]
		private static class Hover
		{
			private static bool Prepare() => Crosshair() != null;
			private static MethodBase TargetMethod() => Crosshair();

			private static void Postfix(Hud __instance, Player player)
			{
				var field = __instance.m_hoverName;
				if (field == null) return;
				if (string.IsNullOrEmpty(field.text)) { field.text = Hint.Bare(player); return; }
				var go = player != null ? player.GetHoverObject() : null;
				var hoverable = go != null ? go.GetComponentInParent<Hoverable>() : null;
				if (hoverable != null) field.text = Hint.Extend(hoverable, field.text);
			}
		}

		[HarmonyPatch(typeof(ItemStand), "Awake")]
		private static class StandAwake
		{
			private static void Postfix(ItemStand __instance) { Stands.Add(__instance); }
		}
	}
}
