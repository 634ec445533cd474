/*
 * Builds a demo side panel from code after the component is enabled, and releases it when the
 * component is disabled. OnEnable schedules CreateTestPanel on a short timer. That method creates
 * the panel, a header row with a close button, and three tab buttons that all write into one
 * ReactiveProperty. It also creates a scrollable subcontext that a subscription refills from
 * scratch each time the selected tab changes. The close button deactivates the GameObject, which
 * runs OnDisable and disposes the panel, so enabling again builds a fresh one.
 */
using System;
using System.Linq;
using UIFromCode;
using UnityEngine;
using UniRx;

public class UIFromCodeTest : MonoBehaviour {
	/// <summary>
	/// Passed as leftSide to CreateSidePanel, and width goes along as the second argument.
	/// </summary>
	public bool isLeft = true;
	public int width = 350;
	/// <summary>
	/// An empty string means no override is added; any other text is passed to AddOverride right
	/// after the panel is created.
	/// </summary>
	public string overridePrefix = "";

	/// <summary>
	/// Non-null only while a panel exists, so a second CreateTestPanel call returns early instead
	/// of building another panel.
	/// </summary>
	UIContext _panel = null;

	/// <summary>
	/// Nulling the field after Dispose lets the next OnEnable build a new panel instead of stopping
	/// at the guard in CreateTestPanel.
	/// </summary>
	private void OnDisable() {
		if (_panel != null) {
			_panel.Dispose();
			_panel = null;
		}
	}

	/// <summary>
	/// Defers panel creation by 0.01 seconds through a UniRx timer. AddTo(this) ties the timer
	/// subscription to this component's GameObject, so it is disposed when that object is
	/// destroyed.
	/// </summary>
	private void OnEnable() {
		Observable.Timer( TimeSpan.FromSeconds(0.01f) ).Subscribe<long>(
			_ => {
				CreateTestPanel();
			}
		).AddTo(this);
	}

	/// <summary>
	/// Callback of the header close button. SetActive(false) makes Unity call OnDisable, which
	/// disposes the panel.
	/// </summary>
	void Deactivate() {
		gameObject.SetActive(false);
	}

