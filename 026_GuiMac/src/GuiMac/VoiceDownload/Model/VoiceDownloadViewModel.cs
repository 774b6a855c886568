/*
 * View models for installable language packages. The base wraps an InstallInfo, passes through its
 * locale, install and outdated flags and package title, and computes a localized language name
 * once in the constructor. The derived class adds fixed row dimensions for the download list.
 */
using PackageManagerMac;
using Shared;
using System;
using Util;

namespace GuiMac.VoiceDownload.Model;

public class InstallPackageViewModel
{
	internal InstallInfo InstallInfo { get; set; }
	public string Title { get; private set; } = string.Empty;

	public InstallPackageViewModel(InstallInfo installInfo)
	{
		InstallInfo = installInfo;
		Translate();
	}
	public string Locale => InstallInfo.Locale;
	public bool? IsInstalled => InstallInfo.IsInstalled;
	public bool? IsOutdated => InstallInfo.IsOutdated;

	public string PackageTitle => InstallInfo.Title;

	private void Translate()
	{
		// The extracted language code is lowercased before matching, so case does not matter. Any
		// code not listed leaves Title empty.
		switch (StringUtil.ExtractLanguageCode(InstallInfo.Locale).ToLower()) 
		{
			case "da":
				Title = Resources.Danish;
				break;
			case "de":
				Title = Resources.German;
				break;
			case "nl":
				Title = Resources.Dutch;
				break;
			case "nb":
				Title = Resources.Norwegian;
				break;
			case "fr":
				Title = Resources.French;
				break;
			case "it":
				Title = Resources.Italian;
				break;
			case "en":
				Title = Resources.English;
				break;
			case "es":
				Title = Resources.Spanish;
				break;
			case "sv":
				Title = Resources.Swedish;
				break;
			default:
				Title = string.Empty;
				break;
		}
	}
}

public class PackageViewModel : InstallPackageViewModel
{
	/// <summary>
	/// VoiceDownloadItem.SetContainerSize uses this row height. The view controller passes Width as
	/// the row's container width.
	/// </summary>
	private const int PackageHeight = 40;
	private const int PackageGridWidth = 625;
	
	public int Height => PackageHeight;
	public int Width => PackageGridWidth;
	public PackageViewModel(LanguagePackageInfo languagePackageInfo)
	:base(languagePackageInfo)
	{
	}
}
