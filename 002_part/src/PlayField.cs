/*
 * Builds the match scene in code: an obstacles parent holding the ground collider, goal cages and
 * throw-in walls, a pitch from a prefab, and a practice group of directional lights over a
 * generated grid floor. Only one field is tracked at a time, because Create first destroys what
 * the previous field owns and then runs the builders in an order where the walls find their
 * obstacles parent already made. SetPracticeMode switches the renderers of both groups, and the
 * practice lights, to the same state. The grid texture is painted texel by texel from the pitch
 * size in Game.PITCH_SIZE.
 */
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Rendering;

public class PlayField {

	private GameObject practiceVisuals;
	private Material gridMaterial;
	private UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<Material> netMaterialHandle;
	/// <summary>
	/// The most recently created field, kept so that the next Create can destroy the objects it
	/// owns.
	/// </summary>
	private static PlayField s_active;

	public Transform obstacles { get; private set; }
	public GenericWall throwinNorth { get; private set; }
	public GenericWall throwinSouth { get; private set; }
	public SoccerPitch pitch { get; private set; }

	public static PlayField Create()
	{
		if (s_active != null)
		{
			// Destroy is deferred to the end of the frame, so the old objects still exist while
			// the new ones are being built.
			s_active.DestroyOwned();
		}

		PlayField pf = new PlayField();
		// Obstacles must come first, because the boundary walls are parented to it and the ground
		// and goal cages are created under it.
		pf.CreateObstacles();
		pf.CreateBoundaryWalls();
		pf.PositionBoundaryWalls();
		pf.CreatePitch();
		pf.CreatePracticeVisuals();
		s_active = pf;
		return pf;
	}

	/** Destroy the scene objects owned by this {@link PlayField} so a new one can be created in their place. */
	private void DestroyOwned()
	{
		// Destroying the obstacles parent also removes the ground, the goal cages and both
		// throw-in walls, since they are its children; the pitch is not under it, so it is
		// destroyed separately.
		if (obstacles != null)
			UnityEngine.Object.Destroy(obstacles.gameObject);
		if (pitch != null)
			UnityEngine.Object.Destroy(pitch.gameObject);
		if (practiceVisuals != null)
			UnityEngine.Object.Destroy(practiceVisuals);
		// The grid's texture and material are made in code and the net material is loaded, so
		// they go with the field too.
		if (gridMaterial != null)
		{
			UnityEngine.Object.Destroy(gridMaterial.mainTexture);
			UnityEngine.Object.Destroy(gridMaterial);
		}
		// The handle is only valid once CreateGoalCages has started the load, which Create always
		// does before this can run again.
		if (netMaterialHandle.IsValid())
			Addressables.Release(netMaterialHandle);
	}

	public void SetPracticeMode(bool enabled)
	{
		if (enabled)
		{
			// Only enabling changes these render settings; passing false leaves them as an earlier
			// practice call set them.
			RenderSettings.skybox = null;
			RenderSettings.fog = false;
			RenderSettings.ambientMode = AmbientMode.Flat;
			RenderSettings.ambientLight = new Color(0.5f, 0.5f, 0.5f);
		}
		SetStadiumVisuals(enabled);
	}

	private void SetStadiumVisuals(bool visible)
	{
		if (obstacles != null)
		{
			// Without an includeInactive argument, renderers on inactive children are not returned
			// and so are not switched.
			foreach (Renderer r in obstacles.GetComponentsInChildren<Renderer>())
				r.enabled = visible;
		}

		if (practiceVisuals != null)
		{
			foreach (Renderer r in practiceVisuals.GetComponentsInChildren<Renderer>())
				r.enabled = visible;
			foreach (Light l in practiceVisuals.GetComponentsInChildren<Light>())
				l.enabled = visible;
		}
	}

	private void CreateObstacles()
	{
		GameObject obstaclesGo = new GameObject("Obstacles");
		obstacles = obstaclesGo.transform;
		CreateGround(obstaclesGo);
		CreateGoalCages(obstaclesGo);
	}

