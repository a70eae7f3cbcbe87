using UnityEngine;
using Game.Systems.Events;
using MideTra.Math;
using System;
using System.Collections.Generic;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Entities.Config;
using Game.Services.Settings;
using System.Linq;
using Game.Components;
using Game.Util;

namespace Game.Session.Sim {

/// <summary>
/// Owns the backdrop pieces, weather, clouds, monsters and fireworks. Initialize creates them and
/// Release destroys them, so both lists must be edited together.
/// </summary>
public class BackdropManager : BaseManager { 

	private const string GREEN_SCREEN_MATERIAL_PREFAB = "Green Screen Material";
	
	private GameObject _sky;
	private GameObject _ground;
	private GameObject _bedrock;
	private GameObject _pipe;
	private GameObject _greenscreen;
	private GameObject _buildingContainer;
	private GameObject _rockContainer;
	private Entity _sidewalk;
	private List<Entity> _buildingPieces;
	private List<Entity> _rockPieces;
	private IRandom cityRng;

	private float _lastColorUpdateTimeSimSeconds;

	private readonly ColorMapper _bgcolors = new ColorMapper();

	private WeatherTracker _weather = new WeatherTracker();
	private CloudGate _clouds = new CloudGate();
	private MonsterTracker _monsters = new MonsterTracker();
	private Fireworks _fireworks = new Fireworks();

	private Color _bgcolor = Color.white;

	public BackdropManager() {}

	public override List<Type> GetManagerDependencies() {
		var list = new List<Type>();
		list.Add(typeof(BoardManager));
		list.Add(typeof(SimManager));
		list.Add(typeof(EntityManager));
		return list;
	}

