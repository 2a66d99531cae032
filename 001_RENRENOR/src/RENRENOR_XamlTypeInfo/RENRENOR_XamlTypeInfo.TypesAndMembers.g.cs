/*
 * Rest of the XAML type information (the XAML compiler cannot run on Linux, so it is written by
 * hand in the shape that compiler generates): the provider's tables and caches, the other metadata
 * providers (WinUI controls), the static initializers and collection/dictionary adders that
 * CreateXamlType names, and the IXamlType / IXamlMember implementations. Members are made from the
 * type's public property (getter, setter, dependency property) in place of one method per member.
 */
#pragma warning disable 1591
#nullable disable

namespace RENRENOR.RENRENOR_XamlTypeInfo
{
    using IXamlMember = global::Microsoft.UI.Xaml.Markup.IXamlMember;
    using IXamlMetadataProvider = global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider;
    using IXamlType = global::Microsoft.UI.Xaml.Markup.IXamlType;
    using RuntimeHelpers = global::System.Runtime.CompilerServices.RuntimeHelpers;
    using Controls = global::Microsoft.UI.Xaml.Controls;

    internal partial class XamlTypeInfoProvider
    {
        string[] _typeNameTable = null;
        global::System.Type[] _typeTable = null;
        private readonly global::System.Collections.Generic.Dictionary<string, IXamlType> _xamlTypeCacheByName = new();
        private readonly global::System.Collections.Generic.Dictionary<global::System.Type, IXamlType> _xamlTypeCacheByType = new();
        private readonly global::System.Collections.Generic.Dictionary<string, IXamlMember> _xamlMembers = new();

        private global::System.Collections.Generic.List<IXamlMetadataProvider> OtherProviders
            => _otherProviders ??= new() { new global::Microsoft.UI.Xaml.XamlTypeInfo.XamlControlsXamlMetaDataProvider() };

        private IXamlType CheckOtherMetadataProvidersForName(string typeName)
            => CheckOtherMetadataProviders(xmp => xmp.GetXamlType(typeName));

        private IXamlType CheckOtherMetadataProvidersForType(global::System.Type type)
            => CheckOtherMetadataProviders(xmp => xmp.GetXamlType(type));

        // The first constructible type found wins; else the last one found (it may be a return type stub).
        private IXamlType CheckOtherMetadataProviders(global::System.Func<IXamlMetadataProvider, IXamlType> lookup)
        {
            IXamlType foundXamlType = null;
            foreach (IXamlMetadataProvider xmp in OtherProviders)
            {
                IXamlType xamlType = lookup(xmp);
                if (xamlType != null)
                {
                    if (xamlType.IsConstructible)
                        return xamlType;
                    foundXamlType = xamlType;
                }
            }
            return foundXamlType;
        }

        // longMemberName is "<type full name>.<member name>", as XamlUserType.AddMemberName makes it.
        private IXamlMember CreateXamlMember(string longMemberName)
        {
            int dot = longMemberName.LastIndexOf('.');
            int typeIndex = dot > 0 ? LookupTypeIndexByName(longMemberName.Substring(0, dot)) : -1;
            if (typeIndex == -1)
                return null;
            string name = longMemberName.Substring(dot + 1);
            global::System.Reflection.PropertyInfo property = null;
            for (var t = _typeTable[typeIndex]; t != null && property == null; t = t.BaseType)
                property = t.GetProperty(name, global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly);
            if (property == null)
                return null;
            int memberTypeIndex = LookupTypeIndexByType(property.PropertyType);
            var xamlMember = new XamlMember(this, name, memberTypeIndex != -1 ? _typeNameTable[memberTypeIndex] : property.PropertyType.FullName);
            xamlMember.Getter = property.GetValue;
            if (property.SetMethod != null && property.SetMethod.IsPublic)
                xamlMember.Setter = property.SetValue;
            else
                xamlMember.SetIsReadOnly();
            if (property.DeclaringType.GetProperty(name + "Property", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Static) != null)
                xamlMember.SetIsDependencyProperty();
            return xamlMember;
        }

