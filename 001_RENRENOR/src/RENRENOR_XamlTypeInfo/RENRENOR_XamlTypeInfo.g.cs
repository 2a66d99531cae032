#pragma warning disable 1591

namespace RENRENOR.RENRENOR_XamlTypeInfo
{
    using global::System;
    using global::Microsoft.UI.Xaml;
    using global::Microsoft.UI.Xaml.Controls;
    using global::Microsoft.UI.Xaml.Data;
    using global::Microsoft.UI.Xaml.Input;
    using global::Microsoft.UI.Xaml.Interop;
    using global::Microsoft.UI.Xaml.Media;
    using global::Microsoft.UI.Xaml.Media.Animation;
    using global::Microsoft.UI.Xaml.Shapes;
    using global::Windows.UI.Text;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2607")]
    internal partial class XamlTypeInfoProvider
    {
        private global::System.Collections.Generic.List<global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider> _otherProviders;
        
        /// <summary>
        /// Implementation of Providers for all assemblies/providers.
        /// </summary>
        public global::Microsoft.UI.Xaml.Markup.IXamlType GetXamlTypeByType(global::System.Type type)
        {
            global::Microsoft.UI.Xaml.Markup.IXamlType instance = null;
            lock(_xamlTypeCacheByType)
            {   
                if(_xamlTypeCacheByType.TryGetValue(type, out instance))
                {
                    return instance;
                }          
                int typeIndex = LookupTypeIndexByType(type);
                if(typeIndex != -1)
                {
                    instance = CreateXamlType(typeIndex);
                }
                XamlUserType userTypeInstance = instance as XamlUserType;
                if (instance == null || (userTypeInstance != null && userTypeInstance.IsReturnTypeStub && userTypeInstance.IsLocalType == false))
                {
                    global::Microsoft.UI.Xaml.Markup.IXamlType otherInstance = CheckOtherMetadataProvidersForType(type);
                    if (otherInstance != null)
                    {
                        if (otherInstance.IsConstructible || instance == null)
                        {
                            instance = otherInstance;
                        }
                    }
                }
                
                if (instance != null)
                {
                    _xamlTypeCacheByName.Add(instance.FullName, instance);
                    _xamlTypeCacheByType.Add(instance.UnderlyingType, instance);
                }
            }
            return instance;
        }
        public global::Microsoft.UI.Xaml.Markup.IXamlType GetXamlTypeByName(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
                return null;
            global::Microsoft.UI.Xaml.Markup.IXamlType instance = null;
            lock(_xamlTypeCacheByType)
            {
                if(_xamlTypeCacheByName.TryGetValue(typeName, out instance))
                {
                    return instance;
                }
                int typeIndex = LookupTypeIndexByName(typeName);
                if(typeIndex != -1)
                {
                    instance = CreateXamlType(typeIndex);
                }
                XamlUserType userTypeInstance = instance as XamlUserType;
                if (instance == null || (userTypeInstance != null && userTypeInstance.IsReturnTypeStub && userTypeInstance.IsLocalType == false))
                {
                    global::Microsoft.UI.Xaml.Markup.IXamlType otherInstance = CheckOtherMetadataProvidersForName(typeName);
                    if (otherInstance != null)
                    {
                        if (otherInstance.IsConstructible || instance == null)
                        {
                            instance = otherInstance;
                        }
                    }
                }
                
                if (instance != null)
                {
                    _xamlTypeCacheByName.Add(instance.FullName, instance);
                    _xamlTypeCacheByType.Add(instance.UnderlyingType, instance);
                }
            }
            return instance;
        }

        public global::Microsoft.UI.Xaml.Markup.IXamlMember GetMemberByLongName(string longMemberName)
        {
            if (string.IsNullOrEmpty(longMemberName))
                return null;
            global::Microsoft.UI.Xaml.Markup.IXamlMember xamlMember = null;
            lock(_xamlMembers)
            {    
                if(_xamlMembers.TryGetValue(longMemberName, out xamlMember))
                {
                    return xamlMember;
                }
                xamlMember = CreateXamlMember(longMemberName);
                if (xamlMember != null)
                {
                    _xamlMembers.Add(longMemberName, xamlMember);
                }
            }
            return xamlMember;
        }

