/*
 * Holds debug and runtime options as Items keyed by their Options value. Each Item is a bounded
 * integer with a display name per value. The constructor fills the map once and marks the config
 * dirty. Callers read and change values by option, and Item clamps or wraps every change to its
 * range unless the item is not modifiable. AddOptionsToTerminalMenu lists the options in the map's
 * stored order and tags fixed ones.
 */
using Welbelor;
using Welbelor.Configuration;
using UnityEngine;

public class GameConfig
{
	public GameConfig()
	{
		// Init adds 13 options.
		itemMap = new DictionaryNoAlloc<Item>(16);

		Init();
	}

	private void Init()
	{
		// The Item argument sizes its name table. Names are keyed by value, so SetName indexes
		// follow the option's value range.
		var item = new Item(2);
		item.option = Options.PlayerInvincible;
		item.value = 0;
		item.valueMax = 1;
		item.valueMin = 0;
		item.SetName(0, "NORMAL    ");
		item.SetName(1, "INVINCIBLE");
		itemMap.TryAdd((int) Options.PlayerInvincible, item);

		item = new Item(4);
		item.option = Options.FrameRate;
		item.value = 1;
		item.valueMax = 4;
		item.valueMin = 0;
		item.SetName(0, "30 FPS vsync");
		item.SetName(1, "60 FPS vsync");
		item.SetName(3, "120 FPS vsync");
		item.SetName(4, "Unlocked");
		itemMap.TryAdd((int) Options.FrameRate, item);

		item = new Item(2);
		item.option = Options.AudioEnabled;
		item.value = 1;
		item.valueMax = 1;
		item.valueMin = 0;
		item.SetName(0, "OFF");
		item.SetName(1, "ON ");
		itemMap.TryAdd((int) Options.AudioEnabled, item);

		item = new Item(2);
		item.option = Options.AudioMusicEnabled;
		item.value = 1;
		item.valueMax = 1;
		item.valueMin = 0;
		item.SetName(0, "OFF");
		item.SetName(1, "ON ");
		itemMap.TryAdd((int) Options.AudioMusicEnabled, item);

		item = new Item(2);
		item.option = Options.AudioMusicSolo;
		item.value = 0;
		item.valueMax = 1;
		item.valueMin = 0;
		item.SetName(0, "NORMAL");
		item.SetName(1, "SOLO  ");
		itemMap.TryAdd((int) Options.AudioMusicSolo, item);

		item = new Item(2);
		item.option = Options.MouseCursor;
		item.value = 0;
		item.valueMax = 1;
		item.valueMin = 0;
		item.SetName(0, "OFF");
		item.SetName(1, "ON ");
		itemMap.TryAdd((int) Options.MouseCursor, item);

		item = new Item(2);
		item.option = Options.Watermark;
		item.value = 0;
		item.modifiable = true;
		item.valueMax = 1;
		item.valueMin = 0;
		item.SetName(0, "OFF");
		item.SetName(1, "ON ");
		itemMap.TryAdd((int) Options.Watermark, item);

		item = new Item(2);
		item.option = Options.AudioPluginTest;
		item.valueMin = 0;
		item.valueMax = 1;
		item.SetName(0, "OFF");
		item.SetName(1, "PLAYING");
		itemMap.TryAdd((int) Options.AudioPluginTest, item);

		item = new Item(5);
		item.option = Options.MetricsWindowSize;
		item.value = 1;
		item.valueMin = 0;
		item.valueMax = 4;
		item.SetName(0, "1*60 FRAMES");
		item.SetName(1, "2*60 FRAMES");
		item.SetName(2, "4*60 FRAMES");
		item.SetName(3, "8*60 FRAMES");
		item.SetName(4, "16*60 FRAMES");
		itemMap.TryAdd((int) Options.MetricsWindowSize, item);

		item = new Item(4);
		item.option = Options.BossAchvDelay;
		item.value = 0;
		item.valueMin = 0;
		item.valueMax = 3;
		item.SetName(0, "Default");
		// The names are the enum's integer values, so the menu shows 3, 5 and 7 while the stored
		// value runs from 1 to 3.
		item.SetName(1, ((int)BossAchievementDelayValue.Short).ToString());
		item.SetName(2, ((int)BossAchievementDelayValue.Medium).ToString());
		item.SetName(3, ((int)BossAchievementDelayValue.Large).ToString());
		itemMap.TryAdd((int) Options.BossAchvDelay, item);

		item = new Item(4);
		item.option = Options.AudioBufferCount;
		// The range starts at 1, so no name is set for 0.
		item.value = 2;
		item.valueMax = 4;
		item.valueMin = 1;
		item.SetName(1, "1");
		item.SetName(2, "2");
		item.SetName(3, "3");
		item.SetName(4, "4");
		itemMap.TryAdd((int) Options.AudioBufferCount, item);

		item = new Item(6);
		item.option = Options.AudioBufferSize;
		// 1024 maps to index 4: log2(1024) = 10, minus 6.
		item.value = GetMenuOptionIdxFromBufferSize(1024);
		item.valueMax = 5;
		item.valueMin = 0;
		// Names for indexes 0 to 5 read 64, 128, 256, 512, 1024 and 2048.
		for (int i = 0; i <= item.valueMax; i++)
		{
			item.SetName(i, GetBufferSizeFromMenuOptionIdx(i).ToString());
		}
		itemMap.TryAdd((int) Options.AudioBufferSize, item);

		item = new Item(2);
		item.option = Options.InputType;
		item.value = 0;
		item.valueMin = 0;
		item.valueMax = 1;
		item.SetName(0, "InControl");
		item.SetName(1, "UnityDebug");
		itemMap.TryAdd((int) Options.InputType, item);

		// A new config starts dirty; only SetClean clears the flag.
		SetDirty();
	}