        private void StaticInitializer_44_InfoBadgeTemplateSettings() => RuntimeHelpers.RunClassConstructor(typeof(Controls.InfoBadgeTemplateSettings).TypeHandle);
        private void StaticInitializer_45_InfoBar() => RuntimeHelpers.RunClassConstructor(typeof(Controls.InfoBar).TypeHandle);
        private void StaticInitializer_46_InfoBarSeverity() => RuntimeHelpers.RunClassConstructor(typeof(Controls.InfoBarSeverity).TypeHandle);
        private void StaticInitializer_48_ICommand() => RuntimeHelpers.RunClassConstructor(typeof(global::System.Windows.Input.ICommand).TypeHandle);
        private void StaticInitializer_49_InfoBarTemplateSettings() => RuntimeHelpers.RunClassConstructor(typeof(Controls.InfoBarTemplateSettings).TypeHandle);
        private void StaticInitializer_50_ProgressBar() => RuntimeHelpers.RunClassConstructor(typeof(Controls.ProgressBar).TypeHandle);
        private void StaticInitializer_52_ProgressBarTemplateSettings() => RuntimeHelpers.RunClassConstructor(typeof(Controls.ProgressBarTemplateSettings).TypeHandle);
        private void StaticInitializer_53_TabView() => RuntimeHelpers.RunClassConstructor(typeof(Controls.TabView).TypeHandle);
        private void StaticInitializer_54_TabViewWidthMode() => RuntimeHelpers.RunClassConstructor(typeof(Controls.TabViewWidthMode).TypeHandle);
        private void StaticInitializer_55_TabViewCloseButtonOverlayMode() => RuntimeHelpers.RunClassConstructor(typeof(Controls.TabViewCloseButtonOverlayMode).TypeHandle);
        private void StaticInitializer_56_TabViewItem() => RuntimeHelpers.RunClassConstructor(typeof(Controls.TabViewItem).TypeHandle);
        private void StaticInitializer_58_TabViewItemTemplateSettings() => RuntimeHelpers.RunClassConstructor(typeof(Controls.TabViewItemTemplateSettings).TypeHandle);
        private void StaticInitializer_59_NumberBox() => RuntimeHelpers.RunClassConstructor(typeof(Controls.NumberBox).TypeHandle);
        private void StaticInitializer_60_NumberBoxSpinButtonPlacementMode() => RuntimeHelpers.RunClassConstructor(typeof(Controls.NumberBoxSpinButtonPlacementMode).TypeHandle);
        private void StaticInitializer_61_INumberFormatter2() => RuntimeHelpers.RunClassConstructor(typeof(global::Windows.Globalization.NumberFormatting.INumberFormatter2).TypeHandle);
        private void StaticInitializer_65_NumberBoxValidationMode() => RuntimeHelpers.RunClassConstructor(typeof(Controls.NumberBoxValidationMode).TypeHandle);
        private void StaticInitializer_66_ProgressRing() => RuntimeHelpers.RunClassConstructor(typeof(Controls.ProgressRing).TypeHandle);
        private void StaticInitializer_67_ProgressRingTemplateSettings() => RuntimeHelpers.RunClassConstructor(typeof(Controls.ProgressRingTemplateSettings).TypeHandle);
        private void StaticInitializer_68_ItemsRepeater() => RuntimeHelpers.RunClassConstructor(typeof(Controls.ItemsRepeater).TypeHandle);
        private void StaticInitializer_70_Layout() => RuntimeHelpers.RunClassConstructor(typeof(Controls.Layout).TypeHandle);
        private void StaticInitializer_72_ItemCollectionTransitionProvider() => RuntimeHelpers.RunClassConstructor(typeof(Controls.ItemCollectionTransitionProvider).TypeHandle);
        private void StaticInitializer_73_ItemsSourceView() => RuntimeHelpers.RunClassConstructor(typeof(Controls.ItemsSourceView).TypeHandle);
        private void StaticInitializer_74_UniformGridLayout() => RuntimeHelpers.RunClassConstructor(typeof(Controls.UniformGridLayout).TypeHandle);
        private void StaticInitializer_75_VirtualizingLayout() => RuntimeHelpers.RunClassConstructor(typeof(Controls.VirtualizingLayout).TypeHandle);
        private void StaticInitializer_77_UniformGridLayoutItemsStretch() => RuntimeHelpers.RunClassConstructor(typeof(Controls.UniformGridLayoutItemsStretch).TypeHandle);
        private void StaticInitializer_78_UniformGridLayoutItemsJustification() => RuntimeHelpers.RunClassConstructor(typeof(Controls.UniformGridLayoutItemsJustification).TypeHandle);
        private void StaticInitializer_79_IndexBasedLayoutOrientation() => RuntimeHelpers.RunClassConstructor(typeof(Controls.IndexBasedLayoutOrientation).TypeHandle);
        private void StaticInitializer_80_MenuBar() => RuntimeHelpers.RunClassConstructor(typeof(Controls.MenuBar).TypeHandle);
        private void StaticInitializer_81_IList() => RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.IList<Controls.MenuBarItem>).TypeHandle);
        private void StaticInitializer_82_MenuBarItem() => RuntimeHelpers.RunClassConstructor(typeof(Controls.MenuBarItem).TypeHandle);
        private void StaticInitializer_83_IList() => RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.IList<Controls.MenuFlyoutItemBase>).TypeHandle);
        private void StaticInitializer_85_MainWindow() => RuntimeHelpers.RunClassConstructor(typeof(global::RENRENOR.MainWindow).TypeHandle);
        private void StaticInitializer_87_MainViewModel() => RuntimeHelpers.RunClassConstructor(typeof(global::RENRENOR.MainViewModel).TypeHandle);
        private void StaticInitializer_88_TreeViewNode() => RuntimeHelpers.RunClassConstructor(typeof(Controls.TreeViewNode).TypeHandle);
        private void StaticInitializer_89_IList() => RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.IList<Controls.TreeViewNode>).TypeHandle);

        private void VectorAdd_23_IList(object instance, object item)
            => ((global::System.Collections.Generic.ICollection<object>)instance).Add(item);
        private void VectorAdd_81_IList(object instance, object item)
            => ((global::System.Collections.Generic.ICollection<Controls.MenuBarItem>)instance).Add((Controls.MenuBarItem)item);
        private void VectorAdd_83_IList(object instance, object item)
            => ((global::System.Collections.Generic.ICollection<Controls.MenuFlyoutItemBase>)instance).Add((Controls.MenuFlyoutItemBase)item);
        private void VectorAdd_89_IList(object instance, object item)
            => ((global::System.Collections.Generic.ICollection<Controls.TreeViewNode>)instance).Add((Controls.TreeViewNode)item);

        private void MapAdd_0_XamlControlsResources(object instance, object key, object item)
            => ((global::System.Collections.Generic.IDictionary<object, object>)instance).Add(key, item);
    }

    // A type that WinUI itself describes: only its name and CLR type are given here.
    internal partial class XamlSystemBaseType : IXamlType
    {
        private readonly string _fullName;
        private readonly global::System.Type _underlyingType;

        public XamlSystemBaseType(string fullName, global::System.Type underlyingType)
        {
            _fullName = fullName;
            _underlyingType = underlyingType;
        }

        public string FullName => _fullName;
        public global::System.Type UnderlyingType => _underlyingType;

        public virtual IXamlType BaseType => throw new global::System.NotImplementedException();
        public virtual IXamlMember ContentProperty => throw new global::System.NotImplementedException();
        public virtual IXamlMember GetMember(string name) => throw new global::System.NotImplementedException();
        public virtual bool IsArray => throw new global::System.NotImplementedException();
        public virtual bool IsCollection => throw new global::System.NotImplementedException();
        public virtual bool IsConstructible => throw new global::System.NotImplementedException();
        public virtual bool IsDictionary => throw new global::System.NotImplementedException();
        public virtual bool IsMarkupExtension => throw new global::System.NotImplementedException();
        public virtual bool IsBindable => throw new global::System.NotImplementedException();
        public virtual bool IsReturnTypeStub => throw new global::System.NotImplementedException();
        public virtual bool IsLocalType => throw new global::System.NotImplementedException();
        public virtual IXamlType ItemType => throw new global::System.NotImplementedException();
        public virtual IXamlType KeyType => throw new global::System.NotImplementedException();
        public virtual IXamlType BoxedType => throw new global::System.NotImplementedException();
        public virtual object ActivateInstance() => throw new global::System.NotImplementedException();
        public virtual void AddToMap(object instance, object key, object item) => throw new global::System.NotImplementedException();
        public virtual void AddToVector(object instance, object item) => throw new global::System.NotImplementedException();
        public virtual void RunInitializer() => throw new global::System.NotImplementedException();
        public virtual object CreateFromString(string input) => throw new global::System.NotImplementedException();
    }

    internal delegate object Activator();
    internal delegate void StaticInitializer();
    internal delegate void AddToCollection(object instance, object item);
    internal delegate void AddToDictionary(object instance, object key, object item);

    // A type described by this provider: base type, members, enum values, activator and adders.
    internal partial class XamlUserType : XamlSystemBaseType
    {
        private readonly XamlTypeInfoProvider _provider;
        private readonly IXamlType _baseType;
        private bool _isBindable;
        private bool _isReturnTypeStub;
        private bool _isLocalType;
        private string _contentPropertyName;
        private global::System.Collections.Generic.Dictionary<string, string> _memberNames;
        private global::System.Collections.Generic.Dictionary<string, object> _enumValues;

        public XamlUserType(XamlTypeInfoProvider provider, string fullName, global::System.Type fullType, IXamlType baseType)
            : base(fullName, fullType)
        {
            _provider = provider;
            _baseType = baseType;
        }

        public Activator Activator { get; set; }
        public StaticInitializer StaticInitializer { get; set; }
        public AddToCollection CollectionAdd { get; set; }
        public AddToDictionary DictionaryAdd { get; set; }

        public override IXamlType BaseType => _baseType;
        public override bool IsArray => false;
        public override bool IsCollection => CollectionAdd != null;
        public override bool IsConstructible => Activator != null;
        public override bool IsDictionary => DictionaryAdd != null;
        public override bool IsMarkupExtension => false;
        public override bool IsBindable => _isBindable;
        public override bool IsReturnTypeStub => _isReturnTypeStub;
        public override bool IsLocalType => _isLocalType;
        public override IXamlType ItemType => null;
        public override IXamlType KeyType => null;
        public override IXamlType BoxedType => null;
        public override IXamlMember ContentProperty => _provider.GetMemberByLongName(_contentPropertyName);

        public override IXamlMember GetMember(string name)
            => _memberNames != null && _memberNames.TryGetValue(name, out string longName) ? _provider.GetMemberByLongName(longName) : null;

        public override object ActivateInstance() => Activator();
        public override void AddToMap(object instance, object key, object item) => DictionaryAdd(instance, key, item);
        public override void AddToVector(object instance, object item) => CollectionAdd(instance, item);
        public override void RunInitializer() => StaticInitializer();

        // Enum values: names (any case) or numbers, several joined with ',' as flags.
        public override object CreateFromString(string input)
        {
            if (_enumValues == null)
                throw new global::System.ArgumentException(input, FullName);
            long value = 0;
            foreach (string part in input.Split(','))
            {
                string valuePart = part.Trim();
                if (!_enumValues.TryGetValue(valuePart, out object partValue))
                    foreach (var pair in _enumValues)
                        if (string.Equals(pair.Key, valuePart, global::System.StringComparison.OrdinalIgnoreCase))
                        {
                            partValue = pair.Value;
                            break;
                        }
                if (partValue != null)
                    value |= global::System.Convert.ToInt64(partValue);
                else if (long.TryParse(valuePart, out long number))
                    value |= number;
                else
                    throw new global::System.ArgumentException(input, FullName);
            }
            return global::System.Convert.ChangeType(value, global::System.Enum.GetUnderlyingType(UnderlyingType));
        }

        public void SetContentPropertyName(string contentPropertyName) => _contentPropertyName = contentPropertyName;
        public void SetIsBindable() => _isBindable = true;
        public void SetIsReturnTypeStub() => _isReturnTypeStub = true;
        public void SetIsLocalType() => _isLocalType = true;

        public void AddMemberName(string shortName)
            => (_memberNames ??= new()).Add(shortName, FullName + "." + shortName);

        public void AddEnumValue(string name, object value)
            => (_enumValues ??= new()).Add(name, value);
    }

    internal delegate object Getter(object instance);
    internal delegate void Setter(object instance, object value);

    // A member (property) of a type described by this provider.
    internal partial class XamlMember : IXamlMember
    {
        private readonly XamlTypeInfoProvider _provider;
        private readonly string _name;
        private readonly string _typeName;
        private bool _isDependencyProperty;
        private bool _isReadOnly;

        public XamlMember(XamlTypeInfoProvider provider, string name, string typeName)
        {
            _provider = provider;
            _name = name;
            _typeName = typeName;
        }

        public Getter Getter { get; set; }
        public Setter Setter { get; set; }

        public string Name => _name;
        public IXamlType Type => _provider.GetXamlTypeByName(_typeName);
        public IXamlType TargetType => null;
        public bool IsAttachable => false;
        public bool IsDependencyProperty => _isDependencyProperty;
        public bool IsReadOnly => _isReadOnly;

        public void SetIsDependencyProperty() => _isDependencyProperty = true;
        public void SetIsReadOnly() => _isReadOnly = true;

        public object GetValue(object instance)
            => Getter != null ? Getter(instance) : throw new global::System.InvalidOperationException("GetValue");

        public void SetValue(object instance, object value)
        {
            if (Setter == null)
                throw new global::System.InvalidOperationException("SetValue");
            Setter(instance, value);
        }
    }
}
#pragma warning restore 1591