	public override void Initialize(SessionContext ctx) {
		base.Initialize(ctx);

		// A separate generator seeded from the scenario seed gives the same skyline and rocks for
		// the same scenario. The XOR keeps its stream apart from any other generator seeded with
		// the raw value.
		cityRng = new Xorshift();
		cityRng.Init(Game.ctx.scenario.rngseed ^ 0xF0F0F0F0);

		var margin = BoardManager.BACKDROP_MARGIN;
		var grid = Game.ctx.board.grid;

		var hwidth = grid.mapwidth + margin.x * 2;
		var bheight = grid.maptop + margin.y;

		// Unity rects here are used as center plus size. The sky's center sits half its height
		// above zero, so it spans from ground level up to maptop plus the margin.
		var rect = new Rect(0, bheight/2f * Grid.CELLSIZE.y, hwidth * Grid.CELLSIZE.x, bheight * Grid.CELLSIZE.y);
		_sky = MakeBGPiece("BG Sky", rect, null, AnimationLayer.BackdropFar);

		bheight = -grid.mapbottom + margin.y;
		// mapbottom is negated to get a positive height. The center is placed half that height
		// below zero, so the bedrock fills from zero down past the map bottom.
		rect = new Rect(0, -bheight/2f * Grid.CELLSIZE.y, hwidth * Grid.CELLSIZE.x, bheight * Grid.CELLSIZE.y);
		_bedrock = MakeBGPiece("BG Bedrock", rect, 100, AnimationLayer.BackdropBedrock);

		float gheight = 450;
		rect = new Rect(0, -gheight / 2, hwidth * Grid.CELLSIZE.x, gheight);
		_ground = MakeBGPiece("BG Ground", rect, 100, AnimationLayer.BackdropGround);

		float pheight = 100;
		rect = new Rect(0, -pheight / 2, hwidth * Grid.CELLSIZE.x, pheight);
		_pipe = MakeBGPiece("BG Pipe", rect, 100, AnimationLayer.BackdropPipe);

		_greenscreen = MakeGreenScreen(false);

		// The height and offset are divided by the cell height because MakeBackdropEntity
		// multiplies them back by CELLSIZE.y. So 13 and -4.5 end up as world units.
		_sidewalk = MakeBackdropEntity("backdrop-sidewalk", hwidth, 13 / Grid.CELLSIZE.y, -4.5f / Grid.CELLSIZE.y);

		_buildingContainer = new GameObject();
		_buildingContainer.name = "bg buildings";

		_buildingPieces = new List<Entity>();

		_rockContainer = new GameObject();
		_rockContainer.name = "rocks";

		_rockPieces = new List<Entity>();

		{
			// On the lowest quality setting no buildings or rocks are made. The lists stay empty,
			// and Update and Release then loop over nothing.
			if ( ! Game.serv.camera.IsQualityLowest )
			{
				GenerateBuildings();
				GenerateRocks("backdrop-ground-rock", new RandomRangeF(-2, 2), new RandomRangeF(-1, -2.3f, 2), 2);
				GenerateRocks("backdrop-ground-bedrock-small", new RandomRangeF(-1, 1), new RandomRangeF(-3, -5), 3); // smaller bedrock pieces in the middle
				GenerateRocks("backdrop-ground-bedrock", new RandomRangeF(-1, 1), new RandomRangeF(-4, -6), 3); // bedrock
			}

			Game.serv.camera.ResetCameraPositionAndZoom();
		}

		// These are hour-of-day keys paired with colors, and the two lists must be the same
		// length. Hours 0 and 24 share a color so the cycle wraps without a jump at midnight.
		_bgcolors.InitFromHexStrings(
			new List<float> {0, 4, 7, 10, 16, 20, 24}, 
			new List<string> {"4e5678", "4e5678", "fadfc7", "ffffff", "ffffff", "cea37c", "4e5678"}
		);

		_weather.Initialize(new Vector3(0, (margin.y + grid.maptop) * Grid.CELLSIZE.y, 150f), (margin.x + grid.mapwidth) * Grid.CELLSIZE.x);
		_clouds.Initialize();
		_monsters.Initialize();
		_fireworks.Initialize();
		// This sets _bgcolor once so the first tint pass in Update uses the current time rather
		// than white.
		UpdateBGColor();

		Game.ctx.events.AddListener(GameEventType.EntityAfterCreatedByPlayer, OnEntityCreateDestroy);
		Game.ctx.events.AddListener(GameEventType.EntityBeforeDestroyedByPlayer, OnEntityCreateDestroy);
		Game.ctx.events.AddListener(GameEventType.EntityConstructionFinish, OnEntityCreateDestroy);
	}

	public override void Release() {
		Game.ctx.events.RemoveListener(GameEventType.EntityAfterCreatedByPlayer, OnEntityCreateDestroy);
		Game.ctx.events.RemoveListener(GameEventType.EntityBeforeDestroyedByPlayer, OnEntityCreateDestroy);
		Game.ctx.events.RemoveListener(GameEventType.EntityConstructionFinish, OnEntityCreateDestroy);

		_fireworks.Release();
		_monsters.Release();
		_clouds.Release();
		_weather.Release();

		// note: pre-entity release
		for (int i = 0, imax = _buildingPieces.Count; i < imax; i++) {
			_buildingPieces[i] = RemoveEntity(_buildingPieces[i]);
		}
		for (int i = 0, imax = _rockPieces.Count; i < imax; i++) {
			_rockPieces[i] = RemoveEntity(_rockPieces[i]);
		}
		_buildingPieces = _rockPieces = null;

		_sidewalk = RemoveEntity(_sidewalk);

		UnityEngine.Object.Destroy(_buildingContainer);
		UnityEngine.Object.Destroy(_rockContainer);
		UnityEngine.Object.Destroy(_greenscreen);
		_greenscreen = _buildingContainer = _rockContainer = null;

		UnityEngine.Object.Destroy(_pipe);
		UnityEngine.Object.Destroy(_ground);
		UnityEngine.Object.Destroy(_bedrock);
		UnityEngine.Object.Destroy(_sky);
		_pipe = _ground = _bedrock = _sky = null;

		base.Release();
	}

