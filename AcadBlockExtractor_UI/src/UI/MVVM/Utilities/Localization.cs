using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace AcadBlockExtractor_UI.UI.MVVM.Utilities;

/// <summary>
/// Every property reads MyLocalizer at binding time, so raising PropertyChanged with a null name
/// refreshes all of them after a language switch.
/// </summary>
public class LocalizedStrings : INotifyPropertyChanged
{
	// Example: Grab a key at runtime, so SetLanguage() causes updates across the UI
	public string WelcomeMessage => MyLocalizer.Get("WelcomeMessage");
	public string ExitButton => MyLocalizer.Get("ExitButton");
	public string Menu_AppInfo => MyLocalizer.Get("Menu_AppInfo");
	public string Extract_Title => MyLocalizer.Get("Extract_Title");
	public string Extract_ToolInfo => MyLocalizer.Get("Extract_ToolInfo");
	public string Extract_ListActions => MyLocalizer.Get("Extract_ListActions");

	/// <summary>
	/// For each property you want to localize, create a public property that calls MyLocalizer.Get(...)
	/// e.g. public string WelcomeMessage => MyLocalizer.Get("WelcomeMessage");
	///      public string ExitButton => MyLocalizer.Get("ExitButton");
	/// Then any binding in XAML to these properties will auto-update if we raise PropertyChanged
	/// for the respective property (or all properties).
	/// </summary>
	public LocalizedStrings()
	{
		// Subscribe once, so that any time MyLocalizer.SetLanguage is called,
		// we rebroadcast the change so XAML bindings are refreshed.
		MyLocalizer.LanguageChanged += (_, __) =>
		{
			// Notify that ALL properties have changed. 
			// WPF will re-evaluate each binding expression.
			OnPropertyChanged(null);
		};
	}

	public event PropertyChangedEventHandler PropertyChanged;

	// Each time the user picks a new language, re-notify for each property so the UI updates.
	protected void OnPropertyChanged(string name)
	{
		// Passing null or "" tells WPF: "All properties changed.”
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
	}
}

/// <summary>
/// Lookup falls back from the language to the key; nothing falls back to English.
/// </summary>
public static class MyLocalizer
{
	private static string _language = "en";
	public static string Language
	{
		get => _language;
		set
		{
			// The event is raised on every assignment, even when the value is unchanged, so each
			// set refreshes all bound text.
			_language = value;
			LanguageChanged?.Invoke(null, EventArgs.Empty);
		}
	}

	// If you want to respond in C# code (not just XAML):
	public static event EventHandler LanguageChanged;

	// A simple dictionary of translations for demonstration
	private static readonly Dictionary<string, Dictionary<string, string>> _translations
		= new Dictionary<string, Dictionary<string, string>>
		{
			["en"] = new Dictionary<string, string>
			{
				["WelcomeMessage"] = "Welcome to WelraTix!",
				["Menu_AppInfo"] = "View further information about this tool.",
				["Extract_Title"] = "Data Extract Output (DEX)",
				["Extract_ToolInfo"] = "This tool will extract data from dynamic blocks and perform specialized functions and generate machine output files.\r\n",
				["Extract_ListActions"] = "The following actions will also be performed:",
				["ExitButton"] = "Exit"
			}
		};

	public static string Get(string key)
	{
		// An unknown language or a missing key both give the bracketed key, for example
		// "[ExitButton]", so missing translations show up in the UI instead of throwing.
		if (_translations.TryGetValue(Language, out var dict) && dict.TryGetValue(key, out var value))
			return value;

		return $"[{key}]"; // fallback
	}
}
