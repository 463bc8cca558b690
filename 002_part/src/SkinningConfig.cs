/*
 * Turns each child of a player's "Skinning" object into a config, chosen by its name prefix. The
 * config decides which of that child's own children are shown and, for single choices, which
 * material they use. Each config can build a row of widgets on a canvas, copy its choice to and
 * from them, and write or read it as lines of a shared text stream. Rows stack downward from a
 * static layout position that each createUIElements call advances. Bound widget listeners read
 * changes back and set UIWasTouched.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using System.IO;

public abstract class SkinningConfig {

	/// <summary>
	/// This is the vertical step between dropdown rows in canvas units; toggle rows use 24 instead.
	/// </summary>
	public static int LINE_SIZE = 19;

	/// <summary>
	/// This position is shared while one player's list is built. createForPlayer resets it, and
	/// each config created with a canvas returns where the next row starts. From (0,0), two SGL_
	/// rows put the third at (0,-38).
	/// </summary>
	static private Vector2 anchorPos = Vector2.zero;

	private SoccerPlayer player;

	public string name;

	private static string prefix;

	public Canvas canvas;

	public Transform component;

	/// <summary>
	/// Every change handler sets this, and Single.setValuesToUI also sets it when it finds the
	/// saved material. Only outside code clears it.
	/// </summary>
	public bool UIWasTouched = false;

	public abstract void applyToComponent();
	public abstract Vector2 createUIElements(Vector2 pos);
	public abstract void getValuesFromUI();
	public abstract void setValuesToUI();
	public abstract void bindEvents();
	public abstract void unbindEvents();

	public abstract void save(StreamWriter stream);
	public abstract void load(StreamReader stream);
	public abstract void loadDefault();

	/// <summary>
	/// Both overloads ignore the passed value and read the whole state back from the widgets. This
	/// int overload fits dropdown events; the bool one fits toggle events.
	/// </summary>
	public void onUIChanged(int newValue) {
		this.getValuesFromUI();
		UIWasTouched = true;
		Debug.Log("UIChanged: "+this.name);		
	}

	public void onUIChanged(bool newValue) {
		this.getValuesFromUI();
		UIWasTouched = true;
	}	

	public static SkinningConfig CreateFromTransform(Transform t, SoccerPlayer p=null, Canvas c=null) {

		SkinningConfig res=null;

		// The three prefixes differ, so at most one test matches. A name with none of them gives
		// null, and the caller skips that child.
		if(t.gameObject.name.StartsWith(SkinningConfig_Single.prefix)) {
			res = new SkinningConfig_Single(t);
		}

		if(t.gameObject.name.StartsWith(SkinningConfig_Optional.prefix)) {
			res = new SkinningConfig_Optional(t);
		}	

		if(t.gameObject.name.StartsWith(SkinningConfig_All.prefix)) {
			res = new SkinningConfig_All(t);
		}		

		if(res != null) {
			res.player = p;
			res.component = t;
			res.name = t.gameObject.name;

			// UI is built only with a canvas, after canvas and component are set, because
			// createUIElements uses both. Its return value becomes the start of the next row.
			if(c != null) {
				res.canvas = c;
				anchorPos = res.createUIElements(anchorPos);
			}
		}

		return res;
	}	

	public static List<SkinningConfig> createForPlayer(SoccerPlayer player, Canvas c, Vector2 anchorPos) {
		SkinningConfig.anchorPos = anchorPos;
		List<SkinningConfig> result = new List<SkinningConfig>();
		// The player must have a direct child named "Skinning". Only that child's direct children
		// become configs, in sibling order, and that order also fixes the line order of the save
		// file.
		Transform skinTransform = player.transform.Find("Skinning");
		int size = skinTransform.childCount;

		for(int i = 0; i < size; i++) {
			SkinningConfig conf = SkinningConfig.CreateFromTransform(skinTransform.GetChild(i), player, c);
			if(conf != null) {
				result.Add(conf);
			}
		}

		return result;
	}

	protected SkinningConfig() {

	}

}

public class SkinningConfig_Single : SkinningConfig {

	public static string prefix = "SGL_";

	/// <summary>
	/// These are the name of the chosen child object and of its material, the two lines this config
	/// writes.
	/// </summary>
	private string selectedValue;
	private string selectedMaterial;

	private List<string> itemOptions;

	private Material defaultMaterial;

	private TMP_Dropdown myDropdown;
	private TMP_Dropdown materialDropdown;

	// SAVE
	public override void save(StreamWriter stream) {
		stream.WriteLine(selectedValue);
		stream.WriteLine(selectedMaterial);
	}	

	public override void load(StreamReader stream) {
		// Reads exactly the two lines save wrote. At the end of the stream both become null, and
		// then no child's name matches, so applyToComponent hides them all.
		selectedValue = stream.ReadLine();
		selectedMaterial = stream.ReadLine();
	}	

	public override void loadDefault() {
		// The default shows the first child. "DefaultMaterial" marks that the mesh keeps its own
		// material.
		selectedValue = component.GetChild(0).gameObject.name;
		selectedMaterial = "DefaultMaterial";
	}	

	public override void applyToComponent() {
		int size = component.childCount;

		for(int i = 0; i < size; i++) {
			var t = component.GetChild(i);
			// Children whose name equals selectedValue are shown; the rest are hidden.
			if(t.gameObject.name == selectedValue) {
				
				// SHOW
				t.gameObject.SetActive(true);

				// APPLY MATERIAL
				if(selectedMaterial != "DefaultMaterial" && selectedMaterial != "") {
					applyMaterial(getMaterialsPath()+selectedMaterial);
				}

			} else {
				// HIDE
				t.gameObject.SetActive(false);
			}
		}
	}

	private string getMaterialsPath() {
		// For example, config "SGL_Hair" with item "Long" gives
		// "Materials/Skinning/SGL_Hair/Long/"; the material name is appended to this.
		return "Materials/Skinning/"+name+"/"+selectedValue+"/";
	}

	private void applyMaterial(string materialPath) {
		// A missing asset yields null. Only a warning is logged, and no renderer changes.
		Material myMaterial = Resources.Load<Material>(materialPath);
		if(myMaterial==null) {
			Debug.LogWarning("Skin material not found: "+materialPath);
			return;
		}

		for(int i = 0; i < component.childCount; i++) {
			if(component.GetChild(i).name == selectedValue) {
				// The chosen child needs a SkinnedMeshRenderer to take the material.
				component.GetChild(i).GetComponent<SkinnedMeshRenderer>().material = myMaterial;
			}
		}
	}

	// UI
	public override Vector2 createUIElements(Vector2 pos) {

		TMP_Dropdown src = Resources.Load<TMP_Dropdown>("Prefabs/UI/DropDown");

		// The item dropdown sits 120 units right of the label. The material dropdown sits 190
		// further and starts hidden until refreshMaterialDropdown finds materials.
		myDropdown = GameObject.Instantiate(src);
		myDropdown.AddOptions(itemOptions);
		myDropdown.transform.SetParent(canvas.transform);
		myDropdown.gameObject.SetActive(true);
		myDropdown.GetComponent<RectTransform>().anchoredPosition = pos+new Vector2(120,0);	

		materialDropdown = GameObject.Instantiate(src);
		materialDropdown.transform.SetParent(canvas.transform);
		materialDropdown.gameObject.SetActive(false);
		materialDropdown.GetComponent<RectTransform>().anchoredPosition = pos+new Vector2(120+190,0);

		TMP_Text t = GameObject.Instantiate(Resources.Load<TMP_Text>("Prefabs/UI/Text"));
		// Substring(4) drops the four-character prefix, so "SGL_Hair" is labelled "Hair".
		t.text = component.name.Substring(4);
		t.transform.SetParent(canvas.transform);
		t.gameObject.SetActive(true);
		t.GetComponent<RectTransform>().anchoredPosition = pos;		

		// The next row starts LINE_SIZE lower, e.g. (0,-19) after a row at (0,0).
		return pos+new Vector2(0, -LINE_SIZE);
	}

	public override void bindEvents() {
		myDropdown.onValueChanged.AddListener(onItemChanged);
		materialDropdown.onValueChanged.AddListener(onMaterialChanged);
	}

	public List<string> getMaterialsList() {

		List<string> result = new List<string>();

		Debug.Log("Listing materials for: "+name +" -> " + selectedValue);

		try {
		    // Reads the materials loaded from Resources, which a build holds too; a missing folder
		    // gives an empty list.
		    foreach(Material mat in Resources.LoadAll<Material>(getMaterialsPath().TrimEnd('/'))) {
		    	result.Add(mat.name);
		    }

		}
		catch(Exception e) {
			Debug.Log(e.Message);	
		}

	    // An empty result becomes null, which refreshMaterialDropdown reads as "no materials" and
	    // hides the dropdown.
	    if(result.Count == 0)
	    	return null;

    	return result;
	}

	public void refreshMaterialDropdown() {
		var materials = getMaterialsList();
		if(materials == null) {
			// No options left, so no material of the previous item is read back.
			materialDropdown.options.Clear();
			materialDropdown.gameObject.SetActive(false);
		} else {
			materialDropdown.options.Clear();
			materialDropdown.AddOptions(materials);
			// The index stays within the new, maybe shorter, list.
			materialDropdown.SetValueWithoutNotify(Mathf.Min(materialDropdown.value, materials.Count-1));
			materialDropdown.gameObject.SetActive(true);
		}
	}

	public void onMaterialChanged(int newMaterialId) {
		onUIChanged(true);
	}

	public void onItemChanged(int newItemId) {
		onUIChanged(true);
		// The material list depends on the chosen item, so it is rebuilt after the item values are
		// read, and the material is read again from it.
		refreshMaterialDropdown();
		getValuesFromUI();
	}

	public override void unbindEvents() {
		myDropdown.onValueChanged.RemoveAllListeners();
		materialDropdown.onValueChanged.RemoveAllListeners();		
	}

	public override void getValuesFromUI() {
		// The option text is stored rather than the index, and setValuesToUI matches by text, so
		// saved values are item names.
		selectedValue = myDropdown.options[myDropdown.value].text;
		// An empty material dropdown gives "", which applyToComponent treats like the default
		// material.
		if(materialDropdown.options.Count == 0) {
			selectedMaterial = "";	
		} else {
			selectedMaterial = materialDropdown.options[materialDropdown.value].text;
		}
	}

	public override void setValuesToUI() {
		// If the saved item is not among the options, the dropdown keeps its current index.
		// Setting value fires onValueChanged while listeners are bound.
		for(int i=0; i<myDropdown.options.Count; i++) {
			if(selectedValue == myDropdown.options[i].text) {
				myDropdown.value = i;
			}
		}

		// The material list depends on the item just selected, so it is rebuilt before the saved
		// material is looked up.
		refreshMaterialDropdown();

		// SELECT THE SELECTED MATERIAL
		bool foundMaterial = false;
		for(int i=0; i<materialDropdown.options.Count; i++) {
			if(selectedMaterial == materialDropdown.options[i].text) {
				materialDropdown.value = i;
				foundMaterial = true;
			}
		}

		// A saved material not offered for this item becomes "", so the mesh keeps its own
		// material the next time it is applied.
		if(!foundMaterial) {
			selectedMaterial = "";
		} else this.UIWasTouched = true;

	}	

	// CONSTRUCTOR
	public SkinningConfig_Single(Transform t) {
		// Every child starts hidden, and its name becomes an option in sibling order.
		int size = t.childCount;

		itemOptions = new List<string>();

		for(int i = 0; i < size; i++) {
			GameObject obj = t.GetChild(i).gameObject;
			obj.SetActive(false);
			itemOptions.Add(obj.name);
		}
	}

}

/// <summary>
/// Lets any subset of the children be shown, one toggle per child.
/// </summary>
public class SkinningConfig_Optional : SkinningConfig {

	public static string prefix = "OPT_";

	private List<string> itemOptions;
	private List<string> selectedOptions;
	private List<Toggle> toggles;

	// SAVE
	public override void save(StreamWriter stream) {

		// The format is a count line, then one name per line: choosing "Cap" and "Glasses" writes
		// "2", "Cap", "Glasses".
		stream.WriteLine(selectedOptions.Count);
		foreach(string opt in selectedOptions) {
			stream.WriteLine(opt);
		}
	}	

	public override void load(StreamReader stream) {
		var firstLine = stream.ReadLine();
		selectedOptions = new List<string>();
		// A null first line at the end of the stream leaves nothing selected. Int32.Parse throws
		// on a line that is not a number.
		if(firstLine != null) {
			int size = Int32.Parse(firstLine);
			for(int i=0; i<size; i++) {
				selectedOptions.Add(stream.ReadLine());
			}
		}
	}	

	public override void loadDefault() {
		selectedOptions = new List<string>();
	}	

	public override void applyToComponent() {
		int size = component.childCount;

		// Each child is hidden, then shown again if its name is in selectedOptions. Names with no
		// matching child have no effect.
		for(int i = 0; i < size; i++) {
			Transform t = component.GetChild(i);

			// HIDE
			t.gameObject.SetActive(false);

			foreach(string opt in selectedOptions) {
				if(t.gameObject.name == opt) {

					// SHOW
					t.gameObject.SetActive(true);

				}
			}
		}
	}		

	// UI
	public override Vector2 createUIElements(Vector2 anchorPos) {

		// CREATE TEXT
		TMP_Text t = GameObject.Instantiate(Resources.Load<TMP_Text>("Prefabs/UI/Text"));
		t.text = component.name.Substring(4);
		t.transform.SetParent(canvas.transform);
		t.gameObject.SetActive(true);
		t.GetComponent<RectTransform>().anchoredPosition = anchorPos;

		// CREATE TOGGLES
		bool leftSide = true;
		int toggleAreaOffset = 120;
		foreach(var item in itemOptions) {
			var tog = GameObject.Instantiate(Resources.Load<Toggle>("Prefabs/UI/Toggle"));
			tog.transform.SetParent(canvas.transform);
			tog.GetComponent<RectTransform>().anchoredPosition = anchorPos+new Vector2(toggleAreaOffset+(leftSide?0:160),0);
			tog.gameObject.SetActive(true);
			// The toggle prefab's second child holds the label. The toggle's object name is set to
			// the item, because getValuesFromUI and setValuesToUI match by it.
			tog.transform.GetChild(1).GetComponent<Text>().text = item;
			tog.name = item;
			if(!leftSide) {
				anchorPos.y -= 24;
			}
			toggles.Add(tog);
			leftSide = !leftSide;
		}

		// A last row holding only a left toggle, or the label alone, takes its line too.
		if(!leftSide || itemOptions.Count == 0) {
			anchorPos.y -= 24;
		}

		return anchorPos;
	}

	public override void getValuesFromUI() {

		// The selection is rebuilt from scratch in toggle order, so nothing from the previous list
		// survives.
		selectedOptions = new List<string>();
		foreach(var tog in toggles) {
			if(tog.isOn) {
				selectedOptions.Add(tog.name);
			}
		}

	}

	public override void setValuesToUI() {
		// All toggles are cleared first, so a saved name with no matching toggle selects nothing.
		foreach(var tog in toggles) {
			tog.isOn = false;
		}
		
		foreach(string opt in selectedOptions) {
			foreach(var tog in toggles) {
				if(tog.name == opt) {
					tog.isOn = true;
				}
			}
		}
	}

	public override void bindEvents() {
		foreach(var tog in toggles) {
			// The bool onUIChanged overload matches the toggle's value-changed event.
			tog.onValueChanged.AddListener(onUIChanged);
		}
	}

	public override void unbindEvents() {
		foreach(var tog in toggles) {
			tog.onValueChanged.RemoveAllListeners();
		}
	}	

	// CONSTRUCTOR
	public SkinningConfig_Optional(Transform t) {
		int size = t.childCount;

		itemOptions = new List<string>();
		// The list must exist before createUIElements adds toggles to it.
		toggles = new List<Toggle>();

		for(int i = 0; i < size; i++) {
			GameObject obj = t.GetChild(i).gameObject;
			obj.SetActive(false);
			itemOptions.Add(obj.name);
		}
	}

}

/// <summary>
/// Shows or hides all children together, chosen by a Yes/No dropdown.
/// </summary>
public class SkinningConfig_All : SkinningConfig {

	public static string prefix = "ALL_";

	private bool groupSelectedYN;
	private List<string> itemOptions;

	private TMP_Dropdown myDropdown;

	// SAVE
	public override void save(StreamWriter stream) {
		stream.WriteLine(this.groupSelectedYN ? "Y" : "N");
	}	

	public override void load(StreamReader stream) {
		// Anything but exactly "Y", including the end of the stream, reads as hidden.
		this.groupSelectedYN = (stream.ReadLine() == "Y");
	}	

	public override void loadDefault() {
		groupSelectedYN = false;
	}	

	public override void applyToComponent() {
		int size = component.childCount;

		for(int i = 0; i < size; i++) {
			Transform t = component.GetChild(i);

			// SHOW/HIDE
			t.gameObject.SetActive(groupSelectedYN);
		}
	}	

	// UI
	public override Vector2 createUIElements(Vector2 pos) {

		myDropdown = GameObject.Instantiate(Resources.Load<TMP_Dropdown>("Prefabs/UI/DropDown"));
		// Values are matched by option text, not index, so this order only affects display.
		myDropdown.AddOptions(new List<string>{"Yes", "No"});
		myDropdown.transform.SetParent(canvas.transform);
		myDropdown.gameObject.SetActive(true);
		myDropdown.GetComponent<RectTransform>().anchoredPosition = pos+new Vector2(120,0);	

		TMP_Text t = GameObject.Instantiate(Resources.Load<TMP_Text>("Prefabs/UI/Text"));
		t.text = component.name.Substring(4);
		t.transform.SetParent(canvas.transform);
		t.gameObject.SetActive(true);
		t.GetComponent<RectTransform>().anchoredPosition = pos;		

		return pos+new Vector2(0, -LINE_SIZE);
	}

	public override void bindEvents() {
		myDropdown.onValueChanged.AddListener(onUIChanged);
	}

	public override void unbindEvents() {
		myDropdown.onValueChanged.RemoveAllListeners();
	}

	public override void getValuesFromUI() {
		this.groupSelectedYN = (myDropdown.options[myDropdown.value].text == "Yes");
	}

	public override void setValuesToUI() {
		string txt = this.groupSelectedYN ? "Yes" : "No";
		for(int i=0; i<myDropdown.options.Count; i++) {
			if(txt == myDropdown.options[i].text) {
				myDropdown.value = i;
			}
		}
	}

	// CONSTRUCTOR
	public SkinningConfig_All(Transform t) {

	}

}