	public WeatherTracker 	rain { get { return _weather; } }
	public MonsterTracker 	monsters { get { return _monsters; } }
	public Fireworks 		fireworks { get { return _fireworks; } }

	/// <summary>
	/// When texw is given, the texture tiles once per texw units across the width. For example, a
	/// width of 1000 with texw 100 repeats the texture 10 times.
	/// </summary>
	private GameObject MakeBGPiece(string prefab, Rect rect, float? texw, AnimationLayer layer) {
		var obj = Resources.Load(prefab) as UnityEngine.Object;
		var go = UnityEngine.Object.Instantiate(obj) as GameObject;

		float depth = AnimationEntry.FindDepth(layer);

		go.transform.localScale = new Vector3(rect.width, rect.height, 1);
		go.transform.localPosition = new Vector3(rect.x, rect.y, depth);

		if ( texw.HasValue ) {
			var m = go.GetComponent<Renderer>().material;
			m.mainTextureScale = new Vector2(rect.width / texw.Value, 1);
		}

		go.name = prefab.ToLowerInvariant();

		return go;
	}

	private Entity MakeBackdropEntity(string template, float cellw, float cellh, float celldy) {
		var inst = Game.ctx.entityman.CreateByName(template, 0);
		inst.components.sprite.SetScale(cellw * Grid.CELLSIZE.x, cellh * Grid.CELLSIZE.y);
		inst.components.sprite.MoveAnimation(new WorldPos(0, celldy * Grid.CELLSIZE.y));
		return inst;
	}

	private Entity MakeRock(string template, GridPosF pos) {
		var inst = Game.ctx.entityman.CreateByName(template, 0);
		inst.components.sprite.MoveAnimation(pos.ToWorldPos());
		inst.go.transform.SetParent(_rockContainer.transform, true);
		_rockPieces.Add(inst);
		return inst;
	}

	private Entity MakeBuildingPieceEntity(string template, GridPos pos, float depth) {
		var inst = Game.ctx.entityman.CreateByName(template, 0);
		// An unknown template gives a warning and is skipped, so that floor is missing from the
		// building. It is not added to _buildingPieces, which keeps the null-free loops in Update
		// valid.
		if(inst == null)
		{
			Logger.Warning("Invalid building piece template: " + template);
			return null;
		}
		inst.go.transform.SetParent(_buildingContainer.transform, true);
		inst.components.sprite.MoveAnimation( Game.ctx.board.grid.GridPosToWorldPos(pos) );
		inst.components.sprite.ForceBackdropPieceDepth(depth, true);
		_buildingPieces.Add(inst);
		return inst;
	}

	private Entity RemoveEntity(Entity e) {
		if ( e != null ) {
			Game.ctx.entityman.DestroyEntity(e, false);
		}
		else {
			Logger.Error("Missing backdrop!");
		}
		return null;
	}

	public static void ResizeGameObjectToMatchRect(GameObject go, Rect rect) {
		Vector2 center = new Vector2(0, (rect.yMin + rect.yMax) / 2);
		go.transform.localScale = new Vector3(rect.width, rect.height, 1);
		go.transform.localPosition = new Vector3(center.x, center.y, go.transform.localPosition.z);
	}

	/// <summary>
	/// The number of floors placed is repeatFloors plus 3: ground, second, the repeats at y 2 and
	/// up, and the roof at repeatFloors + 2. An empty template list makes Generate's range empty.
	/// </summary>
	private void ConstructBuilding(List<BuildingDefinition> buildingTemplates, int xPos, int repeatFloors, float depth) {
		int templateIndex = cityRng.Generate(0, buildingTemplates.Count); // 0 <= rnd < count
		MakeBuildingPieceEntity(buildingTemplates[templateIndex].groundfloor, new GridPos(xPos, 0), depth);
		MakeBuildingPieceEntity(buildingTemplates[templateIndex].secondfloor, new GridPos(xPos, 1), depth);
		for (int floorOffset = 2; floorOffset < repeatFloors + 2; floorOffset++) {
			MakeBuildingPieceEntity(buildingTemplates[templateIndex].repeatfloor, new GridPos(xPos, floorOffset), depth);
		}
		MakeBuildingPieceEntity(buildingTemplates[templateIndex].roof, new GridPos(xPos, repeatFloors + 2), depth);
	}

