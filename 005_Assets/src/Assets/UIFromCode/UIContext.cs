/*
 * Builds Unity UI from code: each call loads a prefab from Resources under "UIFromCode/",
 * instantiates it under the context's parent GameObject and wires bindings, click actions, size
 * and padding onto it. Every created GameObject goes into a destroy list, and every sub-context,
 * subscription or extra disposable goes into a dispose list, so Clear or Dispose tears down
 * everything built so far. Sub-contexts inherit padding and prefab overrides and register with
 * their parent, so disposing a parent cascades through the whole tree. Calls between
 * ColumnLayoutBegin and ColumnLayoutEnd are packed into row objects instead of being stacked
 * vertically. Reactive helpers derive properties from observables.
 */
using System;
using System.Collections.Generic;
using UIFromCode;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace UIFromCode
{
	public class UIContext : IDisposable, IUIView
	{
		GameObject _parent;

		public void OverrideSectionHeader(Action<UIContext, string> header)
		{
			// The callback receives this context and the header text and replaces the default
			// spacing, divider and faded-label sequence. Sub-contexts do not inherit it.
			_sectionHeader = header;
		}

		Action<UIContext, string> _sectionHeader;

		/// <summary>
		/// Index of the next cell in the current table row; it wraps back to 0 once it reaches
		/// _columnCount.
		/// </summary>
		int _curColumn = 0;
		/// <summary>
		/// Set only by HorizontalLayoutBegin. It separates a single free-width row from equal-width
		/// column layout, since both make isHorizontal() true.
		/// </summary>
		bool _horizontal = false;
		/// <summary>
		/// -1 means column layout is off.
		/// </summary>
		int _columnCount = -1;
		const int HPadDefault = 15;
		const int VPadDefault = 0;
		/// <summary>
		/// Copied by value into each sub-context, and the override list is cloned, so AddOverride
		/// or padding changes in a child never reach its parent.
		/// </summary>
		struct SettingsThatArePassedOn
		{
			public int hPad;
			public int vPad;
			public List<string> overridePrefabs;
		}
		SettingsThatArePassedOn _cfg;

		/// <summary>
		/// Shared static cache keyed by name, so "Button" loads "UIFromCode/Button" once. A missing
		/// prefab is not cached, so each later request loads from Resources again. The error is
		/// logged unless allowMissing is set.
		/// </summary>
		public static GameObject GetPrefabByName(string typeName, bool allowMissing = false)
		{
			GameObject prefab;
			if (_cache.TryGetValue(typeName, out prefab) == false)
			{
				prefab = Resources.Load("UIFromCode/" + typeName) as GameObject;
				if (!prefab)
				{
					if (allowMissing == false)
						Debug.LogError("Missing prefab " + typeName);
					return null;
				}
				_cache[typeName] = prefab;
			}
			return prefab;
		}
		/// <summary>
		/// Overrides are tried newest first as name prefixes. With overrides ["Dark","Small"] and
		/// "Button", it tries "SmallButton", then "DarkButton", and only then plain "Button", which
		/// logs an error if that is missing too.
		/// </summary>
		public GameObject GetPrefabByNameWithOverrides(string typeName)
		{
			GameObject prefab = null;
			if (_cfg.overridePrefabs != null)
				for (int i = _cfg.overridePrefabs.Count - 1; i >= 0; i--)
				{
					prefab = GetPrefabByName(_cfg.overridePrefabs[i] + typeName, true);
					if (prefab != null)
						return prefab;
				}

			return GetPrefabByName(typeName);
		}
		/// <summary>
		/// GameObjects this context instantiated; Clear destroys them.
		/// </summary>
		List<GameObject> _uiObjects = new List<GameObject>();
		/// <summary>
		/// Sub-contexts, list subscriptions and any object given to AddAsSubObject or
		/// DisposeOnClear; Clear disposes them before destroying the GameObjects.
		/// </summary>
		List<IDisposable> _disposableObjects = new List<IDisposable>();

		/// <summary>
		/// A null parent only logs a warning; the layout setup still runs on it when
		/// makeSureHasLayouting is true.
		/// </summary>
		public UIContext(GameObject parent, bool makeSureHasLayouting = true, bool isVertical = true)
		{
			_cfg.hPad = HPadDefault;
			_cfg.vPad = VPadDefault;

			_parent = parent;
			if (_parent == null)
				Debug.LogWarning("GenerateUIFromCode called with null param");
			if (makeSureHasLayouting)
			{
				MakeSureHasLayouting(parent, isVertical);
			}
		}

		/// <summary>
		/// Used only by CreateSubContextInternal. Column state and the section header override
		/// start fresh, and layout components are added by the caller, not here.
		/// </summary>
		private UIContext(UIContext parent, GameObject parentGO)
		{
			_cfg = parent._cfg;
			if (parent._cfg.overridePrefabs != null)
				_cfg.overridePrefabs = new List<string>(parent._cfg.overridePrefabs);

			_parent = parentGO;
		}

		/// <summary>
		/// -666 is the size value CreateComponent treats as "no explicit size", so the prefab keeps
		/// its own dimensions.
		/// </summary>
		public IUIView Button(string text, Action OnClick = null, GameObject prefab = null) { return CreateComponent("Button", text, -666, OnClick, prefab); }
		public IUIView IconButton(string text, string iconName, Action OnClick = null, GameObject prefab = null) { return CreateComponent("IconButton", text, -666, OnClick, prefab, iconName: iconName); }
		public IUIView IconButtonWithLabel(string text, string iconName, Action OnClick = null, GameObject prefab = null) { return CreateComponent("IconButtonWithLabel", text, -666, OnClick, prefab, iconName: iconName); }
		public IUIView ListItemButton(string text, Action OnClick = null, GameObject prefab = null) { return CreateComponent("ListItemButton", text, -666, OnClick, prefab); }
		public IUIView ListItemButton(string text, string iconName, Action OnClick = null, GameObject prefab = null) { return CreateComponent("ListItemButton", text, -666, OnClick, prefab, iconName: iconName); }
		public IUIView RadioButton(string text, UIBinding binding, object optionValue, GameObject prefab = null) { return CreateComponent("RadioButton", text, -666, null, prefab, binding, optionValue); }
		public IUIView RadioButtonAsButton(string text, UIBinding binding, object optionValue, GameObject prefab = null) { return CreateComponent("RadioButtonAsButton", text, -666, null, prefab, binding, optionValue); }

		/// <summary>
		/// The type name stays "TabButton" while the icon-button prefab is passed in directly, so
		/// prefab overrides are not consulted for these two.
		/// </summary>
		public IUIView TabButtonAsIconButton(string text, string iconName, UIBinding binding, object optionValue) { return CreateComponent("TabButton", text, -666, null, GetPrefabByName("IconButton"), binding, optionValue, iconName: iconName); }
		public IUIView TabButtonAsIconButtonWithLabel(string text, string iconName, UIBinding binding, object optionValue) { return CreateComponent("TabButton", text, -666, null, GetPrefabByName("IconButtonWithLabel"), binding, optionValue, iconName: iconName); }

		public IUIView TabButton(string text, UIBinding binding, object optionValue, GameObject prefab = null) { return CreateComponent("TabButton", text, -666, null, prefab, binding, optionValue); }
		public IUIView Checkbox(string text, UIBinding binding, GameObject prefab = null) { return CreateComponent("Checkbox", text, -666, null, prefab, binding); }
		public IUIView CheckboxAsButton(string text, UIBinding binding, GameObject prefab = null) { return CreateComponent("CheckboxAsButton", text, -666, null, prefab, binding); }
		public IUIView Checkbox(string text, Action OnClick = null, GameObject prefab = null) { return CreateComponent("Checkbox", text, -666, OnClick, prefab); }
		/// <summary>
		/// A default Range has Min and Max both 0, which CreateComponent turns into 0..1.
		/// </summary>
		public IUIView Slider(string text, UIBinding binding, Range range = default(Range), GameObject prefab = null) { return CreateComponent("Slider", text, -666, null, prefab, binding, sliderRange: range); }
		public IUIView Slider(UIBinding binding, Range range = default(Range), GameObject prefab = null) { return CreateComponent("Slider", null, -666, null, prefab, binding, sliderRange: range); }
		public IUIView Slider(Func<float, string> text, UIBinding binding, Range range = default(Range), GameObject prefab = null) { Debug.LogError("Not complete!"); return CreateComponent("Slider", null, -666, null, prefab, binding, sliderRange: range); }
		public IUIView LineDivider(float height = 15, GameObject prefab = null) { return CreateComponent("LineDivider", null, height, null, prefab); }
		/// <summary>
		/// The size is 1 plus the requested gap; for example spaceBelow 4 gives a fixed height of
		/// 5.
		/// </summary>
		public IUIView LineDividerWithoutMargins(float spaceBelow = 0, GameObject prefab = null) { return CreateComponent("LineDividerWithoutMargins", null, 1 + spaceBelow, null, prefab); }
		public IUIView Space(float amount = 15, GameObject prefab = null) { return CreateComponent("Space", null, amount, null, prefab); }
		/// <summary>
		/// The amount is negated so CreateComponent reads it as a flexible weight. SpaceFill(2)
		/// passes -2 and gets flexibleHeight 2, or flexibleWidth in column mode, with min and
		/// preferred size 0.
		/// </summary>
		public IUIView SpaceFill(float amount = 1, GameObject prefab = null) { return CreateComponent("Space", null, -amount, null, prefab); }
		public IUIView TextLabel(string text = null, GameObject prefab = null) { return CreateComponent("TextLabel", text, -666, null, prefab); }
		public IUIView TextLabelFaded(string text = null, GameObject prefab = null) { return CreateComponent("TextLabel", text, -666, null, prefab).Set("Opacity", 0.45f); }
		public IUIView TextMultiLine(GameObject prefab = null) { return CreateComponent("TextMultiLine", null, -666, null, prefab); }
		/// <summary>
		/// The prefab's "Value" property is bound, and each callback is wrapped so a null OnSubmit
		/// or OnCancel becomes a no-op.
		/// </summary>
		public IUIView InputField(UIBinding binding, Action OnSubmit = null, Action OnCancel = null, GameObject prefab = null)
		{
			var inputView = CreateComponent("InputField", null, -666, null, prefab).Bind("Value", binding) as UIViewBase;
			inputView.SetAction("OnCancel", (o) =>
					{
						if (OnCancel != null)
							OnCancel();
					});
			return inputView
				.SetAction("OnSubmit", (o) =>
					{
						if (OnSubmit != null)
							OnSubmit();
					});
		}

		/// <summary>
		/// Without an override, the header is 30 units of space, a divider, 15 more, and a faded
		/// label plus another 15 only when text is given.
		/// </summary>
		public void SectionHeader(string text = null)
		{
			if (_sectionHeader != null)
				_sectionHeader(this, text);
			else
			{
				Space(30);
				LineDividerWithoutMargins();
				Space(15);
				if (text != null)
				{
					TextLabelFaded(text);
					Space(15);
				}
			}
		}

		/// <summary>
		/// Only affects components and sub-contexts created after this call; the newest override
		/// wins in GetPrefabByNameWithOverrides.
		/// </summary>
		public void AddOverride(string text)
		{
			if (_cfg.overridePrefabs == null)
				_cfg.overridePrefabs = new List<string>();
			_cfg.overridePrefabs.Add(text);
		}
		public IUIView List<T>(IReadOnlyReactiveCollection<T> collection, Action<UIContext, T> setup) where T : class
		{
			return ListInternal(false, collection, setup);
		}
		public IUIView ListScrollable<T>(IReadOnlyReactiveCollection<T> collection, Action<UIContext, T> setup) where T : class
		{
			return ListInternal(true, collection, setup);
		}
		/// <summary>
		/// Each item gets a sub-context that skips the container and shares the group's GameObject,
		/// so item widgets sit directly in the list group. Exceptions from setup are logged rather
		/// than thrown, so one bad item does not stop the rest. The add and remove subscriptions
		/// are owned by the group context and end when it is disposed. The returned UIViewNull does
		/// not expose the group.
		/// </summary>
		IUIView ListInternal<T>(bool scrollable, IReadOnlyReactiveCollection<T> collection, Action<UIContext, T> setupUnsafe) where T : class
		{
			Action<UIContext, T> setup = (a, b) =>
			{
				try
				{
					setupUnsafe(a, b);
				}
				catch (Exception ex)
				{
					Debug.LogWarning("Exception in ListInternal<" + typeof(T).FullName + "> callback\n\n" + ex.Message + "\n\n" + ex.StackTrace);
				}
			};

			var listGroupCtx = (scrollable
									? CreateSubContextScrollable()
									: CreateSubContext()
							   );
			// Items are matched by dictionary key equality. If two equal items are present, only
			// the last context is kept, so one remove disposes only that one.
			var itemToCtx = new Dictionary<T, UIContext>();
			foreach (var el in collection)
			{
				var itemCtx = listGroupCtx.CreateSubContextSkipContainer();
				setup(itemCtx, el);
				itemToCtx[el] = itemCtx;
			}
			listGroupCtx.AddAsSubObject(collection.ObserveAdd().Subscribe(a =>
			{
				// Guards against adds that arrive while the list group has no parent GameObject.
				if (listGroupCtx == null || listGroupCtx._parent == null)
				{
					Debug.LogWarning("ListInternal<T> Trying to add items to a list that is no longer available!");
					return;
				}
				var itemCtx = listGroupCtx.CreateSubContextSkipContainer();
				setup(itemCtx, a.Value);
				itemToCtx[a.Value] = itemCtx;
			}));
			listGroupCtx.AddAsSubObject(collection.ObserveRemove().Subscribe(a =>
			{
				UIContext itemCtx = null;
				// Disposing an item context destroys only the widgets setup created, because it
				// has no container of its own.
				if (itemToCtx.TryGetValue(a.Value, out itemCtx))
				{
					itemCtx.Dispose();
					itemToCtx.Remove(a.Value);
				}
				else
					Debug.LogWarning("ListInternal no such item " + a.Value + " If you use this with value types, you might need to wrap them in nullable!");
			}));
			return new UIViewNull(null);
		}
		/// <summary>
		/// Resetting the column makes the next component start a new row.
		/// </summary>
		public void ColumnLayoutBegin(int columnCount)
		{
			_columnCount = columnCount;
			_curColumn = 0;
		}
		public void ColumnLayoutEnd()
		{
			_columnCount = -1;
		}
		/// <summary>
		/// 99999 columns means every component lands in one row until HorizontalLayoutEnd.
		/// </summary>
		public void HorizontalLayoutBegin()
		{
			_horizontal = true;
			ColumnLayoutBegin(99999);
		}
		public void HorizontalLayoutEnd()
		{
			ColumnLayoutEnd();
			_horizontal = false;
		}

		/// <summary>
		/// Padding settings apply only to components and sub-contexts created afterwards.
		/// </summary>
		public void UseHorizontalPadding(bool paddingEnabled) { _cfg.hPad = paddingEnabled ? HPadDefault : 0; }
		public void UseHorizontalPadding(bool paddingEnabled, int padding) { _cfg.hPad = paddingEnabled ? padding : 0; }
		public void UsePadding(bool paddingEnabled) { _cfg.hPad = paddingEnabled ? HPadDefault : 0; _cfg.vPad = paddingEnabled ? VPadDefault : 0; }
		public void UsePadding(bool paddingEnabled, int padding) { _cfg.hPad = paddingEnabled ? padding : 0; _cfg.vPad = paddingEnabled ? padding : 0; }
		public void UsePadding(bool paddingEnabled, int horizontalPadding, int verticalPadding) { _cfg.hPad = paddingEnabled ? horizontalPadding : 0; _cfg.vPad = paddingEnabled ? verticalPadding : 0; }

		/// <summary>
		/// True in both column mode and horizontal mode.
		/// </summary>
		bool isHorizontal()
		{
			return _columnCount != -1;
		}

		#region Bind and State

		public UIContext Bind(string propertyName, UIBinding newBinding)
		{
			return (UIContext)((IUIView)this).Bind(propertyName, newBinding);
		}
		/// <summary>
		/// Bindings go to the container GameObject; "Active" on a scrollable context targets the
		/// whole scroll view prefab so it hides as one. Contexts from the public constructor or
		/// CreateSubContextSkipContainer have no container set.
		/// </summary>
		IUIView IUIView.Bind(string propertyName, UIBinding newBinding)
		{
			GameObject parent = _uiContextContainer;
			if (_uiContainerPrefabRoot != null && propertyName == "Active")
				parent = _uiContainerPrefabRoot;
			UIViewBase.BindFallback(parent, propertyName, newBinding);
			return this;
		}
		GameObject IUIView.gameObject { get { return _uiContextContainer; } }
		#endregion

		#region Layout1
		public UIContext CreateSubContext()
		{
			return CreateSubContextInternal(false, false);
		}
		public UIContext CreateSubContextScrollable()
		{
			return CreateSubContextInternal(false, true);
		}
		public UIContext CreateSubContextSkipContainer()
		{
			return CreateSubContextInternal(true);
		}
		/// <summary>
		/// There are three modes. Scrollable instantiates ScrollViewGroup and fills its first
		/// child's first child. Plain creates an empty GameObject with layout components.
		/// Skip-container reuses this context's parent. Registering the child in _disposableObjects
		/// lets Clear on this context dispose it.
		/// </summary>
		private UIContext CreateSubContextInternal(bool skipContainer, bool scrollable = false, bool vertical = true)
		{
			GameObject go = _parent;
			GameObject scrollView = null;
			if (!skipContainer)
			{
				if (scrollable)
				{
					scrollView = UnityEngine.Object.Instantiate(GetPrefabByName("ScrollViewGroup")) as GameObject;
					scrollView.transform.SetParent(_parent.transform, false);
					go = scrollView.transform.GetChild(0).transform.GetChild(0).gameObject;
				}
				else
				{
					go = new GameObject();
					go.transform.SetParent(_parent.transform, false);
					MakeSureHasLayouting(go, vertical);
				}
			}
			var ui = new UIContext(this, go);
			if (scrollView != null)
				ui._uiContainerPrefabRoot = scrollView;
			if (!skipContainer)
				ui._uiContextContainer = go;
			_disposableObjects.Add(ui);
			return ui;
		}

		/// <summary>
		/// Only missing components are added; an existing layout group keeps its own settings.
		/// Child heights are controlled but not force-expanded, so each child keeps its preferred
		/// height.
		/// </summary>
		private static void MakeSureHasLayouting(GameObject go, bool vertical = true)
		{
			if (go.GetComponent<RectTransform>() == null)
				go.AddComponent<RectTransform>();
			if (vertical)
			{
				if (go.GetComponent<VerticalLayoutGroup>() == null)
				{
					var group = go.AddComponent<VerticalLayoutGroup>();
					group.childAlignment = TextAnchor.UpperLeft;
					group.childControlHeight = true;
					group.childForceExpandHeight = false;
				}
			}
			else
			{
				if (go.GetComponent<HorizontalLayoutGroup>() == null)
				{
					var group = go.AddComponent<HorizontalLayoutGroup>();
					group.childAlignment = TextAnchor.UpperLeft;
					group.childControlWidth = true;
					group.childControlHeight = true;
					group.childForceExpandHeight = false;
				}
			}
			if (go.GetComponent<ContentSizeFitter>() == null)
				go.AddComponent<ContentSizeFitter>();
		}

		#endregion

		public void AddAsSubObject(IDisposable obj)
		{
			_disposableObjects.Add(obj);
		}

		public void Dispose()
		{
			Cleanup();
		}
		/// <summary>
		/// Besides Clear, it destroys the container and scroll root, which removes any children
		/// under them. A skip-container context has neither, so only its own widgets go and the
		/// shared parent survives.
		/// </summary>
		public void Cleanup()
		{
			Clear();
			if (_uiContextContainer)
			{
				UnityEngine.Object.Destroy(_uiContextContainer);
				_uiContextContainer = null;
			}
			if (_uiContainerPrefabRoot)
			{
				UnityEngine.Object.Destroy(_uiContainerPrefabRoot);
				_uiContainerPrefabRoot = null;
			}

		}
		public void Clear()
		{
			// Disposables go first so nested contexts tear down before this context's GameObjects
			// are destroyed; the context stays usable afterwards.
			for (var i = 0; i < _disposableObjects.Count; i++)
			{
				if (_disposableObjects[i] != null)
					_disposableObjects[i].Dispose();
			}
			_disposableObjects.Clear();

			for (var i = 0; i < _uiObjects.Count; i++)
			{
				UnityEngine.Object.Destroy(_uiObjects[i]);
			}
			_uiObjects.Clear();
		}

		#region Property Updates
		public void OnChanged<T>(IObservable<T> input, Action<T> f)
		{
			// Skip(1) drops the first emission (the current value of a ReactiveProperty), so f
			// runs only on later distinct changes.
			input.Skip(1).DistinctUntilChanged().Subscribe(f).AddTo(this);
		}
		public void SubscribeTo<T>(IObservable<T> input, Action<T> f)
		{
			// Unlike OnChanged, the first value also reaches f.
			input.DistinctUntilChanged().Subscribe(f).AddTo(this);
		}
		public ReactiveProperty<R> Transform<T, R>(IObservable<T> input, Func<T, R> f)
		{
			// Holds default(R) until input emits; a ReactiveProperty input emits on subscribe, so
			// it is filled at once.
			var rValOut = new ReactiveProperty<R>();
			input.Subscribe(x => rValOut.Value = f(x)).AddTo(this);
			return rValOut;
		}
		public ReactiveProperty<T> PropertyFromObservable<T>(IObservable<T> input)
		{
			return Transform(input, x => x);
		}
		public ReactiveProperty<T> GlobalProperty<T>(string structName, string propertyName)
		{
			return PropertyFromObservable(ReactiveStruct.ObserveGlobalValue<T>(structName, propertyName));
		}

		public ReactiveProperty<R> Combine<T1, T2, R>(ReactiveProperty<T1> input1, ReactiveProperty<T2> input2, Func<T1, T2, R> f)
		{
			var rValOut = new ReactiveProperty<R>();
			// input1 skips its first emission because input2's subscription already computes the
			// initial result. With CombineOr, true and false give true once at subscribe, then
			// again on each distinct change of either input.
			input1.Skip(1).DistinctUntilChanged().Subscribe(x => rValOut.Value = f(input1.Value, input2.Value)).AddTo(this);
			input2.DistinctUntilChanged().Subscribe(x => rValOut.Value = f(input1.Value, input2.Value)).AddTo(this);
			return rValOut;
		}

		public ReactiveProperty<bool> CombineOr(ReactiveProperty<bool> input1, ReactiveProperty<bool> input2)
		{
			return Combine(input1, input2, (a, b) => a || b);
		}
		public ReactiveProperty<bool> CombineAnd(ReactiveProperty<bool> input1, ReactiveProperty<bool> input2)
		{
			return Combine(input1, input2, (a, b) => a && b);
		}
		public ReactiveProperty<bool> Not(ReactiveProperty<bool> input1)
		{
			return Transform(input1, (x) => !x);
		}
		#endregion

		public struct Translated
		{
			public string String;

			/// <summary>
			/// Lets a plain string be passed wherever Translated is expected.
			/// </summary>
			public static implicit operator Translated(string str)
			{
				return new Translated { String = str };
			}
		}


		/// <summary>
		/// The size rule is: -666 means none; 0 or more means a fixed height, or a fixed width in
		/// column mode; below 0 means a flexible weight of its magnitude.
		/// </summary>
		IUIView CreateComponent(string typeName, string text_translated, float size, Action OnClick, GameObject prefab, UIBinding binding = default(UIBinding), object radioButtonOptionValue = null, UIBinding textBinding = default(UIBinding), string iconName = null, Range sliderRange = default(Range))
		{
			GameObject parent = _parent;
			if (isHorizontal())
			{
				// A new row starts at column 0. Its padding is overwritten only for values that
				// differ from the defaults, and it goes into the destroy list.
				if (_curColumn == 0)
				{
					_curTableRow = UnityEngine.Object.Instantiate(GetPrefabByName("TableRowGroup")) as GameObject;
					if (_cfg.hPad != HPadDefault || _cfg.vPad != VPadDefault)
					{
						var hl = _curTableRow.GetComponent<HorizontalLayoutGroup>();
						var padding = hl.padding;
						if (_cfg.hPad != HPadDefault)
						{
							padding.left = _cfg.hPad;
							padding.right = _cfg.hPad;
						}
						if (_cfg.vPad != VPadDefault)
						{
							padding.top = _cfg.vPad;
							padding.bottom = _cfg.vPad;
						}
						hl.padding = padding;
					}
					_uiObjects.Add(_curTableRow);
					_curTableRow.transform.SetParent(_parent.transform, false);
				}
				parent = _curTableRow;
				// With 3 columns, components 1 to 3 share a row and the 4th resets the column to 0
				// and opens a new row.
				_curColumn++;
				if (_curColumn >= _columnCount)
					_curColumn = 0;
			}

			// An explicit prefab bypasses override lookup.
			if (prefab == null)
			{
				prefab = GetPrefabByNameWithOverrides(typeName);
				// Returns null before instantiating, though a table row may already have been
				// created and the column advanced.
				if (prefab == null)
					return null;
			}

			IUIView view = null;
			var go = UnityEngine.Object.Instantiate(prefab) as GameObject;
			_uiObjects.Add(go);
			if (typeName == "Slider")
			{
				var slider = go.GetComponent<VRUISliderBinding>();
				if (sliderRange.Min == 0 && sliderRange.Max == 0)
					sliderRange = new Range(0, 1);
				slider.SliderMin = sliderRange.Min;
				slider.SliderMiddle = sliderRange.Middle;
				slider.SliderMax = sliderRange.Max;
				if (binding.Defined()) slider.SliderValue.ChangeBinding(binding);
				if (textBinding.Defined()) slider.Text.ChangeBinding(textBinding);
				view = slider;
			}
			else
			{
				var button = go.GetComponent<VRUIButtonBinding>();
				if (button != null)
				{
					button.OnButtonClicked = OnClick;
					if (radioButtonOptionValue != null)
					{
						button.UseAsRadioButton = true;
						// The option value is stored as its string form.
						button.RadioButtonValue = radioButtonOptionValue.ToString();
					}
					if (binding.Defined()) button.ButtonValue.ChangeBinding(binding);
					if (textBinding.Defined()) button.Text.ChangeBinding(textBinding);
					if (iconName != null) button.Set("Icon", iconName);
					view = button;
				}
			}
			if (size != -666 && size >= 0)
			{
				// Applied before the LayoutElement is built, so the requested size becomes the min
				// and preferred size below.
				var sd = (((RectTransform)go.transform).sizeDelta);
				if (isHorizontal())
					sd.x = size;
				else
					sd.y = size;
				((RectTransform)go.transform).sizeDelta = sd;
			}
			go.transform.SetParent(parent.transform, false);
			if (view == null)
				view = go.GetComponent<IUIView>();

			// TextMultiLine prefabs keep whatever layout setup they have.
			if (typeName != "TextMultiLine")
			{
				var le = go.GetComponent<LayoutElement>();
				// Only a newly added LayoutElement gets min and preferred sizes from the
				// RectTransform; an existing one keeps its values. Widths are fixed only in
				// horizontal mode.
				if (le == null)
				{
					le = go.AddComponent<LayoutElement>();
					if (isHorizontal() && _horizontal)
					{
						var w = go.GetComponent<RectTransform>().sizeDelta.x;
						le.minWidth = w;
						le.preferredWidth = w;
					}
					var h = go.GetComponent<RectTransform>().sizeDelta.y;
					le.minHeight = h;
					le.preferredHeight = h;
				}

				if (isHorizontal())
				{
					// In column mode every cell gets weight 1, so columns share the row width
					// equally.
					if (!_horizontal)
						le.flexibleWidth = 1;
					if (view != null)
					{
						// The view's first child is stretched to the cell edges horizontally; this
						// assumes the view has at least one child.
						var rt = view.gameObject.transform.GetChild(0).GetComponent<RectTransform>();
						rt.offsetMin = new Vector2(0, rt.offsetMin.y);
						rt.offsetMax = new Vector2(0, rt.offsetMax.y);
					}
				}
				else
				{
					if (view != null && _cfg.hPad != HPadDefault)
					{
						var rt = view.gameObject.transform.GetChild(0).GetComponent<RectTransform>();
						rt.offsetMin = new Vector2(_cfg.hPad, rt.offsetMin.y);
						rt.offsetMax = new Vector2(-_cfg.hPad, rt.offsetMax.y);
					}
					if (view != null && _cfg.vPad != VPadDefault)
					{
						var rt = view.gameObject.transform.GetChild(0).GetComponent<RectTransform>();
						// When vertical padding differs, both axes are set, with x taken from hPad
						// even if hPad is the default.
						rt.offsetMin = new Vector2(_cfg.hPad, _cfg.vPad);
						rt.offsetMax = new Vector2(-_cfg.hPad, -_cfg.vPad);
					}
				}
				bool flex = size != -666 && size < 0;
				if (flex)
				{
					if (isHorizontal())
						le.flexibleWidth = -size;
					else
						le.flexibleHeight = -size;
				}
				if (typeName == "Space")
				{
					if (flex)
					{
						// A flexible space collapses to 0 and takes only leftover room.
						if (isHorizontal())
						{
							le.minWidth = 0;
							le.preferredWidth = 0;
						}
						else
						{
							le.minHeight = 0;
							le.preferredHeight = 0;
						}
					}
					else
					{
						// A fixed space is never smaller than 3 units.
						if (isHorizontal())
							le.minWidth = 3;
						else
							le.minHeight = 3;
					}
				}
			}


			if (text_translated != null)
			{
				if (view == null)
					view = go.AddComponent<VRUITextBinding>();
				view.Set("Text", text_translated);
			}
			if (view == null)
				view = go.AddComponent<UIViewBase>();
			return view;
		}

		public void DestroyOnClear(GameObject o)
		{
			_uiObjects.Add(o);
		}
		public void DisposeOnClear(IDisposable o)
		{
			_disposableObjects.Add(o);
		}

		/// <summary>
		/// Takes a ref so the caller's field is cleared, and a second call does nothing.
		/// </summary>
		public static void DisposeAndSetToNull<T>(ref T r) where T : class, System.IDisposable
		{
			if (r != null)
			{
				r.Dispose();
				r = null;
			}
		}

		/// <summary>
		/// Shared by all contexts and never emptied by this class.
		/// </summary>
		static Dictionary<string, GameObject> _cache = new Dictionary<string, GameObject>();
		/// <summary>
		/// The GameObject a sub-context created to hold its widgets; Cleanup destroys it.
		/// </summary>
		GameObject _uiContextContainer;
		/// <summary>
		/// The instantiated scroll view prefab of a scrollable sub-context.
		/// </summary>
		GameObject _uiContainerPrefabRoot;
		/// <summary>
		/// The row that column-layout cells are parented to until the column wraps.
		/// </summary>
		GameObject _curTableRow;

		static object GetDefaultValue(Type t)
		{
			if (t.IsValueType)
				return Activator.CreateInstance(t);
			return null;
		}
		/// <summary>
		/// Failure is logged and the type's default is returned. For example, "abc" to int gives 0,
		/// and null to a value type gives its zero value.
		/// </summary>
		public static object ChangeTypeNoExp(object val, Type t, string failReference = "unknown")
		{
			try
			{
				return Convert.ChangeType(val, t);
			}
			catch (Exception ex)
			{
				Debug.Log("ChangeTypeNoExp() conversion failed for " + failReference + " str:" + val + " (to" + t + ") " + ex.Message);
			}
			return GetDefaultValue(t);
		}

		/// <summary>
		/// Same fallback, but default(T), so a failed conversion to string gives null.
		/// </summary>
		public static T ChangeTypeNoExp<T>(object val, string failReference = "unknown")
		{
			var t = typeof(T);
			try
			{
				return (T)Convert.ChangeType(val, t);
			}
			catch (Exception ex)
			{
				Debug.Log("ChangeTypeNoExp() conversion failed for " + failReference + " str:" + val + " (to" + t + ") " + ex.Message);
			}
			return default(T);
		}

	}

}