        private int LookupTypeIndexByName(string typeName)
        {
            if (_typeNameTable == null)
            {
                InitTypeTables();
            }
            for (int i=0; i<_typeNameTable.Length; i++)
            {
                if(0 == string.CompareOrdinal(_typeNameTable[i], typeName))
                {
                    return i;
                }
            }
            return -1;
        }

        private int LookupTypeIndexByType(global::System.Type type)
        {
            if (_typeTable == null)
            {
                InitTypeTables();
            }
            for (int i = 0; i < _typeTable.Length; i++)
            {
                if(type == _typeTable[i])
                {
                    return i;
                }
            }
            return -1;
        }

        private void InitTypeTables()
        {
            _typeNameTable = new string[91];
            _typeNameTable[0] = "Microsoft.UI.Xaml.Controls.XamlControlsResources";
            _typeNameTable[1] = "Microsoft.UI.Xaml.ResourceDictionary";
            _typeNameTable[2] = "Object";
            _typeNameTable[3] = "Boolean";
            _typeNameTable[4] = "RENRENOR.Infrastructure.BoolToStatusBrushConverter";
            _typeNameTable[5] = "RENRENOR.Infrastructure.BoolToStatusForegroundConverter";
            _typeNameTable[6] = "RENRENOR.Infrastructure.BoolToVisibilityConverter";
            _typeNameTable[7] = "RENRENOR.Infrastructure.InverseBoolToVisibilityConverter";
            _typeNameTable[8] = "RENRENOR.Infrastructure.BoolToConnectedBrushConverter";
            _typeNameTable[9] = "RENRENOR.Infrastructure.BoolToHorizontalAlignmentConverter";
            _typeNameTable[10] = "RENRENOR.Infrastructure.ChatBubbleBrushConverter";
            _typeNameTable[11] = "RENRENOR.Infrastructure.OpfvFieldBrushConverter";
            _typeNameTable[12] = "RENRENOR.Infrastructure.OpfvTabBackgroundConverter";
            _typeNameTable[13] = "RENRENOR.Infrastructure.OpfvTabForegroundConverter";
            _typeNameTable[14] = "Microsoft.UI.Xaml.Controls.TextBox";
            _typeNameTable[15] = "Microsoft.UI.Xaml.Controls.NavigationView";
            _typeNameTable[16] = "Microsoft.UI.Xaml.Controls.ContentControl";
            _typeNameTable[17] = "Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode";
            _typeNameTable[18] = "System.Enum";
            _typeNameTable[19] = "System.ValueType";
            _typeNameTable[20] = "Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible";
            _typeNameTable[21] = "Double";
            _typeNameTable[22] = "Microsoft.UI.Xaml.UIElement";
            _typeNameTable[23] = "System.Collections.Generic.IList`1<Object>";
            _typeNameTable[24] = "Microsoft.UI.Xaml.Controls.AutoSuggestBox";
            _typeNameTable[25] = "Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode";
            _typeNameTable[26] = "Microsoft.UI.Xaml.DataTemplate";
            _typeNameTable[27] = "Microsoft.UI.Xaml.Style";
            _typeNameTable[28] = "Microsoft.UI.Xaml.Controls.StyleSelector";
            _typeNameTable[29] = "Microsoft.UI.Xaml.Controls.DataTemplateSelector";
            _typeNameTable[30] = "Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode";
            _typeNameTable[31] = "String";
            _typeNameTable[32] = "Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus";
            _typeNameTable[33] = "Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled";
            _typeNameTable[34] = "Microsoft.UI.Xaml.Controls.NavigationViewTemplateSettings";
            _typeNameTable[35] = "Microsoft.UI.Xaml.DependencyObject";
            _typeNameTable[36] = "Microsoft.UI.Xaml.Controls.NavigationViewItem";
            _typeNameTable[37] = "Microsoft.UI.Xaml.Controls.NavigationViewItemBase";
            _typeNameTable[38] = "Microsoft.UI.Xaml.Controls.IconElement";
            _typeNameTable[39] = "Microsoft.UI.Xaml.Controls.InfoBadge";
            _typeNameTable[40] = "Microsoft.UI.Xaml.Controls.Control";
            _typeNameTable[41] = "Microsoft.UI.Xaml.Controls.NavigationViewItemSeparator";
            _typeNameTable[42] = "Int32";
            _typeNameTable[43] = "Microsoft.UI.Xaml.Controls.IconSource";
            _typeNameTable[44] = "Microsoft.UI.Xaml.Controls.InfoBadgeTemplateSettings";
            _typeNameTable[45] = "Microsoft.UI.Xaml.Controls.InfoBar";
            _typeNameTable[46] = "Microsoft.UI.Xaml.Controls.InfoBarSeverity";
            _typeNameTable[47] = "Microsoft.UI.Xaml.Controls.Primitives.ButtonBase";
            _typeNameTable[48] = "System.Windows.Input.ICommand";
            _typeNameTable[49] = "Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings";
            _typeNameTable[50] = "Microsoft.UI.Xaml.Controls.ProgressBar";
            _typeNameTable[51] = "Microsoft.UI.Xaml.Controls.Primitives.RangeBase";
            _typeNameTable[52] = "Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings";
            _typeNameTable[53] = "Microsoft.UI.Xaml.Controls.TabView";
            _typeNameTable[54] = "Microsoft.UI.Xaml.Controls.TabViewWidthMode";
            _typeNameTable[55] = "Microsoft.UI.Xaml.Controls.TabViewCloseButtonOverlayMode";
            _typeNameTable[56] = "Microsoft.UI.Xaml.Controls.TabViewItem";
            _typeNameTable[57] = "Microsoft.UI.Xaml.Controls.ListViewItem";
            _typeNameTable[58] = "Microsoft.UI.Xaml.Controls.TabViewItemTemplateSettings";
            _typeNameTable[59] = "Microsoft.UI.Xaml.Controls.NumberBox";
            _typeNameTable[60] = "Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode";
            _typeNameTable[61] = "Windows.Globalization.NumberFormatting.INumberFormatter2";
            _typeNameTable[62] = "Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase";
            _typeNameTable[63] = "Microsoft.UI.Xaml.Media.SolidColorBrush";
            _typeNameTable[64] = "Microsoft.UI.Xaml.TextReadingOrder";
            _typeNameTable[65] = "Microsoft.UI.Xaml.Controls.NumberBoxValidationMode";
            _typeNameTable[66] = "Microsoft.UI.Xaml.Controls.ProgressRing";
            _typeNameTable[67] = "Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings";
            _typeNameTable[68] = "Microsoft.UI.Xaml.Controls.ItemsRepeater";
            _typeNameTable[69] = "Microsoft.UI.Xaml.FrameworkElement";
            _typeNameTable[70] = "Microsoft.UI.Xaml.Controls.Layout";
            _typeNameTable[71] = "Microsoft.UI.Xaml.Media.Brush";
            _typeNameTable[72] = "Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider";
            _typeNameTable[73] = "Microsoft.UI.Xaml.Controls.ItemsSourceView";
            _typeNameTable[74] = "Microsoft.UI.Xaml.Controls.UniformGridLayout";
            _typeNameTable[75] = "Microsoft.UI.Xaml.Controls.VirtualizingLayout";
            _typeNameTable[76] = "Microsoft.UI.Xaml.Controls.Orientation";
            _typeNameTable[77] = "Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsStretch";
            _typeNameTable[78] = "Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsJustification";
            _typeNameTable[79] = "Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation";
            _typeNameTable[80] = "Microsoft.UI.Xaml.Controls.MenuBar";
            _typeNameTable[81] = "System.Collections.Generic.IList`1<Microsoft.UI.Xaml.Controls.MenuBarItem>";
            _typeNameTable[82] = "Microsoft.UI.Xaml.Controls.MenuBarItem";
            _typeNameTable[83] = "System.Collections.Generic.IList`1<Microsoft.UI.Xaml.Controls.MenuFlyoutItemBase>";
            _typeNameTable[84] = "Microsoft.UI.Xaml.Controls.MenuFlyoutItemBase";
            _typeNameTable[85] = "RENRENOR.MainWindow";
            _typeNameTable[86] = "Microsoft.UI.Xaml.Window";
            _typeNameTable[87] = "RENRENOR.MainViewModel";
            _typeNameTable[88] = "Microsoft.UI.Xaml.Controls.TreeViewNode";
            _typeNameTable[89] = "System.Collections.Generic.IList`1<Microsoft.UI.Xaml.Controls.TreeViewNode>";
            _typeNameTable[90] = "RENRENOR.Infrastructure.DateTimeToDateTimeOffsetConverter";

            _typeTable = new global::System.Type[91];
            _typeTable[0] = typeof(global::Microsoft.UI.Xaml.Controls.XamlControlsResources);
            _typeTable[1] = typeof(global::Microsoft.UI.Xaml.ResourceDictionary);
            _typeTable[2] = typeof(global::System.Object);
            _typeTable[3] = typeof(global::System.Boolean);
            _typeTable[4] = typeof(global::RENRENOR.Infrastructure.BoolToStatusBrushConverter);
            _typeTable[5] = typeof(global::RENRENOR.Infrastructure.BoolToStatusForegroundConverter);
            _typeTable[6] = typeof(global::RENRENOR.Infrastructure.BoolToVisibilityConverter);
            _typeTable[7] = typeof(global::RENRENOR.Infrastructure.InverseBoolToVisibilityConverter);
            _typeTable[8] = typeof(global::RENRENOR.Infrastructure.BoolToConnectedBrushConverter);
            _typeTable[9] = typeof(global::RENRENOR.Infrastructure.BoolToHorizontalAlignmentConverter);
            _typeTable[10] = typeof(global::RENRENOR.Infrastructure.ChatBubbleBrushConverter);
            _typeTable[11] = typeof(global::RENRENOR.Infrastructure.OpfvFieldBrushConverter);
            _typeTable[12] = typeof(global::RENRENOR.Infrastructure.OpfvTabBackgroundConverter);
            _typeTable[13] = typeof(global::RENRENOR.Infrastructure.OpfvTabForegroundConverter);
            _typeTable[14] = typeof(global::Microsoft.UI.Xaml.Controls.TextBox);
            _typeTable[15] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationView);
            _typeTable[16] = typeof(global::Microsoft.UI.Xaml.Controls.ContentControl);
            _typeTable[17] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode);
            _typeTable[18] = typeof(global::System.Enum);
            _typeTable[19] = typeof(global::System.ValueType);
            _typeTable[20] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible);
            _typeTable[21] = typeof(global::System.Double);
            _typeTable[22] = typeof(global::Microsoft.UI.Xaml.UIElement);
            _typeTable[23] = typeof(global::System.Collections.Generic.IList<object>);
            _typeTable[24] = typeof(global::Microsoft.UI.Xaml.Controls.AutoSuggestBox);
            _typeTable[25] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode);
            _typeTable[26] = typeof(global::Microsoft.UI.Xaml.DataTemplate);
            _typeTable[27] = typeof(global::Microsoft.UI.Xaml.Style);
            _typeTable[28] = typeof(global::Microsoft.UI.Xaml.Controls.StyleSelector);
            _typeTable[29] = typeof(global::Microsoft.UI.Xaml.Controls.DataTemplateSelector);
            _typeTable[30] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode);
            _typeTable[31] = typeof(global::System.String);
            _typeTable[32] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus);
            _typeTable[33] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled);
            _typeTable[34] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewTemplateSettings);
            _typeTable[35] = typeof(global::Microsoft.UI.Xaml.DependencyObject);
            _typeTable[36] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewItem);
            _typeTable[37] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewItemBase);
            _typeTable[38] = typeof(global::Microsoft.UI.Xaml.Controls.IconElement);
            _typeTable[39] = typeof(global::Microsoft.UI.Xaml.Controls.InfoBadge);
            _typeTable[40] = typeof(global::Microsoft.UI.Xaml.Controls.Control);
            _typeTable[41] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewItemSeparator);
            _typeTable[42] = typeof(global::System.Int32);
            _typeTable[43] = typeof(global::Microsoft.UI.Xaml.Controls.IconSource);
            _typeTable[44] = typeof(global::Microsoft.UI.Xaml.Controls.InfoBadgeTemplateSettings);
            _typeTable[45] = typeof(global::Microsoft.UI.Xaml.Controls.InfoBar);
            _typeTable[46] = typeof(global::Microsoft.UI.Xaml.Controls.InfoBarSeverity);
            _typeTable[47] = typeof(global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase);
            _typeTable[48] = typeof(global::System.Windows.Input.ICommand);
            _typeTable[49] = typeof(global::Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings);
            _typeTable[50] = typeof(global::Microsoft.UI.Xaml.Controls.ProgressBar);
            _typeTable[51] = typeof(global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase);
            _typeTable[52] = typeof(global::Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings);
            _typeTable[53] = typeof(global::Microsoft.UI.Xaml.Controls.TabView);
            _typeTable[54] = typeof(global::Microsoft.UI.Xaml.Controls.TabViewWidthMode);
            _typeTable[55] = typeof(global::Microsoft.UI.Xaml.Controls.TabViewCloseButtonOverlayMode);
            _typeTable[56] = typeof(global::Microsoft.UI.Xaml.Controls.TabViewItem);
            _typeTable[57] = typeof(global::Microsoft.UI.Xaml.Controls.ListViewItem);
            _typeTable[58] = typeof(global::Microsoft.UI.Xaml.Controls.TabViewItemTemplateSettings);
            _typeTable[59] = typeof(global::Microsoft.UI.Xaml.Controls.NumberBox);
            _typeTable[60] = typeof(global::Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode);
            _typeTable[61] = typeof(global::Windows.Globalization.NumberFormatting.INumberFormatter2);
            _typeTable[62] = typeof(global::Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase);
            _typeTable[63] = typeof(global::Microsoft.UI.Xaml.Media.SolidColorBrush);
            _typeTable[64] = typeof(global::Microsoft.UI.Xaml.TextReadingOrder);
            _typeTable[65] = typeof(global::Microsoft.UI.Xaml.Controls.NumberBoxValidationMode);
            _typeTable[66] = typeof(global::Microsoft.UI.Xaml.Controls.ProgressRing);
            _typeTable[67] = typeof(global::Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings);
            _typeTable[68] = typeof(global::Microsoft.UI.Xaml.Controls.ItemsRepeater);
            _typeTable[69] = typeof(global::Microsoft.UI.Xaml.FrameworkElement);
            _typeTable[70] = typeof(global::Microsoft.UI.Xaml.Controls.Layout);
            _typeTable[71] = typeof(global::Microsoft.UI.Xaml.Media.Brush);
            _typeTable[72] = typeof(global::Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider);
            _typeTable[73] = typeof(global::Microsoft.UI.Xaml.Controls.ItemsSourceView);
            _typeTable[74] = typeof(global::Microsoft.UI.Xaml.Controls.UniformGridLayout);
            _typeTable[75] = typeof(global::Microsoft.UI.Xaml.Controls.VirtualizingLayout);
            _typeTable[76] = typeof(global::Microsoft.UI.Xaml.Controls.Orientation);
            _typeTable[77] = typeof(global::Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsStretch);
            _typeTable[78] = typeof(global::Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsJustification);
            _typeTable[79] = typeof(global::Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation);
            _typeTable[80] = typeof(global::Microsoft.UI.Xaml.Controls.MenuBar);
            _typeTable[81] = typeof(global::System.Collections.Generic.IList<global::Microsoft.UI.Xaml.Controls.MenuBarItem>);
            _typeTable[82] = typeof(global::Microsoft.UI.Xaml.Controls.MenuBarItem);
            _typeTable[83] = typeof(global::System.Collections.Generic.IList<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItemBase>);
            _typeTable[84] = typeof(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItemBase);
            _typeTable[85] = typeof(global::RENRENOR.MainWindow);
            _typeTable[86] = typeof(global::Microsoft.UI.Xaml.Window);
            _typeTable[87] = typeof(global::RENRENOR.MainViewModel);
            _typeTable[88] = typeof(global::Microsoft.UI.Xaml.Controls.TreeViewNode);
            _typeTable[89] = typeof(global::System.Collections.Generic.IList<global::Microsoft.UI.Xaml.Controls.TreeViewNode>);
            _typeTable[90] = typeof(global::RENRENOR.Infrastructure.DateTimeToDateTimeOffsetConverter);
        }

        private object Activate_0_XamlControlsResources() => new global::Microsoft.UI.Xaml.Controls.XamlControlsResources();
        private object Activate_4_BoolToStatusBrushConverter() => new global::RENRENOR.Infrastructure.BoolToStatusBrushConverter();
        private object Activate_5_BoolToStatusForegroundConverter() => new global::RENRENOR.Infrastructure.BoolToStatusForegroundConverter();
        private object Activate_6_BoolToVisibilityConverter() => new global::RENRENOR.Infrastructure.BoolToVisibilityConverter();
        private object Activate_7_InverseBoolToVisibilityConverter() => new global::RENRENOR.Infrastructure.InverseBoolToVisibilityConverter();
        private object Activate_8_BoolToConnectedBrushConverter() => new global::RENRENOR.Infrastructure.BoolToConnectedBrushConverter();
        private object Activate_9_BoolToHorizontalAlignmentConverter() => new global::RENRENOR.Infrastructure.BoolToHorizontalAlignmentConverter();
        private object Activate_10_ChatBubbleBrushConverter() => new global::RENRENOR.Infrastructure.ChatBubbleBrushConverter();
        private object Activate_11_OpfvFieldBrushConverter() => new global::RENRENOR.Infrastructure.OpfvFieldBrushConverter();
        private object Activate_12_OpfvTabBackgroundConverter() => new global::RENRENOR.Infrastructure.OpfvTabBackgroundConverter();
        private object Activate_13_OpfvTabForegroundConverter() => new global::RENRENOR.Infrastructure.OpfvTabForegroundConverter();
        private object Activate_15_NavigationView() => new global::Microsoft.UI.Xaml.Controls.NavigationView();
        private object Activate_34_NavigationViewTemplateSettings() => new global::Microsoft.UI.Xaml.Controls.NavigationViewTemplateSettings();
        private object Activate_36_NavigationViewItem() => new global::Microsoft.UI.Xaml.Controls.NavigationViewItem();
        private object Activate_39_InfoBadge() => new global::Microsoft.UI.Xaml.Controls.InfoBadge();
        private object Activate_41_NavigationViewItemSeparator() => new global::Microsoft.UI.Xaml.Controls.NavigationViewItemSeparator();
        private object Activate_44_InfoBadgeTemplateSettings() => new global::Microsoft.UI.Xaml.Controls.InfoBadgeTemplateSettings();
        private object Activate_45_InfoBar() => new global::Microsoft.UI.Xaml.Controls.InfoBar();
        private object Activate_49_InfoBarTemplateSettings() => new global::Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings();
        private object Activate_50_ProgressBar() => new global::Microsoft.UI.Xaml.Controls.ProgressBar();
        private object Activate_53_TabView() => new global::Microsoft.UI.Xaml.Controls.TabView();
        private object Activate_56_TabViewItem() => new global::Microsoft.UI.Xaml.Controls.TabViewItem();
        private object Activate_58_TabViewItemTemplateSettings() => new global::Microsoft.UI.Xaml.Controls.TabViewItemTemplateSettings();
        private object Activate_59_NumberBox() => new global::Microsoft.UI.Xaml.Controls.NumberBox();
        private object Activate_66_ProgressRing() => new global::Microsoft.UI.Xaml.Controls.ProgressRing();
        private object Activate_68_ItemsRepeater() => new global::Microsoft.UI.Xaml.Controls.ItemsRepeater();
        private object Activate_72_ItemCollectionTransitionProvider() => new global::Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider();
        private object Activate_74_UniformGridLayout() => new global::Microsoft.UI.Xaml.Controls.UniformGridLayout();
        private object Activate_75_VirtualizingLayout() => new global::Microsoft.UI.Xaml.Controls.VirtualizingLayout();
        private object Activate_80_MenuBar() => new global::Microsoft.UI.Xaml.Controls.MenuBar();
        private object Activate_82_MenuBarItem() => new global::Microsoft.UI.Xaml.Controls.MenuBarItem();
        private object Activate_85_MainWindow() => new global::RENRENOR.MainWindow();
        private object Activate_87_MainViewModel() => new global::RENRENOR.MainViewModel();
        private object Activate_88_TreeViewNode() => new global::Microsoft.UI.Xaml.Controls.TreeViewNode();
        private object Activate_90_DateTimeToDateTimeOffsetConverter() => new global::RENRENOR.Infrastructure.DateTimeToDateTimeOffsetConverter();

        // Static initializers for each type, used to ensure the target type's static constructor is run
        // as part of construction.
        private void StaticInitializer_0_XamlControlsResources() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.XamlControlsResources).TypeHandle);
        private void StaticInitializer_4_BoolToStatusBrushConverter() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::RENRENOR.Infrastructure.BoolToStatusBrushConverter).TypeHandle);
        private void StaticInitializer_5_BoolToStatusForegroundConverter() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::RENRENOR.Infrastructure.BoolToStatusForegroundConverter).TypeHandle);
        private void StaticInitializer_6_BoolToVisibilityConverter() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::RENRENOR.Infrastructure.BoolToVisibilityConverter).TypeHandle);
        private void StaticInitializer_7_InverseBoolToVisibilityConverter() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::RENRENOR.Infrastructure.InverseBoolToVisibilityConverter).TypeHandle);
        private void StaticInitializer_8_BoolToConnectedBrushConverter() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::RENRENOR.Infrastructure.BoolToConnectedBrushConverter).TypeHandle);
        private void StaticInitializer_9_BoolToHorizontalAlignmentConverter() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::RENRENOR.Infrastructure.BoolToHorizontalAlignmentConverter).TypeHandle);
        private void StaticInitializer_10_ChatBubbleBrushConverter() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::RENRENOR.Infrastructure.ChatBubbleBrushConverter).TypeHandle);
        private void StaticInitializer_11_OpfvFieldBrushConverter() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::RENRENOR.Infrastructure.OpfvFieldBrushConverter).TypeHandle);
        private void StaticInitializer_12_OpfvTabBackgroundConverter() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::RENRENOR.Infrastructure.OpfvTabBackgroundConverter).TypeHandle);
        private void StaticInitializer_13_OpfvTabForegroundConverter() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::RENRENOR.Infrastructure.OpfvTabForegroundConverter).TypeHandle);
        private void StaticInitializer_90_DateTimeToDateTimeOffsetConverter() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::RENRENOR.Infrastructure.DateTimeToDateTimeOffsetConverter).TypeHandle);
        private void StaticInitializer_15_NavigationView() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationView).TypeHandle);
        private void StaticInitializer_17_NavigationViewPaneDisplayMode() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode).TypeHandle);
        private void StaticInitializer_18_Enum() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Enum).TypeHandle);
        private void StaticInitializer_19_ValueType() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.ValueType).TypeHandle);
        private void StaticInitializer_20_NavigationViewBackButtonVisible() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible).TypeHandle);
        private void StaticInitializer_23_IList() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.IList<object>).TypeHandle);
        private void StaticInitializer_25_NavigationViewDisplayMode() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode).TypeHandle);
        private void StaticInitializer_30_NavigationViewOverflowLabelMode() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode).TypeHandle);
        private void StaticInitializer_32_NavigationViewSelectionFollowsFocus() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus).TypeHandle);
        private void StaticInitializer_33_NavigationViewShoulderNavigationEnabled() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled).TypeHandle);
        private void StaticInitializer_34_NavigationViewTemplateSettings() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewTemplateSettings).TypeHandle);
        private void StaticInitializer_36_NavigationViewItem() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewItem).TypeHandle);
        private void StaticInitializer_37_NavigationViewItemBase() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewItemBase).TypeHandle);
        private void StaticInitializer_39_InfoBadge() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.InfoBadge).TypeHandle);
        private void StaticInitializer_41_NavigationViewItemSeparator() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewItemSeparator).TypeHandle);
    }
}
#pragma warning restore 1591
