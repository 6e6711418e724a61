using System.Collections.Generic;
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

}