	public uint GetBufferSizeFromMenuOptionIdx(int idx)
	{
		// Index 0 gives 1 << 6 = 64, and index 5 gives 2048.
		return 1U << (6 + idx); // 32x = 6 off start
	}

	public int GetMenuOptionIdxFromBufferSize(uint bufferSize)
	{
		// Inverse of GetBufferSizeFromMenuOptionIdx. Rounding the base-2 log sends a size that is
		// not a power of two to the nearest index; for example 1000 gives round(9.97) = 10, so 4.
		return MathUtils.RoundToInt(Mathf.Log(bufferSize, 2)) - 6;
	}

	public void AddOptionsToTerminalMenu(TerminalMenu menu)
	{
		for (int i = 0, n = itemMap.count; i < n; i++)
		{
			var item = itemMap.values[i];
			// The option's enum name becomes the menu label; concatenating with an empty string
			// turns it into text.
			string name = itemMap.values[i].option + "";
			if (!item.modifiable)
			{
				name += " (fixed)";
			}

			menu.AddOption(name);
		}
	}

	public int GetValue(Options option)
	{
		return itemMap.GetValue((int) option).value;
	}

	public string GetName(Options option)
	{
		return itemMap.GetValue((int) option).GetValueName();
	}

	public void SetValue(Options option, int value)
	{
		// Goes through Item.SetValue, so the value is clamped, and fixed items ignore it.
		itemMap.GetValue((int) option).SetValue(value);
	}

	internal Item GetItem(Options option)
	{
		return itemMap.GetValue((int) option);
	}

	//
	// Dirty flag
	//	
	public void SetDirty()
	{
		isDirty = true;
	}

	public void SetClean()
	{
		isDirty = false;
	}

	public void GetResolution(out int width, out int height)
	{
		// Both stay -1 unless the Resolution item exists and holds 0, 1 or 2. A missing item
		// switches on -1 and matches no case.
		width = height = -1;
		var item = GetItem(Options.Resolution);
		switch (item != null ? item.value : -1)
		{
			case 0:
				width = 1920;
				height = 1080;
				break;
			case 1:
				width = 1280;
				height = 720;
				break;
			case 2:
				width = 3840;
				height = 2160;
				break;
		}
	}

	public enum BossAchievementDelayValue
	{
		Default = 0,
		Short = 3,
		Medium = 5,
		Large = 7
	}

	public enum FrameRate
	{
		VSync30FPS = 0,
		VSync60FPS = 1,
		NoSync60FPS = 2,
		VSync120FPS = 3,
		Default = 4
	}

	public enum InputType
	{
		InControl,
		UnityDebug
	}

	public enum Options
	{
		PlayerInvincible = 0,
		Resolution = 1,
		FrameRate = 2,
		AudioEnabled = 3,
		AudioMusicEnabled = 4,
		AudioMusicSolo = 5,
		MouseCursor = 6,
		Watermark = 7,
		AudioPluginTest = 8,
		MetricsWindowSize = 9,
		AudioBufferCount = 10,
		AudioBufferSize = 11,
		BossAchvDelay = 12,
		InputType = 13
	}

	internal class Item
	{
		private DictionaryNoAlloc<string> names;
		public Options option;
		internal int value, valueMax, valueMin;
		internal bool modifiable;

		/// <summary>
		/// Items start modifiable. The flag blocks only the four methods that change the value.
		/// </summary>
		public Item(int valueCount)
		{
			names = new DictionaryNoAlloc<string>(valueCount);
			modifiable = true;
		}

		public void IncreaseValue()
		{
			if (modifiable)
			{
				// Stops at valueMax; for example, MetricsWindowSize at 4 stays at 4.
				value = MathUtils.Min(value + 1, valueMax);
			}
		}

		public void DecreaseValue()
		{
			if (modifiable)
			{
				value = MathUtils.Max(value - 1, valueMin);
			}
		}

		public void RotateValue()
		{
			if (modifiable)
			{
				// Steps by one and hands the wrap between valueMin and valueMax + 1 to
				// MathUtils.ModWrap.
				value = MathUtils.ModWrap(value + 1, valueMin, valueMax + 1);
			}
		}

		public void SetValue(int newValue)
		{
			if (modifiable)
			{
				value = MathUtils.Clamp(newValue, valueMin, valueMax);
			}
		}

		public void SetName(int value, string name)
		{
			names.TryAdd(value, name);
		}

		public string GetValueName()
		{
			return names.GetValue(value);
		}

		public string GetValueName(int valueIndex)
		{
			return names.GetValue(valueIndex);
		}

		public int GetValueCount()
		{
			return names.count;
		}
	}

	internal DictionaryNoAlloc<Item> itemMap;
	/// <summary>
	/// Set by the constructor and cleared only through SetClean.
	/// </summary>
	public bool isDirty;
}