	/// <summary>
	/// Generates the buildings we use for the backdrop of the tower
	/// </summary>
	public void GenerateBuildings() {
		var bdata = Game.serv.globals.settings.world.buildings;
		var designs = Game.serv.globals.settings.world.buildings.templates.Where(def => def.backdrop == Game.ctx.scenario.backdrop).ToList();
		// The skyline extends one building width past each map edge, so the bounding buildings
		// frame the tower.
		int left = Game.ctx.board.grid.mapleft - bdata.buildingwidth;
		int right = Game.ctx.board.grid.mapright + bdata.buildingwidth;


		// sides
		RandomRange floors = new RandomRange(5, 8);
		ConstructBuilding(designs, left, 3, bdata.boundingbuildingdepth);
		ConstructBuilding(designs, right - bdata.buildingwidth + 1, 3, bdata.boundingbuildingdepth);

		int currentXPos = left;
		// This is a do-while, so at least one building is placed even when left is already past
		// right. Each step moves 5 to 7 cells to the right.
		do {

			int currentDepth = (int)cityRng.Generate(bdata.mindepth, bdata.maxdepth);
			// Deeper buildings get more floors. For example, with mindepth 10, depthperheight 5
			// and a depth of 22, heightbuckets is 2, so repeats range from 3 up to 2 +
			// heightvariation.
			int heightbuckets = (int)((currentDepth - bdata.mindepth) / bdata.depthperheight);
			int repeateCount = cityRng.Generate(heightbuckets + 1, heightbuckets + bdata.heightvariation); 

			ConstructBuilding(designs, currentXPos, repeateCount, currentDepth);

			currentXPos += cityRng.Generate(floors);
		} while (currentXPos <= right);
	}

	private void GenerateRocks(string template, RandomRangeF xrange /* relative to model */, RandomRangeF yrange, int xstep) {
		int margin = BoardManager.BACKDROP_MARGIN.x;
		var grid = Game.ctx.board.grid;
		int l = grid.mapleft - margin, r = grid.mapright + margin;
		// One rock is placed every xstep cells across the map plus the margin. The x jitter from
		// xrange can push a rock a little outside that span.
		for (int x = l; x < r; x += xstep) {
			float px = x + cityRng.Generate(xrange);
			float py = cityRng.Generate(yrange);
			MakeRock(template, new GridPosF(px, py));
		}
	}

	private GameObject MakeGreenScreen(bool active) {
		GameObject obj = GameObject.CreatePrimitive(PrimitiveType.Quad);
		UnityEngine.Object.Destroy(obj.GetComponent<Collider>());
		var renderer = obj.GetComponent<Renderer>();
		SpriteComponent.CleanUpRendererComponent(renderer);
		renderer.material = Resources.Load(GREEN_SCREEN_MATERIAL_PREFAB) as Material;
		obj.name = "Green Screen";
		obj.SetActive(active);
		return obj;
	}

	public void ColorizeGreenScreen(Color c) {
		_greenscreen.GetComponent<Renderer>().material.color = c;
	}

	public void ShowGreenScreen(bool show) {
		if (show == _greenscreen.activeSelf) {
			return;
		}

		_greenscreen.SetActive(show);
		if (show) {
			ResizeGameObjectToMatchRect(_greenscreen, BoardManager.GenerateBackdropBounds());
			Vector3 vp = _greenscreen.transform.position;
			// The green screen is set one unit in front of the pipe layer's depth so it covers the
			// backdrop layers behind it.
			vp.z = AnimationEntry.FindDepth(AnimationLayer.BackdropPipe) - 1;
			_greenscreen.transform.position = vp;
		}
	}