	private void CreateGround(GameObject parent)
	{
		GameObject ground = new GameObject("Ground");
		ground.layer = 7;
		ground.transform.SetParent(parent.transform, false);

		BoxCollider bc = ground.AddComponent<BoxCollider>();
		// The box reaches 10 units past the pitch on every side, and with a height of 0.1 centred
		// at -0.05 its top face sits exactly at y = 0.
		bc.size = new Vector3(Game.PITCH_SIZE.x + 20f, 0.1f, Game.PITCH_SIZE.y + 20f);
		bc.center = new Vector3(0f, -0.05f, 0f);

		PhysicsMaterial groundMaterial = new PhysicsMaterial("GroundMaterial");
		groundMaterial.dynamicFriction = 0.6f;
		groundMaterial.staticFriction = 0.6f;
		groundMaterial.bounciness = 0f;
		// Average combine makes contact friction the mean of both colliders' values, so 0.6
		// against 0.4 gives 0.5.
		groundMaterial.frictionCombine = PhysicsMaterialCombine.Average;
		groundMaterial.bounceCombine = PhysicsMaterialCombine.Average;
		bc.sharedMaterial = groundMaterial;
	}

	private void CreateGoalCages(GameObject parent)
	{
		float xOffset = Game.PITCH_SIZE.x / 2f;
		float width = Game.Instance.GOAL_WIDTH;
		float height = Game.Instance.GOAL_HEIGHT;
		netMaterialHandle = Addressables.LoadAssetAsync<Material>("Goal Net Material");
		// WaitForCompletion blocks until the material is loaded, and both cages then share it; the
		// handle is stored so DestroyOwned can release it.
		Material netMat = netMaterialHandle.WaitForCompletion();

		GameObject goal2 = GoalCageBuilder.Build(width, height, netMat);
		goal2.name = "Goal2";
		goal2.transform.SetParent(parent.transform, false);
		// The world position is set after parenting, and because the parent sits at the origin,
		// local and world positions match.
		goal2.transform.position = new Vector3(xOffset, 0f, 0f);
		// A 180-degree turn about Y mirrors this cage relative to Goal1 at the opposite end of the
		// pitch.
		goal2.transform.rotation = Quaternion.Euler(0f, 180f, 0f);

		GameObject goal1 = GoalCageBuilder.Build(width, height, netMat);
		goal1.name = "Goal1";
		goal1.transform.SetParent(parent.transform, false);
		goal1.transform.position = new Vector3(-xOffset, 0f, 0f);
	}

	private void CreateBoundaryWalls()
	{
		GenericWall prefab = Assets.Get<GenericWall>("Generic Wall");
		throwinSouth = UnityEngine.Object.Instantiate(prefab);
		throwinSouth.name = "ThrowinSouth";
		throwinSouth.gameObject.layer = 10;
		throwinNorth = UnityEngine.Object.Instantiate(prefab);
		throwinNorth.name = "ThrowinNorth";
		throwinNorth.gameObject.layer = 10;

		// Passing true keeps the instance's world placement; PositionBoundaryWalls overwrites it
		// straight after.
		throwinSouth.transform.SetParent(obstacles, true);
		throwinNorth.transform.SetParent(obstacles, true);
	}

	private void PositionBoundaryWalls()
	{
		// Each wall sits 0.15 units beyond its touchline along Z.
		const float OUTWARD = 0.15f;
		const float DEPTH = 5f;

		throwinNorth.transform.position = new Vector3(
			0f, 0f, Game.PITCH_SIZE.y / 2f + OUTWARD);
		throwinNorth.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
		throwinNorth.transform.localScale = new Vector3(
			20f, 0.01f, DEPTH);

		throwinSouth.transform.position = new Vector3(
			0f, 0f, -(Game.PITCH_SIZE.y / 2f + OUTWARD));
		// The south wall adds 180 degrees about Y to the shared 90-degree turn about X, making it
		// the mirror of the north wall.
		throwinSouth.transform.rotation = Quaternion.Euler(90f, 180f, 0f);
		throwinSouth.transform.localScale = new Vector3(
			20f, 0.01f, DEPTH);
	}

