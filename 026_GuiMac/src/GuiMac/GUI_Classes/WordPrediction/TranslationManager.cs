/*
 * Holds the translation configuration, the current translate context and the available languages,
 * and applies the configuration to an ITranslate service. Configure may run before Init: the
 * config is stored and applied once Init supplies the service. UI actions such as swap, language
 * choice, the enable toggle and lookup edit the stored config and raise TranslateConfigUpdated or
 * LookupTranslation for listeners. Swap and the language setters raise the update only when the
 * config differs from the service's current languages.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AppKit;
using Shared;

namespace GuiMac.GUI_Classes.WordPrediction;

public class TranslationManager
{
    public event EventHandler<TranslationConfig> TranslateConfigUpdated;
    public event EventHandler<(string, string)> LookupTranslation;

    private ITranslate _translate;
    private ILog _log;

    private TranslateContext _translateContext = new TranslateContext();
    private TranslationConfig _translationConfig;
    private IList<Language> _languages;

    private bool _allowDictionaryLookup;

    public TranslateContext TranslateContext => _translateContext;
    public TranslationConfig TranslationConfig => _translationConfig;
    public IList<Language> Languages => _languages;
    public bool AllowDictionaryLookup { get { return _allowDictionaryLookup; } set { _allowDictionaryLookup = value;} }
    public string TranslatedText => _translateContext.TranslatedText;

    /// <summary>
    /// Declared async void, so callers cannot await it; a config that arrived before the service is
    /// applied here.
    /// </summary>
    public async void Init(ILog log, ITranslate translate)
    {
        _log = log;
        _translate = translate;
        if (_translationConfig != null)
        {
            await Configure(_translationConfig);
            return;
        }
    }

    /// <summary>
    /// The config is stored even without a service, so Init can apply it later.
    /// </summary>
    public async Task Configure(TranslationConfig config)
    {
        _translationConfig = config;

        if (_translate == null)
        {
            return;
        }

        // Evaluated before the service's languages are overwritten, because ShouldPerformTranslate
        // compares the config with the service's current languages.
        bool performTranslate = config.TranslationsEnabled && ShouldPerformTranslate();
        _translate.SourceLanguage = _translationConfig.SourceLanguage;
        _translate.TargetLanguage = _translationConfig.TargetLanguage;
        // The language list is refreshed on every call, and GetTargetLanguageImage depends on it.
        _languages = await _translate.ListAvailableLanguagesAsync();

        if (performTranslate)
        {
            await _translate.TranslateTextAsync(_translateContext.SourceText);
        }
    }

    public void TranslationChanged(TranslateContext translateContext)
    {
        _translateContext = translateContext;
    }

    /// <summary>
    /// This comparison, like the one in IsTargetLanguage, requires a config set by Configure.
    /// </summary>
    public bool IsSourceLanguage(string languageCode)
    {
        return languageCode == _translationConfig.SourceLanguage;
    }

    public bool IsTargetLanguage(string languageCode)
    {
        return languageCode == _translationConfig.TargetLanguage;
    }

    /// <summary>
    /// Turns a locale code into an image name by replacing underscores, e.g. en_US becomes en-US;
    /// null or empty input gives an empty string.
    /// </summary>
    public string GetImageName(string languageCountryCode)
    {
        if (string.IsNullOrEmpty(languageCountryCode))
        {
            return string.Empty;
        }
        return languageCountryCode.Replace('_', '-');
    }

    /// <summary>
    /// Returns null until Configure has loaded the language list, or when no listed language
    /// matches the target code.
    /// </summary>
    public NSImage GetTargetLanguageImage()
    {
        if (_languages == null)
        {
            return null;
        }
        foreach (Language language in _languages)
        {
            if (language.LanguageCode == _translationConfig.TargetLanguage)
            {
                return NSImage.ImageNamed(GetImageName(language.LanguageCountryCode));
            }
        }
        return null;
    }

    public void TranslationLookupButtonActivated()
    {
        // Sends the source text with only the part of the source language before the first hyphen,
        // e.g. en-GB becomes en.
        LookupTranslation?.Invoke(this, (_translateContext.SourceText, _translationConfig.SourceLanguage.Split('-')[0]));
    }

    public void SwapButtonActivated()
    {
        (_translationConfig.SourceLanguage, _translationConfig.TargetLanguage) = (_translationConfig.TargetLanguage, _translationConfig.SourceLanguage);
        OnTranslateConfigUpdated();
    }

    public bool GetTranslationsEnabled()
    {
        return _translationConfig.TranslationsEnabled;
    }

    public void SetTranslationsEnabled(bool translationsEnabled)
    {
        _translationConfig.TranslationsEnabled = translationsEnabled;
        // Unlike the language setters, this raises the update without checking IsTranslateDirty,
        // since the enabled flag is not part of that comparison.
        TranslateConfigUpdated?.Invoke(this, _translationConfig);
    }

    public void SetSourceLanguage(string languageCode)
    {
        _translationConfig.SourceLanguage = languageCode;
        OnTranslateConfigUpdated();
    }

    public void SetTargetLanguage(string languageCode)
    {
        _translationConfig.TargetLanguage = languageCode;
        OnTranslateConfigUpdated();
    }

    /// <summary>
    /// Requires Init to have set the service.
    /// </summary>
    private bool IsTranslateDirty()
    {
        return _translationConfig.SourceLanguage != _translate.SourceLanguage || _translationConfig.TargetLanguage != _translate.TargetLanguage;
    }

    /// <summary>
    /// True only when the source language is unchanged, the target differs from the service's, and
    /// there is source text, so a source change or a swap does not trigger a translation in
    /// Configure.
    /// </summary>
    private bool ShouldPerformTranslate()
    {
        bool shouldTranslate = _translationConfig.SourceLanguage == _translate.SourceLanguage && _translationConfig.TargetLanguage != _translate.TargetLanguage;
        if (!shouldTranslate)
        {
            return shouldTranslate;
        }

        if (string.IsNullOrEmpty(_translateContext?.SourceText))
        {
            shouldTranslate = false;
        }

        return shouldTranslate;
    }

    private void OnTranslateConfigUpdated()
    {
        if (IsTranslateDirty())
        {
            TranslateConfigUpdated?.Invoke(this, _translationConfig);
        }
    }
}
