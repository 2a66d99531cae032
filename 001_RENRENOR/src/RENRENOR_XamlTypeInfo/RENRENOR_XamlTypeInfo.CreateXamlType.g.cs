#pragma warning disable 436
namespace RENRENOR.RENRENOR_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {
private Microsoft.UI.Xaml.Markup.IXamlType CreateXamlType(int typeIndex)
{
    XamlSystemBaseType xamlType = null;
    XamlUserType userType;
    string typeName = _typeNameTable[typeIndex];
    System.Type type = _typeTable[typeIndex];

    switch (typeIndex)
    {
        
            case 0:// Microsoft.UI.Xaml.Controls.XamlControlsResources
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.ResourceDictionary"));
                userType.Activator = Activate_0_XamlControlsResources;
                userType.StaticInitializer = StaticInitializer_0_XamlControlsResources;
                userType.DictionaryAdd = MapAdd_0_XamlControlsResources;
                userType.AddMemberName("UseCompactResources");
                xamlType = userType;
                break;
            
            
            case 1:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            
            
            case 2:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            
            
            case 3:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            
            case 4:// RENRENOR.Infrastructure.BoolToStatusBrushConverter
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                userType.Activator = Activate_4_BoolToStatusBrushConverter;
                userType.StaticInitializer = StaticInitializer_4_BoolToStatusBrushConverter;
                userType.SetIsLocalType();
                xamlType = userType;
                break;
            
            
            case 5:// RENRENOR.Infrastructure.BoolToStatusForegroundConverter
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                userType.Activator = Activate_5_BoolToStatusForegroundConverter;
                userType.StaticInitializer = StaticInitializer_5_BoolToStatusForegroundConverter;
                userType.SetIsLocalType();
                xamlType = userType;
                break;
            
            case 6:// RENRENOR.Infrastructure.BoolToVisibilityConverter
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                userType.Activator = Activate_6_BoolToVisibilityConverter;
                userType.StaticInitializer = StaticInitializer_6_BoolToVisibilityConverter;
                userType.SetIsLocalType();
                xamlType = userType;
                break;
            
            case 7:// RENRENOR.Infrastructure.InverseBoolToVisibilityConverter
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                userType.Activator = Activate_7_InverseBoolToVisibilityConverter;
                userType.StaticInitializer = StaticInitializer_7_InverseBoolToVisibilityConverter;
                userType.SetIsLocalType();
                xamlType = userType;
                break;
            
            case 8:// RENRENOR.Infrastructure.BoolToConnectedBrushConverter
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                userType.Activator = Activate_8_BoolToConnectedBrushConverter;
                userType.StaticInitializer = StaticInitializer_8_BoolToConnectedBrushConverter;
                userType.SetIsLocalType();
                xamlType = userType;
                break;
            
            case 9:// RENRENOR.Infrastructure.BoolToHorizontalAlignmentConverter
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                userType.Activator = Activate_9_BoolToHorizontalAlignmentConverter;
                userType.StaticInitializer = StaticInitializer_9_BoolToHorizontalAlignmentConverter;
                userType.SetIsLocalType();
                xamlType = userType;
                break;
            
            case 10:// RENRENOR.Infrastructure.ChatBubbleBrushConverter
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                userType.Activator = Activate_10_ChatBubbleBrushConverter;
                userType.StaticInitializer = StaticInitializer_10_ChatBubbleBrushConverter;
                userType.SetIsLocalType();
                xamlType = userType;
                break;
            
            case 11:// RENRENOR.Infrastructure.OpfvFieldBrushConverter
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                userType.Activator = Activate_11_OpfvFieldBrushConverter;
                userType.StaticInitializer = StaticInitializer_11_OpfvFieldBrushConverter;
                userType.SetIsLocalType();
                xamlType = userType;
                break;
            
            case 12:// RENRENOR.Infrastructure.OpfvTabBackgroundConverter
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                userType.Activator = Activate_12_OpfvTabBackgroundConverter;
                userType.StaticInitializer = StaticInitializer_12_OpfvTabBackgroundConverter;
                userType.SetIsLocalType();
                xamlType = userType;
                break;
            
            case 13:// RENRENOR.Infrastructure.OpfvTabForegroundConverter
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                userType.Activator = Activate_13_OpfvTabForegroundConverter;
                userType.StaticInitializer = StaticInitializer_13_OpfvTabForegroundConverter;
                userType.SetIsLocalType();
                xamlType = userType;
                break;
            
            
            case 14:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            
            case 15:// Microsoft.UI.Xaml.Controls.NavigationView
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentControl"));
                userType.Activator = Activate_15_NavigationView;
                userType.StaticInitializer = StaticInitializer_15_NavigationView;
                userType.AddMemberName("PaneDisplayMode");
                userType.AddMemberName("IsBackButtonVisible");
                userType.AddMemberName("IsSettingsVisible");
                userType.AddMemberName("IsPaneOpen");
                userType.AddMemberName("OpenPaneLength");
                userType.AddMemberName("CompactPaneLength");
                userType.AddMemberName("PaneHeader");
                userType.AddMemberName("MenuItems");
                userType.AddMemberName("AlwaysShowHeader");
                userType.AddMemberName("AutoSuggestBox");
                userType.AddMemberName("CompactModeThresholdWidth");
                userType.AddMemberName("ContentOverlay");
                userType.AddMemberName("DisplayMode");
                userType.AddMemberName("ExpandedModeThresholdWidth");
                userType.AddMemberName("FooterMenuItems");
                userType.AddMemberName("FooterMenuItemsSource");
                userType.AddMemberName("Header");
                userType.AddMemberName("HeaderTemplate");
                userType.AddMemberName("IsBackEnabled");
                userType.AddMemberName("IsPaneToggleButtonVisible");
                userType.AddMemberName("IsPaneVisible");
                userType.AddMemberName("IsTitleBarAutoPaddingEnabled");
                userType.AddMemberName("MenuItemContainerStyle");
                userType.AddMemberName("MenuItemContainerStyleSelector");
                userType.AddMemberName("MenuItemTemplate");
                userType.AddMemberName("MenuItemTemplateSelector");
                userType.AddMemberName("MenuItemsSource");
                userType.AddMemberName("OverflowLabelMode");
                userType.AddMemberName("PaneCustomContent");
                userType.AddMemberName("PaneFooter");
                userType.AddMemberName("PaneTitle");
                userType.AddMemberName("PaneToggleButtonStyle");
                userType.AddMemberName("SelectedItem");
                userType.AddMemberName("SelectionFollowsFocus");
                userType.AddMemberName("SettingsItem");
                userType.AddMemberName("ShoulderNavigationEnabled");
                userType.AddMemberName("TemplateSettings");
                xamlType = userType;
                break;
            
            case 16:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            
            case 17:// Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                userType.StaticInitializer = StaticInitializer_17_NavigationViewPaneDisplayMode;
                userType.AddEnumValue("Auto", Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.Auto);
                userType.AddEnumValue("Left", Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.Left);
                userType.AddEnumValue("Top", Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.Top);
                userType.AddEnumValue("LeftCompact", Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.LeftCompact);
                userType.AddEnumValue("LeftMinimal", Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.LeftMinimal);
                xamlType = userType;
                break;
            
            case 18:// System.Enum
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType"));
                userType.StaticInitializer = StaticInitializer_18_Enum;
                xamlType = userType;
                break;
            
            case 19:// System.ValueType
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                userType.StaticInitializer = StaticInitializer_19_ValueType;
                xamlType = userType;
                break;
            
            case 20:// Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                userType.StaticInitializer = StaticInitializer_20_NavigationViewBackButtonVisible;
                userType.AddEnumValue("Collapsed", Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible.Collapsed);
                userType.AddEnumValue("Visible", Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible.Visible);
                userType.AddEnumValue("Auto", Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible.Auto);
                xamlType = userType;
                break;
            
            
            case 21:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            
            
            case 22:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            
            case 23:// System.Collections.Generic.IList`1
                userType = new XamlUserType(this, typeName, type, null);
                userType.StaticInitializer = StaticInitializer_23_IList;
                userType.CollectionAdd = VectorAdd_23_IList;
                userType.SetIsReturnTypeStub();
                xamlType = userType;
                break;
            
            
            case 24:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            
            case 25:// Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                userType.StaticInitializer = StaticInitializer_25_NavigationViewDisplayMode;
                userType.AddEnumValue("Minimal", Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode.Minimal);
                userType.AddEnumValue("Compact", Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode.Compact);
                userType.AddEnumValue("Expanded", Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode.Expanded);
                xamlType = userType;
                break;
            
            
            case 26:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            
            
            case 27:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            
            
            case 28:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            
            
            case 29:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            
            case 30:// Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                userType.StaticInitializer = StaticInitializer_30_NavigationViewOverflowLabelMode;
                userType.AddEnumValue("MoreLabel", Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode.MoreLabel);
                userType.AddEnumValue("NoLabel", Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode.NoLabel);
                xamlType = userType;
                break;
            
            
            case 31:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            
            case 32:// Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                userType.StaticInitializer = StaticInitializer_32_NavigationViewSelectionFollowsFocus;
                userType.AddEnumValue("Disabled", Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus.Disabled);
                userType.AddEnumValue("Enabled", Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus.Enabled);
                xamlType = userType;
                break;
            
            case 33:// Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                userType.StaticInitializer = StaticInitializer_33_NavigationViewShoulderNavigationEnabled;
                userType.AddEnumValue("WhenSelectionFollowsFocus", Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled.WhenSelectionFollowsFocus);
                userType.AddEnumValue("Always", Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled.Always);
                userType.AddEnumValue("Never", Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled.Never);
                xamlType = userType;
                break;
            
            case 34:// Microsoft.UI.Xaml.Controls.NavigationViewTemplateSettings
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                userType.StaticInitializer = StaticInitializer_34_NavigationViewTemplateSettings;
                userType.SetIsReturnTypeStub();
                xamlType = userType;
                break;
            
            
            case 35:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            
            case 36:// Microsoft.UI.Xaml.Controls.NavigationViewItem
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItemBase"));
                userType.Activator = Activate_36_NavigationViewItem;
                userType.StaticInitializer = StaticInitializer_36_NavigationViewItem;
                userType.AddMemberName("Icon");
                userType.AddMemberName("InfoBadge");
                userType.AddMemberName("CompactPaneLength");
                userType.AddMemberName("HasUnrealizedChildren");
                userType.AddMemberName("IsChildSelected");
                userType.AddMemberName("IsExpanded");
                userType.AddMemberName("MenuItems");
                userType.AddMemberName("MenuItemsSource");
                userType.AddMemberName("SelectsOnInvoked");
                xamlType = userType;
                break;
            
            case 37:// Microsoft.UI.Xaml.Controls.NavigationViewItemBase
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentControl"));
                userType.StaticInitializer = StaticInitializer_37_NavigationViewItemBase;
                userType.AddMemberName("IsSelected");
                xamlType = userType;
                break;
            
            
            case 38:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            
            case 39:// Microsoft.UI.Xaml.Controls.InfoBadge
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                userType.Activator = Activate_39_InfoBadge;
                userType.StaticInitializer = StaticInitializer_39_InfoBadge;
                userType.AddMemberName("Value");
                userType.AddMemberName("IconSource");
                userType.AddMemberName("TemplateSettings");
                xamlType = userType;
                break;
            
            
            case 40:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            
            case 41:// Microsoft.UI.Xaml.Controls.NavigationViewItemSeparator
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItemBase"));
                userType.Activator = Activate_41_NavigationViewItemSeparator;
                userType.StaticInitializer = StaticInitializer_41_NavigationViewItemSeparator;
                xamlType = userType;
                break;
            
            
            case 42:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            
            
            case 43:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            
            case 44:// Microsoft.UI.Xaml.Controls.InfoBadgeTemplateSettings
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                userType.StaticInitializer = StaticInitializer_44_InfoBadgeTemplateSettings;
                userType.SetIsReturnTypeStub();
                xamlType = userType;
                break;
            
            case 45:// Microsoft.UI.Xaml.Controls.InfoBar
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                userType.Activator = Activate_45_InfoBar;
                userType.StaticInitializer = StaticInitializer_45_InfoBar;
                userType.SetContentPropertyName("Microsoft.UI.Xaml.Controls.InfoBar.Content");
                userType.AddMemberName("Content");
                userType.AddMemberName("IsOpen");
                userType.AddMemberName("IsClosable");
                userType.AddMemberName("Severity");
                userType.AddMemberName("Title");
                userType.AddMemberName("Message");
                userType.AddMemberName("ActionButton");
                userType.AddMemberName("CloseButtonCommand");
                userType.AddMemberName("CloseButtonCommandParameter");
                userType.AddMemberName("CloseButtonStyle");
                userType.AddMemberName("ContentTemplate");
                userType.AddMemberName("IconSource");
                userType.AddMemberName("IsIconVisible");
                userType.AddMemberName("TemplateSettings");
                xamlType = userType;
                break;
            
            case 46:// Microsoft.UI.Xaml.Controls.InfoBarSeverity
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                userType.StaticInitializer = StaticInitializer_46_InfoBarSeverity;
                userType.AddEnumValue("Informational", Microsoft.UI.Xaml.Controls.InfoBarSeverity.Informational);
                userType.AddEnumValue("Success", Microsoft.UI.Xaml.Controls.InfoBarSeverity.Success);
                userType.AddEnumValue("Warning", Microsoft.UI.Xaml.Controls.InfoBarSeverity.Warning);
                userType.AddEnumValue("Error", Microsoft.UI.Xaml.Controls.InfoBarSeverity.Error);
                xamlType = userType;
                break;
            
            
            case 47:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            
            case 48:// System.Windows.Input.ICommand
                userType = new XamlUserType(this, typeName, type, null);
                userType.StaticInitializer = StaticInitializer_48_ICommand;
                userType.SetIsReturnTypeStub();
                xamlType = userType;
                break;
            
            case 49:// Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                userType.StaticInitializer = StaticInitializer_49_InfoBarTemplateSettings;
                userType.SetIsReturnTypeStub();
                xamlType = userType;
                break;
            
            case 50:// Microsoft.UI.Xaml.Controls.ProgressBar
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Primitives.RangeBase"));
                userType.Activator = Activate_50_ProgressBar;
                userType.StaticInitializer = StaticInitializer_50_ProgressBar;
                userType.AddMemberName("IsIndeterminate");
                userType.AddMemberName("ShowError");
                userType.AddMemberName("ShowPaused");
                userType.AddMemberName("TemplateSettings");
                xamlType = userType;
                break;
            
            
            case 51:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            
            case 52:// Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                userType.StaticInitializer = StaticInitializer_52_ProgressBarTemplateSettings;
                userType.SetIsReturnTypeStub();
                xamlType = userType;
                break;
            
            case 53:// Microsoft.UI.Xaml.Controls.TabView
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                userType.Activator = Activate_53_TabView;
                userType.StaticInitializer = StaticInitializer_53_TabView;
                userType.SetContentPropertyName("Microsoft.UI.Xaml.Controls.TabView.TabItems");
                userType.AddMemberName("TabItems");
                userType.AddMemberName("IsAddTabButtonVisible");
                userType.AddMemberName("TabWidthMode");
                userType.AddMemberName("AddTabButtonCommand");
                userType.AddMemberName("AddTabButtonCommandParameter");
                userType.AddMemberName("AllowDropTabs");
                userType.AddMemberName("CanDragTabs");
                userType.AddMemberName("CanReorderTabs");
                userType.AddMemberName("CanTearOutTabs");
                userType.AddMemberName("CloseButtonOverlayMode");
                userType.AddMemberName("SelectedIndex");
                userType.AddMemberName("SelectedItem");
                userType.AddMemberName("TabItemTemplate");
                userType.AddMemberName("TabItemTemplateSelector");
                userType.AddMemberName("TabItemsSource");
                userType.AddMemberName("TabStripFooter");
                userType.AddMemberName("TabStripFooterTemplate");
                userType.AddMemberName("TabStripHeader");
                userType.AddMemberName("TabStripHeaderTemplate");
                xamlType = userType;
                break;
            
            case 54:// Microsoft.UI.Xaml.Controls.TabViewWidthMode
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                userType.StaticInitializer = StaticInitializer_54_TabViewWidthMode;
                userType.AddEnumValue("Equal", Microsoft.UI.Xaml.Controls.TabViewWidthMode.Equal);
                userType.AddEnumValue("SizeToContent", Microsoft.UI.Xaml.Controls.TabViewWidthMode.SizeToContent);
                userType.AddEnumValue("Compact", Microsoft.UI.Xaml.Controls.TabViewWidthMode.Compact);
                xamlType = userType;
                break;
            
            case 55:// Microsoft.UI.Xaml.Controls.TabViewCloseButtonOverlayMode
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                userType.StaticInitializer = StaticInitializer_55_TabViewCloseButtonOverlayMode;
                userType.AddEnumValue("Auto", Microsoft.UI.Xaml.Controls.TabViewCloseButtonOverlayMode.Auto);
                userType.AddEnumValue("OnPointerOver", Microsoft.UI.Xaml.Controls.TabViewCloseButtonOverlayMode.OnPointerOver);
                userType.AddEnumValue("Always", Microsoft.UI.Xaml.Controls.TabViewCloseButtonOverlayMode.Always);
                xamlType = userType;
                break;
            
            case 56:// Microsoft.UI.Xaml.Controls.TabViewItem
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ListViewItem"));
                userType.Activator = Activate_56_TabViewItem;
                userType.StaticInitializer = StaticInitializer_56_TabViewItem;
                userType.AddMemberName("Header");
                userType.AddMemberName("HeaderTemplate");
                userType.AddMemberName("IconSource");
                userType.AddMemberName("IsClosable");
                userType.AddMemberName("TabViewTemplateSettings");
                xamlType = userType;
                break;
            
            
            case 57:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            
            case 58:// Microsoft.UI.Xaml.Controls.TabViewItemTemplateSettings
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                userType.StaticInitializer = StaticInitializer_58_TabViewItemTemplateSettings;
                userType.SetIsReturnTypeStub();
                xamlType = userType;
                break;
            
            case 59:// Microsoft.UI.Xaml.Controls.NumberBox
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                userType.Activator = Activate_59_NumberBox;
                userType.StaticInitializer = StaticInitializer_59_NumberBox;
                userType.AddMemberName("Header");
                userType.AddMemberName("Value");
                userType.AddMemberName("Minimum");
                userType.AddMemberName("Maximum");
                userType.AddMemberName("SpinButtonPlacementMode");
                userType.AddMemberName("SmallChange");
                userType.AddMemberName("AcceptsExpression");
                userType.AddMemberName("Description");
                userType.AddMemberName("HeaderTemplate");
                userType.AddMemberName("IsWrapEnabled");
                userType.AddMemberName("LargeChange");
                userType.AddMemberName("NumberFormatter");
                userType.AddMemberName("PlaceholderText");
                userType.AddMemberName("PreventKeyboardDisplayOnProgrammaticFocus");
                userType.AddMemberName("SelectionFlyout");
                userType.AddMemberName("SelectionHighlightColor");
                userType.AddMemberName("Text");
                userType.AddMemberName("TextReadingOrder");
                userType.AddMemberName("ValidationMode");
                xamlType = userType;
                break;
            
            case 60:// Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                userType.StaticInitializer = StaticInitializer_60_NumberBoxSpinButtonPlacementMode;
                userType.AddEnumValue("Hidden", Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode.Hidden);
                userType.AddEnumValue("Compact", Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode.Compact);
                userType.AddEnumValue("Inline", Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode.Inline);
                xamlType = userType;
                break;
            
            case 61:// INumberFormatter2
                userType = new XamlUserType(this, typeName, type, null);
                userType.StaticInitializer = StaticInitializer_61_INumberFormatter2;
                userType.SetIsReturnTypeStub();
                xamlType = userType;
                break;
            
            
            case 62:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            
            
            case 63:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            
            
            case 64:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            
            case 65:// Microsoft.UI.Xaml.Controls.NumberBoxValidationMode
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                userType.StaticInitializer = StaticInitializer_65_NumberBoxValidationMode;
                userType.AddEnumValue("InvalidInputOverwritten", Microsoft.UI.Xaml.Controls.NumberBoxValidationMode.InvalidInputOverwritten);
                userType.AddEnumValue("Disabled", Microsoft.UI.Xaml.Controls.NumberBoxValidationMode.Disabled);
                xamlType = userType;
                break;
            
            case 66:// Microsoft.UI.Xaml.Controls.ProgressRing
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                userType.Activator = Activate_66_ProgressRing;
                userType.StaticInitializer = StaticInitializer_66_ProgressRing;
                userType.AddMemberName("IsActive");
                userType.AddMemberName("IsIndeterminate");
                userType.AddMemberName("Maximum");
                userType.AddMemberName("Minimum");
                userType.AddMemberName("TemplateSettings");
                userType.AddMemberName("Value");
                xamlType = userType;
                break;
            
            case 67:// Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                userType.StaticInitializer = StaticInitializer_67_ProgressRingTemplateSettings;
                userType.SetIsReturnTypeStub();
                xamlType = userType;
                break;
            
            case 68:// Microsoft.UI.Xaml.Controls.ItemsRepeater
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.FrameworkElement"));
                userType.Activator = Activate_68_ItemsRepeater;
                userType.StaticInitializer = StaticInitializer_68_ItemsRepeater;
                userType.SetContentPropertyName("Microsoft.UI.Xaml.Controls.ItemsRepeater.ItemTemplate");
                userType.AddMemberName("ItemTemplate");
                userType.AddMemberName("ItemsSource");
                userType.AddMemberName("HorizontalCacheLength");
                userType.AddMemberName("VerticalCacheLength");
                userType.AddMemberName("Layout");
                userType.AddMemberName("Background");
                userType.AddMemberName("ItemTransitionProvider");
                userType.AddMemberName("ItemsSourceView");
                xamlType = userType;
                break;
            
            
            case 69:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            
            case 70:// Microsoft.UI.Xaml.Controls.Layout
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                userType.StaticInitializer = StaticInitializer_70_Layout;
                userType.AddMemberName("IndexBasedLayoutOrientation");
                xamlType = userType;
                break;
            
            
            case 71:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            
            case 72:// Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                userType.StaticInitializer = StaticInitializer_72_ItemCollectionTransitionProvider;
                userType.SetIsReturnTypeStub();
                xamlType = userType;
                break;
            
            case 73:// Microsoft.UI.Xaml.Controls.ItemsSourceView
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                userType.StaticInitializer = StaticInitializer_73_ItemsSourceView;
                userType.SetIsReturnTypeStub();
                xamlType = userType;
                break;
            
            case 74:// Microsoft.UI.Xaml.Controls.UniformGridLayout
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.VirtualizingLayout"));
                userType.Activator = Activate_74_UniformGridLayout;
                userType.StaticInitializer = StaticInitializer_74_UniformGridLayout;
                userType.AddMemberName("Orientation");
                userType.AddMemberName("MaximumRowsOrColumns");
                userType.AddMemberName("MinItemWidth");
                userType.AddMemberName("MinItemHeight");
                userType.AddMemberName("ItemsStretch");
                userType.AddMemberName("ItemsJustification");
                userType.AddMemberName("MinRowSpacing");
                userType.AddMemberName("MinColumnSpacing");
                xamlType = userType;
                break;
            
            case 75:// Microsoft.UI.Xaml.Controls.VirtualizingLayout
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Layout"));
                userType.Activator = Activate_75_VirtualizingLayout;
                userType.StaticInitializer = StaticInitializer_75_VirtualizingLayout;
                xamlType = userType;
                break;
            
            
            case 76:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            
            case 77:// Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsStretch
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                userType.StaticInitializer = StaticInitializer_77_UniformGridLayoutItemsStretch;
                userType.AddEnumValue("None", Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsStretch.None);
                userType.AddEnumValue("Fill", Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsStretch.Fill);
                userType.AddEnumValue("Uniform", Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsStretch.Uniform);
                xamlType = userType;
                break;
            
            case 78:// Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsJustification
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                userType.StaticInitializer = StaticInitializer_78_UniformGridLayoutItemsJustification;
                userType.AddEnumValue("Start", Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsJustification.Start);
                userType.AddEnumValue("Center", Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsJustification.Center);
                userType.AddEnumValue("End", Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsJustification.End);
                userType.AddEnumValue("SpaceAround", Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsJustification.SpaceAround);
                userType.AddEnumValue("SpaceBetween", Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsJustification.SpaceBetween);
                userType.AddEnumValue("SpaceEvenly", Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsJustification.SpaceEvenly);
                xamlType = userType;
                break;
            
            case 79:// Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                userType.StaticInitializer = StaticInitializer_79_IndexBasedLayoutOrientation;
                userType.AddEnumValue("None", Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation.None);
                userType.AddEnumValue("TopToBottom", Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation.TopToBottom);
                userType.AddEnumValue("LeftToRight", Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation.LeftToRight);
                xamlType = userType;
                break;
            
            case 80:// Microsoft.UI.Xaml.Controls.MenuBar
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                userType.Activator = Activate_80_MenuBar;
                userType.StaticInitializer = StaticInitializer_80_MenuBar;
                userType.SetContentPropertyName("Microsoft.UI.Xaml.Controls.MenuBar.Items");
                userType.AddMemberName("Items");
                xamlType = userType;
                break;
            
            case 81:// System.Collections.Generic.IList`1
                userType = new XamlUserType(this, typeName, type, null);
                userType.StaticInitializer = StaticInitializer_81_IList;
                userType.CollectionAdd = VectorAdd_81_IList;
                userType.SetIsReturnTypeStub();
                xamlType = userType;
                break;
            
            case 82:// Microsoft.UI.Xaml.Controls.MenuBarItem
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                userType.Activator = Activate_82_MenuBarItem;
                userType.StaticInitializer = StaticInitializer_82_MenuBarItem;
                userType.SetContentPropertyName("Microsoft.UI.Xaml.Controls.MenuBarItem.Items");
                userType.AddMemberName("Items");
                userType.AddMemberName("Title");
                xamlType = userType;
                break;
            
            case 83:// System.Collections.Generic.IList`1
                userType = new XamlUserType(this, typeName, type, null);
                userType.StaticInitializer = StaticInitializer_83_IList;
                userType.CollectionAdd = VectorAdd_83_IList;
                userType.SetIsReturnTypeStub();
                xamlType = userType;
                break;
            
            
            case 84:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            
            case 85:// RENRENOR.MainWindow
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                userType.Activator = Activate_85_MainWindow;
                userType.StaticInitializer = StaticInitializer_85_MainWindow;
                userType.AddMemberName("ViewModel");
                userType.SetIsLocalType();
                xamlType = userType;
                break;
            
            
            case 86:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            
            case 87:// RENRENOR.MainViewModel
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                userType.StaticInitializer = StaticInitializer_87_MainViewModel;
                userType.SetIsReturnTypeStub();
                userType.SetIsLocalType();
                xamlType = userType;
                break;
            
            case 88:// Microsoft.UI.Xaml.Controls.TreeViewNode
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                userType.Activator = Activate_88_TreeViewNode;
                userType.StaticInitializer = StaticInitializer_88_TreeViewNode;
                userType.AddMemberName("Children");
                userType.AddMemberName("Content");
                userType.AddMemberName("Depth");
                userType.AddMemberName("HasChildren");
                userType.AddMemberName("HasUnrealizedChildren");
                userType.AddMemberName("IsExpanded");
                userType.AddMemberName("Parent");
                userType.SetIsBindable();
                xamlType = userType;
                break;
            
            case 89:
                userType = new XamlUserType(this, typeName, type, null);
                userType.StaticInitializer = StaticInitializer_89_IList;
                userType.CollectionAdd = VectorAdd_89_IList;
                userType.SetIsReturnTypeStub();
                xamlType = userType;
                break;

            case 90:// RENRENOR.Infrastructure.DateTimeToDateTimeOffsetConverter
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                userType.Activator = Activate_90_DateTimeToDateTimeOffsetConverter;
                userType.StaticInitializer = StaticInitializer_90_DateTimeToDateTimeOffsetConverter;
                userType.SetIsLocalType();
                xamlType = userType;
                break;
        }
        return xamlType;
    }
}
}

#pragma warning restore 436
