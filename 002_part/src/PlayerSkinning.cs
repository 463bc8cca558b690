/*
 * Keeps one skinning config per child of the player's "Skinning" object and drives them all
 * together. It moves their choices between a text file, the player model and optional UI widgets.
 * generate or generateUI must run first, because every other method walks the list they build.
 * save and load share one stream: each config writes or reads its own lines in list order.
 */
using System;
using System.IO;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerSkinning {

	const int V = 0;

	private SoccerPlayer player;
	private List<SkinningConfig> skinning;
	/// <summary>
	/// Part of the file name: with this default the path ends in "teams/player__proto.dat" under
	/// streaming assets.
	/// </summary>
	private string fileSuffix = "_proto";

	public PlayerSkinning(SoccerPlayer player) {
		this.player = player;
	}

	public void generateUI(Canvas canvas, Vector2 anchorPos) {
		// The canvas is passed on so each config builds its widgets. generate passes null, so no
		// widgets are made, and the UI methods below then need generateUI instead.
		skinning = SkinningConfig.createForPlayer(player, canvas, anchorPos);
	}

	public void generate() {
		skinning = SkinningConfig.createForPlayer(player, null, Vector2.zero);
	}

	public void setFileSuffix(string fileSuffix) {
		this.fileSuffix = fileSuffix;
	}

	public void save() {
		String path = Application.streamingAssetsPath+"/teams/player_"+fileSuffix+".dat";
		// The old file is deleted and then opened with Create, so no lines from an earlier, longer
		// save remain.
		if(File.Exists(path)) {
			File.Delete(path);
		}

		FileStream file = File.Open(path, FileMode.Create);
        StreamWriter stream = new StreamWriter(file);

		// Load reads back in this same order, so the set and order of "Skinning" children must
		// match between save and load.
		foreach(SkinningConfig sc in skinning) {
			sc.save(stream);
		}

        stream.Flush();
        file.Close();
	}

	public void load() {
		String path = Application.streamingAssetsPath+"/teams/player_"+fileSuffix+".dat";
		// Without a saved file every config falls back to its defaults, so a first run still gets
		// a complete set of values.
		if(File.Exists(path)) {
			FileStream file = File.Open(path, FileMode.Open);
	        StreamReader stream = new StreamReader(file);

			foreach(SkinningConfig sc in skinning) {
				sc.load(stream);
			}

	        file.Close();
		} else {
			foreach(SkinningConfig sc in skinning) {
				sc.loadDefault();
			}			
		}

	}

	public void applyToPlayer() {
		foreach(SkinningConfig sc in skinning) {
			sc.applyToComponent();
		}
	}

	public void applyToUI() {
		foreach(SkinningConfig sc in skinning) {
			sc.setValuesToUI();
		}
	}

	public bool UIWasTouched() {
		foreach(SkinningConfig sc in skinning) {
			// Returns true as soon as any config was changed through its UI since the last
			// ResetUIFlags.
			if(sc.UIWasTouched) return true;
		}
		return false;
	}

	public void ResetUIFlags() {
		foreach(SkinningConfig sc in skinning) {
			sc.UIWasTouched = false;
		}
	}

	public void switchAndReload(String newFileSuffix) {
		// Listeners are removed first, so setting widget values in applyToUI does not run the
		// change handlers. They are bound again once everything is applied.
		unbindAllEvents();
		fileSuffix = newFileSuffix;
		load();
		applyToPlayer();
		applyToUI();
		bindAllEvents();
	}

	public void unbindAllEvents() {
		foreach(SkinningConfig sc in skinning) {
			sc.unbindEvents();
		}
	}

	public void bindAllEvents() {
		foreach(SkinningConfig sc in skinning) {
			sc.bindEvents();
		}		
	}

	public SkinningConfig getConfigByName(string name) {
		foreach(SkinningConfig sc in skinning) {
			// Names are full child names including the prefix, such as "SGL_Hair". The first match
			// is returned, or null if none matches.
			if(sc.name == name) return sc;
		}
		return null;
	}

}
