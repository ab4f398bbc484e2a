/*
 * Backs an information screen that shows the app version and device id, lets a hidden support code
 * unlock backend selection or run log actions, and switches the API base URL stored in
 * IAppSettings. The constructor builds ApiConfigurations from the configuration service plus a
 * trailing Custom entry, then marks the entry that matches the stored URL. BackendUrl has no field
 * of its own: it reads and writes IAppSettings.BaseApiUrl, so picking a backend changes the
 * setting at once. ApiItemViewModel adds a bindable IsSelected flag to each ApiConfiguration item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using AlreLio.Interfaces;
using AlreLio.Services;
using AlreLio.Utils;
using Microsoft.AppCenter.Analytics;
using Splat;
using Xamarin.Forms;

namespace AlreLio.ViewModels
{
  public class InformationViewModel : INotifyPropertyChanged
  {
    IAppSettings _appSettings;
    IConfigurationService _configService;
    IAppInfo _appInfo;
    Configuration _configuration;
    string _backEndTitle;
    bool _isSelectBackendEnabled;
    bool _isBackEndUrlEntryEnabled;
    bool _hasCaseNumber;
    string _caseNumber;
    string _supportCode;

    public InformationViewModel()
    {
      _appSettings = DependencyService.Get<IAppSettings>();
      _configService = DependencyService.Get<IConfigurationService>();
      _configuration = _configService.GetConfiguration();
      _appInfo = DependencyService.Get<IAppInfo>();

      DeviceId = _appSettings.DeviceId;
      AppVersion = _appInfo.AppVersion;

      ApiConfigurations = _configuration.ApiConfiguration.Select(i => new ApiItemViewModel(i)).ToList();
      // This entry must stay last, because UpdateSelected falls back to ApiConfigurations.Last()
      // as the Custom item.
      ApiConfigurations.Add(new ApiItemViewModel("Custom", "Custom"));

      // Looks up the title of the configured entry whose Url equals the stored base URL; it is
      // null when none matches, which triggers the custom-entry fallback below.
      BackEndTitle = _configuration.ApiConfiguration.FirstOrDefault(x => x.Url == BackendUrl)?.Title;
      // update IsSelected (UX)
      UpdateSelected();

      if (BackEndTitle == null)
      {
        BackEndTitle = "Enter custom value";
        IsBackEndUrlEntryEnabled = true;
      }

      SupportCodePressedCommand = new Command(SupportCodeCommandHandler);
      BackendItemSelectedCommand = new Command(BackednItemSelectedCommandHandler);
    }

    public void SupportCodeCommandHandler()
    {
      Analytics.TrackEvent(AnalyticsConstants.Actions.SupportCodeEntered, new Dictionary<string, string> { { "SupportCode", SupportCode } });
      // The code is copied before the entry is cleared, because the setter empties SupportCode and
      // the switch must still see what was typed; unknown codes do nothing beyond the analytics
      // event.
      var supportCode = SupportCode;
      SupportCode = string.Empty;
      switch (supportCode)
      {
        case "11117":
          IsSelectBackendEnabled = true;
          break;

        case "11121":
          // Runs without awaiting; the continuation runs only when SendLogs faults and logs the
          // exception type, message and stack trace.
          _ = SendLogs().ContinueWith((ex) => { LogHost.Default.Error($"IVM:SL exceptionerror:{ex.Exception?.GetType().Name}:{ex.Exception.Message}" + "\n" + ex.Exception.StackTrace); }, TaskContinuationOptions.OnlyOnFaulted);
          break;

        case "666":
          GenerateAlmostAFullLog();
          break;

        case "55555":
          GenerateAlmostAFullLog();
          break;
      }
    }

    /// <summary>
    /// Expects p to be an ApiConfiguration, which ApiItemViewModel derives from. The Custom entry,
    /// whose Url is "Custom" in any casing, only enables URL entry and leaves BackendUrl unchanged;
    /// any other entry writes its Url to settings.
    /// </summary>
    public void BackednItemSelectedCommandHandler(object p)
    {
      var s = p as ApiConfiguration;
      if (s.Url.Equals("custom", StringComparison.OrdinalIgnoreCase))
      {
        IsBackEndUrlEntryEnabled = true;
        BackEndTitle = "Custom Url:";
        UpdateSelected(true);
        return;
      }

      IsBackEndUrlEntryEnabled = false;
      BackEndTitle = s.Title;
      BackendUrl = s.Url;
      UpdateSelected();
    }

    public void UpdateSelected(bool custom = false)
    {
      // set all to 'not selected'
      ApiConfigurations.ForEach(i => { i.IsSelected = false; });
      // the selected Api backend
      var selected = ApiConfigurations.FirstOrDefault(i => i.Url == _appSettings.BaseApiUrl);
      // if selected, set Select to selected

      if (selected != null && !custom)
      {
        selected.IsSelected = true;
      }
      else // else, fallback to custom, which is the last item
      {
        // Example: if the stored URL matches no configured entry, selected is null and the Custom
        // item is highlighted; passing custom=true highlights it even when a match exists.
        ApiConfigurations.Last().IsSelected = true;
      }
    }

    public async Task SendLogs()
    {
      // CaseNumber is set before the upload, but HasCaseNumber becomes true only after
      // LogUploaderService.Send completes; if Send throws, it stays false and the continuation in
      // SupportCodeCommandHandler logs the fault.
      CaseNumber = LogHelper.PostDiagnosticInfo();
      await LogUploaderService.Send(_appSettings.DeviceId);
      HasCaseNumber = true;
    }

    private void GenerateAlmostAFullLog()
    {
      var fileInfo = new FileInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), Logger.LOGFILE_NAME));

      for (int i = 0; i < 1725; i++)
      {
        LogHost.Default.Info("Debug Message to fill the log file.");
      }
    }


    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// CallerMemberName fills in the calling property's name, so each setter raises PropertyChanged
    /// for itself.
    /// </summary>
    protected void RaisePropertyChanged([CallerMemberName]string propertyName = "")
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public string AppVersion { get; private set; }

    public string DeviceId { get; private set; }

    public List<ApiItemViewModel> ApiConfigurations { get; private set; }

    public string BackEndTitle
    {
      get => _backEndTitle; set
      {
        // Raises the event on every assignment, even when the value is unchanged.
        _backEndTitle = value;
        RaisePropertyChanged();
      }
    }

    public bool IsSelectBackendEnabled
    {
      get => _isSelectBackendEnabled;
      set
      {
        _isSelectBackendEnabled = value;
        RaisePropertyChanged();
      }
    }

    public bool IsBackEndUrlEntryEnabled
    {
      get => _isBackEndUrlEntryEnabled;
      set
      {
        _isBackEndUrlEntryEnabled = value;
        RaisePropertyChanged();
      }
    }

    public bool HasCaseNumber
    {
      get => _hasCaseNumber; set
      {
        _hasCaseNumber = value;
        RaisePropertyChanged();
      }
    }

    public string CaseNumber
    {
      get => _caseNumber;
      set
      {
        _caseNumber = value;
        RaisePropertyChanged();
      }
    }

    public string SupportCode
    {
      get => _supportCode; set
      {
        _supportCode = value;
        RaisePropertyChanged();
      }
    }

    public string BackendUrl
    {
      get => _appSettings.BaseApiUrl;
      set
      {
        //api has been changed, it will update in settings
        _appSettings.BaseApiUrl = value;
        RaisePropertyChanged();
      }
    }

    public ICommand SupportCodePressedCommand { get; set; }

    public ICommand BackendItemSelectedCommand { get; set; }
  }

  public class ApiItemViewModel : ApiConfiguration, INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;

    protected void RaisePropertyChanged([CallerMemberName]string propertyName = "")
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    bool _isSelected;
    public bool IsSelected
    {
      get => _isSelected;
      set
      {
        _isSelected = value;
        RaisePropertyChanged();
      }
    }

    public ApiItemViewModel(ApiConfiguration cfg)
    {
      Title = cfg.Title;
      Url = cfg.Url;
      IsSelected = false;
    }

    /// <summary>
    /// Used for the trailing Custom entry; IsSelected keeps its default of false.
    /// </summary>
    public ApiItemViewModel(string title, string url)
    {
      Title = title;
      Url = url;
    }

  }
}
