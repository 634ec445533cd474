/*
 * Holds the single SRDebugger options container for the app and registers it with the debugger's
 * InternalOptionsRegistry once the first scene has loaded. The static _current field is the shared
 * instance, so OptionsContainer is null until OnStartup has run. The VeldeVo-category methods and
 * the *SimulateUi methods switch mode through VeldeVoCallback.Instance, and SaveProject asks the
 * user for a file name before serializing the bridge. Every Raise* method sends the same pair of
 * notifications for a property name: SettingChanged first, then the INotifyPropertyChanged event.
 */
using System;
using System.ComponentModel;

using PropertyChangedEventHandler = System.ComponentModel.PropertyChangedEventHandler;
using UnityEngine;
using SRDebugger.Internal;
using SRF.Service;
using WelmeTor.UnityApp.Simulation;

// Do not delete, debugger will not show options if deleted
[UnityEngine.Scripting.Preserve]
public class SROptions : INotifyPropertyChanged
{
    /// <summary>
    /// Set only by OnStartup; each run replaces the previous instance.
    /// </summary>
    private static SROptions _current;

    /// <summary>
    /// Returns null if read before the AfterSceneLoad startup hook has run.
    /// </summary>
    public static SROptions OptionsContainer
    {
        get
        {
            return _current;
        }
    }

    /// <summary>
    /// Handlers receive this instance and the property name, as the Raise* methods invoke it.
    /// </summary>
    public event StatusChangedHandler SettingChanged;

    /// <summary>
    /// Private backing event for the explicit interface event below, so PropertyChanged subscribers
    /// are reachable only through an INotifyPropertyChanged reference.
    /// </summary>
    private event PropertyChangedEventHandler InterfacePropertyChanged;

    event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
    {
        add
        {
            InterfacePropertyChanged += value;
        }
        remove
        {
            InterfacePropertyChanged -= value;
        }
    }

    // Called when options instance is first constructed, usually at start of game
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
    public static void OnStartup()
    {
        // The instance must exist before registration, because the registry is handed the value of
        // OptionsContainer, which would otherwise be null.
        _current = new SROptions();

        // Register the options instance
        SRServiceManager.GetService<InternalOptionsRegistry>().AddOptionContainer(OptionsContainer);
    }

    [Category("VeldeVo")]
    public void DisabeVeldeVoMode()
    {
        // Passes false, the same as DisableSimulateUi and the other turn-off methods below.
        VeldeVoCallback.Instance.SetVeldeVoMode(false);
    }

    [Category("VeldeVo")]
    public void EnableVeldeVoMode()
    {
        VeldeVoCallback.Instance.SetVeldeVoMode(true);
    }

    [Category("VeldeVo")]
    public void SaveProject()
    {
        var filePath = BuildProjectFileName();
        // A null, empty or whitespace-only answer counts as a cancelled prompt, so nothing is
        // written.
        if (string.IsNullOrWhiteSpace(filePath)) {
            return;
        }
        // Writes the bridge's state to the exact path the user confirmed.
        VeldeVoCallback.Instance.bridgeVeldeVo.SerializeTo(filePath);
    }

    public string BuildProjectFileName() {
        // The default name joins the current short date and short time with an underscore, then
        // turns every ':' and '/' into '_'. Other separators produced by the current culture, such
        // as spaces or dots, stay as they are.
        return MapRequests.GetTextResponseAlt(LocalizationExtensions.Localize("Save Project", null), "", (DateTime.Now.ToShortDateString() + "_" + DateTime.Now.ToShortTimeString()).Replace(":", "_").Replace("/", "_"), new TaggedText[] { new TaggedText("VRC", new string[] { "vrc" }) });
    }

    /// <summary>
    /// With no subscribers this does nothing. If a SettingChanged handler throws, the
    /// PropertyChanged handlers are not reached because they run second.
    /// </summary>
    public void RaiseStatusChanged(string propertyName)
    {
        if (SettingChanged != null)
        {
            SettingChanged(this, propertyName);
        }
        if (InterfacePropertyChanged != null)
        {
            InterfacePropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Same two-event notification as RaiseStatusChanged. Listeners can tell which Raise* method
    /// was called only from the propertyName they receive.
    /// </summary>
    public void RaiseOptionChanged(string propertyName)
    {
        if (SettingChanged != null)
        {
            SettingChanged(this, propertyName);
        }
        if (InterfacePropertyChanged != null)
        {
            InterfacePropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public void RaiseSimulateChanged(string propertyName)
    {
        if (SettingChanged != null)
        {
            SettingChanged(this, propertyName);
        }
        if (InterfacePropertyChanged != null)
        {
            InterfacePropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public void RaiseDisplayChanged(string propertyName)
    {
        if (SettingChanged != null)
        {
            SettingChanged(this, propertyName);
        }
        if (InterfacePropertyChanged != null)
        {
            InterfacePropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public void RaiseModeChanged(string propertyName)
    {
        if (SettingChanged != null)
        {
            SettingChanged(this, propertyName);
        }
        if (InterfacePropertyChanged != null)
        {
            InterfacePropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public void RaiseLayerChanged(string propertyName)
    {
        if (SettingChanged != null)
        {
            SettingChanged(this, propertyName);
        }
        if (InterfacePropertyChanged != null)
        {
            InterfacePropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public void RaiseCameraChanged(string propertyName)
    {
        if (SettingChanged != null)
        {
            SettingChanged(this, propertyName);
        }
        if (InterfacePropertyChanged != null)
        {
            InterfacePropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public void RaiseMapChanged(string propertyName)
    {
        if (SettingChanged != null)
        {
            SettingChanged(this, propertyName);
        }
        if (InterfacePropertyChanged != null)
        {
            InterfacePropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public void RaiseTileChanged(string propertyName)
    {
        if (SettingChanged != null)
        {
            SettingChanged(this, propertyName);
        }
        if (InterfacePropertyChanged != null)
        {
            InterfacePropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public void RaiseSearchChanged(string propertyName)
    {
        if (SettingChanged != null)
        {
            SettingChanged(this, propertyName);
        }
        if (InterfacePropertyChanged != null)
        {
            InterfacePropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public void RaiseRouteChanged(string propertyName)
    {
        if (SettingChanged != null)
        {
            SettingChanged(this, propertyName);
        }
        if (InterfacePropertyChanged != null)
        {
            InterfacePropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// ShowSimulateUi and EnableSimulateUi both pass true, while the four methods after them pass
    /// false. All six only toggle the VeldeVo mode.
    /// </summary>
    public void ShowSimulateUi()
    {
        VeldeVoCallback.Instance.SetVeldeVoMode(true);
    }

    public void EnableSimulateUi()
    {
        VeldeVoCallback.Instance.SetVeldeVoMode(true);
    }

    public void DisableSimulateUi()
    {
        VeldeVoCallback.Instance.SetVeldeVoMode(false);
    }

    public void HideSimulateUi()
    {
        VeldeVoCallback.Instance.SetVeldeVoMode(false);
    }

    public void TurnOffSimulateUi()
    {
        VeldeVoCallback.Instance.SetVeldeVoMode(false);
    }

    public void SuspendSimulateUi()
    {
        VeldeVoCallback.Instance.SetVeldeVoMode(false);
    }

    public void MNPCKEELPFI_Placeholder_Removed()
    {
    }
}