	private void CreatePitch()
	{
		SoccerPitch prefab = Assets.Get<SoccerPitch>("Soccer Pitch");
		pitch = UnityEngine.Object.Instantiate(prefab, Vector3.zero, Quaternion.identity);
		pitch.setSize((int)Game.PITCH_SIZE.x, (int)Game.PITCH_SIZE.y);
	}

	private void CreatePracticeVisuals()
	{
		practiceVisuals = new GameObject("PracticeVisuals");

		CreatePracticeLights();
		CreateGridGround();
	}

	private void CreatePracticeLights()
	{
		CreateDirectionalLight("DAY", new Vector3(45f, -58.2f, 0f), new Color(1f, 1f, 1f), 1.2f, LightShadows.Soft);
		CreateDirectionalLight("SUNSET", new Vector3(17.77f, 63.2f, 0f), new Color(1f, 0.7f, 0.8f), 1f, LightShadows.Soft);
		CreateDirectionalLight("NIGHT", new Vector3(114.3f, 129.1f, 0f), new Color(0.163f, 0.170f, 0.566f), 2.5f, LightShadows.Soft);
	}

	private void CreateDirectionalLight(string name, Vector3 euler, Color color, float intensity, LightShadows shadows)
	{
		GameObject lightGo = new GameObject(name);
		lightGo.transform.SetParent(practiceVisuals.transform);
		lightGo.transform.rotation = Quaternion.Euler(euler);
		Light light = lightGo.AddComponent<Light>();
		light.type = LightType.Directional;
		light.color = color;
		light.intensity = intensity;
		light.shadows = shadows;
	}

	private void CreateGridGround()
	{
		float width = Game.PITCH_SIZE.x + 20f;
		float length = Game.PITCH_SIZE.y + 20f;

		GameObject ground = GameObject.CreatePrimitive(PrimitiveType.Quad);
		ground.name = "GridGround";
		ground.transform.SetParent(practiceVisuals.transform);
		// Raising the floor 0.01 above the ground collider's top face keeps it from z-fighting
		// with anything drawn at y = 0.
		ground.transform.position = new Vector3(0f, 0.01f, 0f);
		// A Quad's front faces -Z, so turning it 90 degrees about X lays it flat facing up, and
		// its local X/Y scale then spans world X/Z.
		ground.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
		ground.transform.localScale = new Vector3(width, length, 1f);

		// Removing the primitive's collider leaves the ground box as the only floor collider;
		// Destroy takes effect at the end of the frame.
		UnityEngine.Object.Destroy(ground.GetComponent<Collider>());

		const int texW = 2400;
		const int texH = 1600;
		Texture2D tex = GenerateGridTexture(texW, texH, width, length);

		// The material is kept in gridMaterial so that DestroyOwned can free both it and its
		// generated texture.
		Material mat = gridMaterial = new Material(Shader.Find("Universal Render Pipeline/Lit"));
		mat.mainTexture = tex;
		mat.SetFloat("_Smoothness", 0f);
		ground.GetComponent<Renderer>().material = mat;
	}