	void CreateTestPanel() {	
		if (_panel != null) {
			return;
		}

		_panel = UIFromCode.UISystem.CreateSidePanel(leftSide: isLeft, width, null);
	
		// Override, as an optional parameter
		if (overridePrefix != "" ) {
			_panel.AddOverride(overridePrefix);
		}

		var sc1 = _panel.CreateSubContext();
		sc1.Set("BgColor", "111111");
		sc1.UsePadding(true, 10);

		sc1.HorizontalLayoutBegin();
			sc1.Space(25);
			sc1.SpaceFill();
			sc1.TextMultiLine().Set("Text", "UI Test");
			sc1.SpaceFill();
			// Mini close panel in stacked context
			sc1.IconButton("Close", "Navigate_Close", Deactivate)
					.Set("Size", 25.0f)
					.Set("Opacity", 0.3f);
		sc1.HorizontalLayoutEnd();

		// radioSelection starts at 0, which matches none of the values 1, 2 and 3 used by the
		// controls below. tabSelection starts at "Tab1", so the first tab's content is the initial
		// selection.
		var slider = new ReactiveProperty<float>();
		var radioSelection = new ReactiveProperty<float>();
		var tabSelection = new ReactiveProperty<string>("Tab1");

		_panel.Space(15);

		_panel.ColumnLayoutBegin(3);
			_panel.TabButton("First", tabSelection, "Tab1");
			_panel.TabButton("Second", tabSelection, "Tab2");
			_panel.TabButton("Third", tabSelection, "Tab3");
		_panel.ColumnLayoutEnd();

		// Created once and captured by the tab handler below, which refills this same context
		// rather than making a new one per switch.
		var ui = _panel.CreateSubContextScrollable();
		

		// All contexts down here are cleared each time the selection changes
		_panel.SubscribeTo<string>( tabSelection, (string selection) => {
			
			ui.Clear(); // Clear the context
			
			if (selection == "Tab1") {

				ui.Space(15);

				ui.Button( "Hello World", () => {
					Debug.Log("Clicked button");
				});
				ui.Checkbox("Show Sliders", "UI/TestBool");
				
				// Binds the subcontext's Active property to the same UI/TestBool key that the
				// checkbox above uses, tying all four sliders below to that checkbox.
				var subcontext = ui.CreateSubContext().Bind("Active", "UI/TestBool" );
				subcontext.Space(15);
				// All four sliders share the UI/TestFloat key and differ only in the Range passed.
				subcontext.Slider("Slider A", "UI/TestFloat" );
				subcontext.Space(15);
				subcontext.Slider("Slider B (-1 to 1)", "UI/TestFloat", new Range(-1,1) );

				subcontext.Space(15);
				subcontext.Slider("Slider C (0 to 0.5 to 5)", "UI/TestFloat", new Range(0,0.5f,5.0f) );

				// Examples dynamically changing text

				subcontext.Space(15);
				// For a value of 0.12345, the label reads "Slider with value: 0.12", because
				// RoundToInt(12.345) is 12 and 12 / 100.0f is 0.12.
				subcontext.Slider("<Slider with value>", "UI/TestFloat", new Range(-1,0,5) )
					.Bind("Text", ui.Transform<float, string>( ui.GlobalProperty<float>("UI", "TestFloat"),
						
						// Snap to fixed decimals, to avoid floating point mismatch problems
						(float val) => ("Slider with value: " + (Mathf.RoundToInt(val*100) / 100.0f)) ));

				ui.SectionHeader("Check boxes:");
				ui.Checkbox("Checkbox 1", "UI/TestBool2");
				ui.Checkbox("Checkbox 2", "UI/TestBool3");
				
				ui.SectionHeader("Radio buttons:");
				// Every radio, tab and icon control in this tab writes radioSelection with 1, 2 or
				// 3, so all these groups share one selection rather than each keeping its own.
				ui.RadioButton("Number 1", radioSelection, 1f);
				ui.RadioButton("Number 2", radioSelection, 2f);
				ui.RadioButton("Number 3", radioSelection, 3f);

				ui.SectionHeader("Radio buttons, as buttons:");
				ui.ColumnLayoutBegin(3);

				ui.RadioButtonAsButton("One", radioSelection, 1f);
				ui.RadioButtonAsButton("Two", radioSelection, 2f);
				ui.RadioButtonAsButton("Three", radioSelection, 3f);

				ui.ColumnLayoutEnd();
				
				// as buttons
				ui.SectionHeader("Tab buttons:");
				ui.ColumnLayoutBegin(3);
				
				ui.TabButton("One", radioSelection, 1f);
				ui.TabButton("Two", radioSelection, 2f);
				ui.TabButton("Three", radioSelection, 3f);

				ui.ColumnLayoutEnd();

				// as a helpful way to switch between different pages
				ui.SectionHeader("Tab buttons, as icon bouttons:");

				ui.ColumnLayoutBegin(3);
				
				ui.TabButtonAsIconButton("One", "Navigate_Prev", radioSelection, 1f );
				ui.TabButtonAsIconButton("Two", "Navigate_Next", radioSelection, 2f );
				ui.TabButtonAsIconButton("Three", "Navigate_Menu", radioSelection, 3f );

				ui.ColumnLayoutEnd();

				ui.SectionHeader("Tab buttons, as icon bouttons with labels:");

				ui.ColumnLayoutBegin(3);
				
				ui.TabButtonAsIconButtonWithLabel("One", "Navigate_Prev", radioSelection, 1f );
				ui.TabButtonAsIconButtonWithLabel("Two", "Navigate_Next", radioSelection, 2f );
				ui.TabButtonAsIconButtonWithLabel("Three", "Navigate_Menu", radioSelection, 3f );

				ui.ColumnLayoutEnd();

				ui.SectionHeader("Radio buttons, as buttons (vertical):");
				ui.RadioButtonAsButton("One", radioSelection, 1f);
				ui.RadioButtonAsButton("Two", radioSelection, 2f);
				ui.RadioButtonAsButton("Three", radioSelection, 3f);
			} // Tab 1
			
			// Tab 2
			if (selection == "Tab2") {

				ui.SectionHeader("Icon Menu:");

				// c2 and ctx each get their own subcontext with a black background and padding of
				// 10, so each icon row sits in its own box.
				var c2 = ui.CreateSubContext();
				c2.Set("BgColor", "000000");
				c2.UsePadding(true, 10);

				c2.HorizontalLayoutBegin();
					c2.SpaceFill();
					c2.IconButton("Prev", "Navigate_Prev", () => { Debug.Log("Hello 1..."); }).Set("Size", 55.0f);
					c2.IconButton("Next", "Navigate_Next", () => { Debug.Log("Hello 2..."); }).Set("Size", 55.0f);
					c2.IconButton("Menu", "Navigate_Menu", () => { Debug.Log("Hello 3..."); }).Set("Size", 55.0f);
					c2.IconButton("Close", "Navigate_Close", () => { Debug.Log("Hello 4..."); }).Set("Size", 55.0f);

					c2.SpaceFill();
				c2.HorizontalLayoutEnd();

				ui.SectionHeader("Icon Menu with labels:");

				var ctx = ui.CreateSubContext();
				ctx.Set("BgColor", "000000");
				ctx.UsePadding(true, 10);

				ctx.ColumnLayoutBegin(4);
					ctx.IconButtonWithLabel("Previous", "Navigate_Prev", () => { Debug.Log("Hello 1..."); });
					ctx.IconButtonWithLabel("Next", "Navigate_Next", () => { Debug.Log("Hello 2..."); });
					ctx.IconButtonWithLabel("Hamburger", "Navigate_Menu", () => { Debug.Log("Hello 3..."); });
					ctx.IconButtonWithLabel("Fish & chips", "Navigate_Close", () => { Debug.Log("Hello 4..."); });
				ctx.ColumnLayoutEnd();
				
			} // tab 2
		   
			// Tab 3
			if (selection == "Tab3") {

				ui.SectionHeader("Scollable List Test");

				var col = new ReactiveCollection<string>();
				// Enumerable.Range(1,10) yields 1 to 10, so the list starts with "number 1" to
				// "number 10". The interval below then appends a "time" entry each second.
				Enumerable.Range(1,10).ToList().ForEach( x => col.Add("number " + x) );

				// The builder lambda takes a context and one string item, and adds a button that
				// logs that item when clicked.
				ui.ListScrollable<string>(
					col,
					(UIContext ctx, string str) => {
						ctx.Button(str, () => { Debug.Log("Hi " + str); });
					}
				);

				// keep the subscrition to this task
				ui.DisposeOnClear(
					Observable.Interval( TimeSpan.FromSeconds(1.0f) )
							.Subscribe( x => { col.Add("time " + Time.realtimeSinceStartup ); } ) );
			} // tab 3
		});
	}

}
