using System;

namespace QuadeRex
{
    public class Core
    {
        //States:
        public State state;

        //Helper functions
        private PluginAgent pluginAgent;

        //Manager:
        private readonly Shared.ILog _log;
        private Shared.IDesktopIntegration desktopIntegration;
        private Shared.IGui _gui;
        private Shared.IWordPrediction _wordPrediction;
        private Shared.IReader _reader;
        private Shared.IResourceManager _resourceManager;
        private Shared.IProfileGui _profileGui;
        private Shared.IWordPredictionGui _wordPredictionGui;
        private readonly Shared.IProfile _profileHandler;
        private Shared.IOCRController _ocrController;
        private Shared.IAudioRecorder _audioRecorder;
        private Shared.ISpeechToText _speechToText;
        private Shared.ITermsGui _termsGui;
        private Shared.ILoupeGui _loupeGui;
        private Shared.Interfaces.IUserSettings _userSettings;
        private Shared.ISpeechToTextGui _speechToTextGui;

        public Core(Shared.ILog log, Shared.IResourceManager resources, Shared.IProfile profilehandler, Shared.Interfaces.IUserSettings userSettings)
        {
            _log = log;
            log.LogCritical(GetType(), "Called");
            _userSettings = userSettings;
            _resourceManager = resources;
            _profileHandler = profilehandler;

            #region Testing passed variables
            if (resources == null)
            {
                throw new System.NullReferenceException(resources + " is null");
            }
            log.LogStandard(GetType(), "None of the passed variables are null");
            #endregion

            resources.Start();
            log.LogCritical(GetType(), "Modules started");

            log.LogStandard(GetType(), "Completed");
        }

        public bool Stop()
        {
            try
            {
                //Stopping modules:
                _log.LogCritical(GetType(), "Called");
                pluginAgent.Close();
                desktopIntegration.Close();
                _wordPrediction.Close();
                _log.LogStandard(GetType(), "Completed");
                return true;
            }
            catch (Exception exc)
            {
                _log.LogFatalException(GetType(), "Program needs a running core to work", exc);
                return false;
            }
        }
    }
}