	private void OnEntityCreateDestroy(GameEvent gev) {
		var e = Game.ctx.entityman.Find(gev.eid);
		if ( e == null ) {
			return;
		}

		if (e.config.floor != null) {
			var cell = Game.ctx.board.grid.FindGridCellOrNull(e);
			if(cell != null)
			{
				if(cell.isRecolorizable)
				{
				    // floor tiles and lava tiles receive special treatment due to their impacting colors broadly and requiring a global recolor
				    // they are 'outside' the color bubble of _bgcolor
				    UpdateFloorSpriteColor(cell);
				}
			}
			return;
		}
		else if (e.config.placement != null) {
			if (e.config.placement.hasFloorTypeOverrides) {	
				// Setting this to zero makes dt larger than 3 on the next Update, forcing a full
				// recolor right away.
				_lastColorUpdateTimeSimSeconds = 0;
			}
		}
	}

	private void UpdateBGColor() {
		// elapsedCalDays is fractional. Taking 24 times it modulo 24 gives the hour of the current
		// day, for example 2.5 days gives hour 12.
		var gc = _bgcolors.Eval((Game.ctx.clock.elapsedCalDays * 24) % 24);

		_bgcolor = gc;
	}

	public override void Update() {
		base.Update();
		UpdateBGColor();

		// sim seconds
		var dt = Game.ctx.clock.elapsedSimSeconds - _lastColorUpdateTimeSimSeconds;
		// The full recolor runs only after more than 3 sim seconds. The time-of-day color still
		// updates every frame, but tinting all pieces is throttled.
		if (dt > 3) {
			_lastColorUpdateTimeSimSeconds = Game.ctx.clock.elapsedSimSeconds;

			for (int i = 0; i < _buildingPieces.Count; i++) {
				_buildingPieces[i].components.sprite.SetColor(_bgcolor, checkEmissive: true);
			}

			for (int i = 0; i < _rockPieces.Count; i++) {
				_rockPieces[i].components.sprite.SetColor(_bgcolor);
			}

			Game.ctx.board.grid.ForEachGridCellRecolorizable(UpdateFloorSpriteColor);

			HelpColorize(_pipe, _bgcolor);
			HelpColorize(_ground, _bgcolor);
			HelpColorize(_bedrock, _bgcolor);
			HelpColorize(_sky, _bgcolor);
			_clouds.Colorize(_bgcolor);
			_monsters.Colorize(_bgcolor);
		}

		_weather.Update();
		_clouds.Update();
		_monsters.Update();
		_fireworks.Update();
	}


	public void UpdateFloorSpriteColor(GridCell cell)
	{
		var floorEnt = Game.ctx.entityman.Find(cell.wallId);
		if(floorEnt != null && floorEnt.components.floor != null)
		{
			// we check whether cell 'isRecolorizable' lest the user lose control
			// and their creation suddenly changes colors - especially important for self-colored ground tiles like red rivers

			Color c = !cell.isRecolorizable ? Color.white : _bgcolor;
			floorEnt.components.sprite.SetColor(c);
		}
	}


	/// <summary>
	/// This is a reused buffer of four vertex colors, one for each quad corner, so no array is
	/// allocated on every recolor.
	/// </summary>
	private Color[] tmp_colors = new[] { Color.black, Color.black, Color.black, Color.black };

	private void HelpColorize(GameObject go, Color c) {
		for (int i = 0, imax = tmp_colors.Length; i < imax; i++) {
			tmp_colors[i] = c;
		}
		// Reading .mesh gives this object its own copy of the mesh, so setting colors does not
		// change the shared asset.
		go.GetComponent<MeshFilter>().mesh.colors = tmp_colors;
	}

}

public class TowerScore {
	public Dictionary<string, float> scores = new Dictionary<string, float>();

	public TowerScore() {}

	public float GetScore(string name) {
		return scores.FindOrDefault(name, 0f);
	}
}


}
