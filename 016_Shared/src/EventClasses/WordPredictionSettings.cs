/*
 * Holds word prediction display settings and clamps them when they are read. Each bounded count or
 * size stores whatever is assigned, unchecked, in a backing field. Its getter then maps that field
 * into a fixed range with a switch, so out-of-range input never throws and every read lands inside
 * the bounds, while the raw value stays in the field. The flags and the two nullable popup widths
 * are plain auto-properties with no range checks.
 */
using Newtonsoft.Json;
using Shared;
using System.Collections.Generic;

namespace Shared.EventClasses
{
	public class WordPredictionSettings
	{
		// List
		public const int DefaultRowCountInList = 9;
		private int _numberOfRowsInList = DefaultRowCountInList;
		public int NumberOfRowsInMainList
		{
			// Reads are clamped to 1..9: a stored 0 reads as 1 and a stored 12 reads as 9. The
			// default of 9 is also the maximum.
			get => _numberOfRowsInList switch
				{
					< MinRowCountInList => MinRowCountInList,
					> MaxRowCountInList => MaxRowCountInList,
					_ => _numberOfRowsInList
				};
			set => _numberOfRowsInList = value;
		}
		public const int MaxRowCountInList = 9;
		public const int MinRowCountInList = 1;

		// Compact
		public const int DefaultRowCountInCompact = 2;
		private int _numberOfRowsInCompactList = DefaultRowCountInCompact;
		public int NumberOfRowsInCompactList
		{
			// Compact rows read as 1 or 2: any stored value above 2 reads as 2, and any value
			// below 1 reads as 1.
			get => _numberOfRowsInCompactList switch
			{
				< MinRowCountInCompact => MinRowCountInCompact,
				> MaxRowCountInCompact => MaxRowCountInCompact,
				_ => _numberOfRowsInCompactList
			};
			set => _numberOfRowsInCompactList = value;
		}
		public const int MaxRowCountInCompact = 2;
		public const int MinRowCountInCompact = 1;

		public const int DefaultColumnCountInCompact = 2;
		private int _numberOfColumnsInCompactList = DefaultColumnCountInCompact;
		public int NumberOfColumnsInCompactList
		{
			// Compact columns are clamped to 2..4, so a stored 1 reads as 2 and a stored 7 reads
			// as 4.
			get => _numberOfColumnsInCompactList switch
				{
					< MinColumnCountInCompact => MinColumnCountInCompact,
					> MaxColumnCountInCompact => MaxColumnCountInCompact,
					_ => _numberOfColumnsInCompactList
				};
			set => _numberOfColumnsInCompactList = value;
		}
		public const int MaxColumnCountInCompact = 4;
		public const int MinColumnCountInCompact = 2;

		// Terms
		public const int DefaultTermsPercentage = 50;
		private int _termsPercentage = DefaultTermsPercentage;
		public int TermsPercentage
		{
			// The bounds here are literals rather than named constants: a stored -5 reads as 0 and
			// 150 reads as 100.
			get => _termsPercentage switch
				{
					< 0 => 0,
					> 100 => 100,
					_ => _termsPercentage
				};
			set => _termsPercentage = value;
		}

		// General
		public const int DefaultFontSize = 14;
		private int _fontSize = DefaultFontSize;
		public int FontSize
		{
			// Font size is clamped to 10..24; for example, a stored 8 reads as 10 and 30 reads as
			// 24.
			get => _fontSize switch
				{
					< MinFontSize => MinFontSize,
					> MaxFontSize => MaxFontSize,
					_ => _fontSize
				};
			set => _fontSize = value;
		}
		public const int MaxFontSize = 24;
		public const int MinFontSize = 10;
		public bool IsTermsActive { get; set; }
		public bool IsCompactMode { get; set; }
		/// <summary>
		/// This defaults to true, while the other two flags start as false.
		/// </summary>
		public bool ReadFromWordList { get; set; } = true;

		// Popup
		public int? NormalWindowWidth { get; set; }
		public int? CompactWindowWidth { get; set; }
	}
}
