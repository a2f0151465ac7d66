/*
 * Builds a settings tree of two groups holding three boolean switches, each bound to an ISettings
 * property through a getter and setter lambda. Toggling an item writes through its setter. Each
 * item also listens to settings.PropertyChanged, so a change made elsewhere is reflected back into
 * the item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Ellavan.ALE;
using Ellavan.ALE.ViewModels.Common;
using Ellavan.ALE.Infrastructure.API.Application;

internal sealed class SettingsViewModel : ViewModelBase
{
    private readonly ObservableCollection<SettingGroup> nodes;


    public SettingsViewModel(
        ISettings settings
        ) 
    {
        // The groups are built once from the given settings and are never rebuilt, so items stay
        // tied to that settings instance.
        nodes = new ObservableCollection<SettingGroup>( GetNodes(settings) ) { };
    }

    public ObservableCollection<SettingGroup> SettingGroups
    {
        get { return nodes; }
    }

    private static List<SettingGroup> GetNodes(ISettings settings)
    {
        var nodes = new List<SettingGroup>();
        var generalSettingsGroup = new SettingGroup(Localization.ExaminingGroupSettings);
        {
            // The second argument must be the exact name that settings raises in PropertyChanged,
            // or the item will not refresh when the value changes elsewhere.
            generalSettingsGroup.Nodes.Add(new BooleanSettingItem(Localization.SkipIPAddresses, nameof(settings.SkipUnknownIPs),   ()=> settings.SkipUnknownIPs,   (b)=> settings.SkipUnknownIPs = b,settings));
            generalSettingsGroup.Nodes.Add(new BooleanSettingItem(Localization.ExamineAllDCs,   nameof(settings.ScanAllDCs),         ()=> settings.ScanAllDCs,       (b)=> settings.ScanAllDCs = b,      settings));
            nodes.Add(generalSettingsGroup);
        }
        var usageStatSettingsGroup = new SettingGroup(Localization.UsageStatiscticsSettingsGroup);
        {
            usageStatSettingsGroup.Nodes.Add(new BooleanSettingItem(Localization.UsageStatSettingsItem, nameof(settings.UsageStatistics), () => settings.UsageStatistics, (b) => settings.UsageStatistics = b, settings));
            nodes.Add(usageStatSettingsGroup);
        }

        return nodes;


    }



}


internal sealed class BooleanSettingItem : ResultNode 
{
    private readonly Action<bool> setter;

    private readonly ISettings settings;
    
    private readonly string propertyName;

    private readonly Func<bool> getter;

    private bool isSelected;

    internal BooleanSettingItem(string title, string propertyName, Func<bool> getter, Action<bool> setter, ISettings settings) : base (title)
    {
        this.propertyName = propertyName;
        this.getter = getter;
        // The initial state comes from the getter, so the switch starts out matching the stored
        // setting.
        this.isSelected = getter();
        this.setter = setter;
        this.settings = settings;
        // The handler keeps this item reachable for as long as the settings object is, since it is
        // never detached.
        this.settings.PropertyChanged += (s,e)=> 
        {
            if (e.PropertyName == this.propertyName)
            {
                // The backing field is updated directly rather than through IsSelected, so an
                // outside change is not written back to settings by the setter.
                isSelected = this.getter();
                RaisePropertyChanged(nameof(IsSelected));
            }
        };
    }

    
    public bool IsSelected
    {
        get { return isSelected; }
        // The lambda that writes the value to settings is passed to SetProperty together with the
        // field and property name.
        set { SetProperty(ref isSelected, value, () => this.setter(value), nameof(IsSelected)); }
    }
}