	private static Texture2D GenerateGridTexture(int texW, int texH, float worldW, float worldH)
	{
		Texture2D tex = new Texture2D(texW, texH, TextureFormat.RGBA32, false);
		tex.filterMode = FilterMode.Bilinear;

		Color32 lightGreen = new Color32(46, 125, 50, 255);
		Color32 darkGreen = new Color32(27, 94, 32, 255);
		Color32 blue = new Color32(0, 80, 204, 255);
		Color32 red = new Color32(204, 34, 34, 255);

		// Texels-per-world-unit, taken along X.
		int s = texW / (int)worldW;
		// Texel (cx, cy) marks the pitch centre, and every marking below is measured from it.
		int cx = texW / 2;
		int cy = texH / 2;

		// Pitch and box geometry, all in texel units.
		int halfPitchW_t = (int)(Game.PITCH_SIZE.x / 2f) * s;
		int halfPitchL_t = (int)(Game.PITCH_SIZE.y / 2f) * s;
		// The penalty box reaches 16 units in from the goal line and 20 to each side of the centre
		// axis; the goal box reaches 6 in and 9 to each side.
		int halfPitchW_m = 16 * s;
		int halfPitchL_m = 20 * s;
		int halfCenterL_o = 6 * s;
		int halfCenterL_i = 9 * s;
		const int sqThick = 1;
		const int hThick = 1;

		Color32[] pixels = new Color32[texW * texH];

		for (int y = 0; y < texH; y++)
		{
			int rawDy = y - cy;

			for (int x = 0; x < texW; x++)
			{
				int rawDx = x - cx;
				// Folding the offsets to absolute values lets one test draw both ends, or both
				// sides, at once.
				int adx = rawDx < 0 ? -rawDx : rawDx;
				int ady = rawDy < 0 ? -rawDy : rawDy;

				// Pitch outline and halfway line.
				bool goalLine =
					(HLineHit(adx, halfPitchW_t, hThick) && ady <= halfPitchL_t) ||
					(HLineHit(ady, halfPitchL_t, hThick) && adx <= halfPitchW_t) ||
					(HLineHit(rawDx, 0, hThick) && ady <= halfPitchL_t);

				// Penalty and goal boxes at both ends.
				int pbBackX = halfPitchW_t - halfPitchW_m;
				int cbBackX = halfPitchW_t - halfCenterL_o;
				// Each box is a back line at a set distance in from the goal line, plus two side
				// lines that run from that back line out to the goal line.
				bool pbNS =
					(HLineHit(adx, pbBackX, hThick) && ady <= halfPitchL_m) ||
					(HLineHit(ady, halfPitchL_m, hThick) && adx >= pbBackX && adx <= halfPitchW_t) ||
					(HLineHit(adx, cbBackX, hThick) && ady <= halfCenterL_i) ||
					(HLineHit(ady, halfCenterL_i, hThick) && adx >= cbBackX && adx <= halfPitchW_t);

				// Red markings take priority over the grid, and continue skips the grid colouring
				// for that texel.
				if (goalLine || pbNS)
				{
					// The index y * texW + x is row-major, which is the order SetPixels32 expects.
					pixels[y * texW + x] = red;
					continue;
				}

				// Blue gridlines every 5 world units, dark green gridlines every unit.
				int majorCell = 5 * s;
				int minorCell = s;
				// Adding the cell size and taking the modulus again keeps the result non-negative.
				// Gridlines count from the texture's corner, not from the pitch centre.
				int mx = ((x % majorCell) + majorCell) % majorCell;
				int my = ((y % majorCell) + majorCell) % majorCell;
				// With hThick set to 1, the first texel column and the first row of each 5-unit
				// cell turn blue.
				if (mx < hThick || my < hThick)
				{
					pixels[y * texW + x] = blue;
					continue;
				}

				int nx = ((x % minorCell) + minorCell) % minorCell;
				int ny = ((y % minorCell) + minorCell) % minorCell;
				// Minor lines are the first texel column and row of each unit cell.
				pixels[y * texW + x] = (nx < sqThick || ny < sqThick) ? darkGreen : lightGreen;
			}
		}

		tex.SetPixels32(pixels);
		// Apply uploads the pixel data to the GPU; without it the texture shows none of the
		// painted colours.
		tex.Apply();
		return tex;
	}

	/** True iff |val - target| is within `halfWidth` texels — i.e. the coordinate lies on the line. */
	private static bool HLineHit(int val, int target, int halfWidth)
	{
		// With a halfWidth of 1 and a target of 100, values 99 to 101 hit, so each line is 3
		// texels thick.
		int d = val - target;
		return d >= -halfWidth && d <= halfWidth;
	}
}
