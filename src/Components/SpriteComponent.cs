using System;
using System.Collections.Generic;
using System.Linq;
using Game.Entities.Config;
using Game.Services.Settings;
using Game.Session.Assets;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Session.Entities.Components;
using Game.Session.Sim;
using Game.Util;
using MideTra.Math;
using UnityEngine;
using UnityEngine.Rendering;
using AnimationState = Game.Session.Assets.AnimationState;
namespace Game.Components
{
    

/// <summary>
/// SpriteComponent manages the sprite animations, layouts, visibility, highlights, and more
/// </summary>
public class SpriteComponent
    : BaseComponent
{
    

public static readonly string DEFAULT_ANIMATION = "default";

public static readonly LayoutType DEFAULT_LAYOUT = LayoutType.Open;

private static readonly string BORDERPREFAB = "Unit Border";

private AnimationLayer _layerOverride;

private bool _hasLayerOverride;

public void SetLayerOverride(AnimationLayer layer)
{
    // set the override
    this._layerOverride = layer;
    this._hasLayerOverride = true;

    // re-run animation move to move it to the new depth
    this.MoveAnimation(this._rawpos);
}

public void ClearLayerOverride()
{
    // clear the override
    this._hasLayerOverride = false;

    // re-run animation move to move it to the normal depth
    this.MoveAnimation(this._rawpos);
}

private bool _hasanimations;

private bool _hasanimatedlayouts;

private string _animname;

private float _secondsToNextRandomSprite;

private AnimationState _currsprite;

private AnimationState _currmask;

private LayoutStack _layouts = new LayoutStack();

private string _layoutOverride;

private List<LayoutSubsprite> _layoutPieces = new List<LayoutSubsprite>(8);

private List<LayoutSubsprite> _borderPieces = new List<LayoutSubsprite>(4);

private static Vector2[] tmp_uvs = new Vector2[4];

private static readonly Vector2[] tmp_nouvs = new Vector2[0];

private static Vector4[] tmp_tangents = new Vector4[4];

private static Vector4[] tmp_grime_tangents = new Vector4[4];

private float _shaderhighlight;

private float _grimealpha;

private const int MAXID_ENTITIES = 10000;

private const int MAXID_WALLS = 1000;

private const float WOBBLE_RANGE = 0.5f;

private const float HALF_PIXEL = 0.001953125f;

private Vector2 _rawpos = new Vector3();

private Vector3 _scale = new Vector3(1.0f, 1.0f, 1.0f);

private float _shadermaxalpha = 1f;

private VisibilityStack vis = new VisibilityStack();

private Color[] tmp_colors = new[] { Color.black, Color.black, Color.black, Color.black };

private Color[] tmp_emissive = new[] { Color.white, Color.white, Color.white, Color.white };

public new SpriteConfig config => _baseConfig as SpriteConfig;

public static void CleanUpRendererComponent(Renderer renderer)
{
    renderer.shadowCastingMode = ShadowCastingMode.Off;
    renderer.receiveShadows = false;
    renderer.lightProbeUsage = LightProbeUsage.Off;
    renderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
}

public override void OnAfterCreated(Entity entity, BaseConfig baseConfig)
{
    base.OnAfterCreated(entity, baseConfig);
    MeshFilter mf = GetComponent<MeshFilter>();
    Renderer rend = GetComponent<Renderer>();

    // clean up the renderer, so that it doesn't have the default light probe
    CleanUpRendererComponent(rend);


    // always create the animation state in the create, so we can do sprites and layouts after (if it has any)
    _hasanimations = config.hasanimations;
    // Both states are pooled and always allocated. They are released in OnBeforeDestroyed and must
    // not be used after.
    this._currsprite = Game.ctx.materials.animStates.Allocate();
    this._currsprite.SetCaches(rend, mf);
    this._currmask = Game.ctx.materials.animStates.Allocate();
    this._currmask.SetCaches(rend, mf);
    if (config.hasanimations)
    {
        // set the initial default animation
        SetAnimation(SpriteComponent.DEFAULT_ANIMATION, true);
    }

    if (config.haslayouts)
    {
        // Layout entities draw only through child pieces. The root quad is hidden but its state is
        // still used for material and colours.
        rend.enabled = false;
        ActivateLayout(SpriteComponent.DEFAULT_LAYOUT);
    }

    ClearColor();
    ClearHighlight();
}

public override void OnBeforeDestroyed()
{
    // Tears down the layout pieces while the pooled state is still live. DeactivateAll only
    // rebuilds when the top layout changes.
    this.DeactivateAllLayouts(true);
    Game.ctx.materials.animStates.Free(this._currsprite);
    Game.ctx.materials.animStates.Free(this._currmask);
    this._currsprite = this._currmask = null;
    base.OnBeforeDestroyed();
}

/// <summary>
/// Gets the current animation state of the component
/// </summary>
public string GetAnimation()
{
    return this._animname;
}

/// <summary>
/// Sets the animation state of the component
/// </summary>
/// <param name="name">name of the animation</param>
/// <param name="forcerestart">force the animation to restart it is already playing?</param>
/// <returns>True if the animation name was changed in the process</returns>
public bool SetAnimation(string name, bool forcerestart = false, SpriteConfig.SpritePicker picker = null)
{
    string oldname = this._animname;
    if (name != oldname || forcerestart)
    {
        this._animname = name;
        this.PickNewSprite(picker);
        return true;
    }

    return false;
}

/// <summary>
/// Finds the best sprite and assigns it to the renderer
/// </summary>
private void PickNewSprite(SpriteConfig.SpritePicker picker = null)
{
    string name = this._animname;
    if (name == null)
        return;
    MaterialManager mats = Game.ctx.materials;
    var template = _entity.config;
    var ae = config.FindRandomAnimationEntry(name, picker);
    if (ae == null)
    {
        Logger.Warning($"Invalid animation {name} for entity {_entity.GetUniqueName()}");
        return;
    }

    var mname = ae.FindAtlasName(config);
    Atlas atlas = mats.GetAtlas(mname, template, ae.img);
    var spr = mats.GetSprite(mname, template, ae.img);
    var mask = ae.mask == null ? null : mats.GetSprite(mname, template, ae.mask);
    this._currsprite.SetState(atlas, ae, spr);
    this._currmask.SetState(atlas, ae, mask);
    this._currsprite.renderer.sharedMaterial = mats.GetMaterial(mname, template, ae.img);

    // apply scale immediately
    if (this._currsprite.isValid)
    {
        this.SetScale(this._currsprite.scaledframew, this._currsprite.scaledframeh);
        this.MoveAnimation(this._rawpos);
    }

    // start playing
    if(ae.IsPlayingForever)
    {
        // Infinity never drops to 0 when deltas are subtracted, so Update never re-picks this
        // sprite.
        this._secondsToNextRandomSprite = float.PositiveInfinity;
    }
    else
    {
        this._secondsToNextRandomSprite = ae.playhours * GameClock.SIM_SECONDS_PER_CALENDAR_HOUR;
    }
}

/// <summary>
/// Moves the animation to a new position.
/// This should be called every time the entity moves, or if the animation parameters change
/// </summary>
/// <param name="pos">new position to render at</param>
public void MoveAnimation(WorldPos pos)
{
    this.MoveAnimation(new Vector2(pos.x, pos.y));
}

public void MoveAnimation(Vector2 pos)
{
    this._rawpos = pos;
    var offset = FindAnimationOffset();

    float zdepth = 0;
    if (_currsprite.anim != null)
        zdepth = _currsprite.anim.layerdepth;
    // The layer override replaces the animation's own layer depth. The wobble below is still added
    // on top of it.
    if (_hasLayerOverride)
        zdepth = AnimationEntry.FindDepth(_layerOverride);

    // apply depth shifting if it is a floor/wall piece
    if (_currsprite.anim != null && _currsprite.atlas != null)
    {
        var zrandgroup = _currsprite.atlas.zrandgroup;
        if (_entity.config.floor != null)
        {
            // Floors are wobbled even when zrandgroup is 0. With group 0 the offset is (fraction -
            // 1) * 0.5, which lies in [-0.5, 0).
            zdepth += FindFloorDepthWobble(zrandgroup, pos, MAXID_WALLS);
        }
        else if (_currsprite.atlas.zrandgroup != 0)
        {
            zdepth += FindDepthWobble(zrandgroup, _entity.id, MAXID_ENTITIES);
        }
    }

    var actualpos = new Vector3(pos.x + offset.x, pos.y + offset.y, zdepth);
    this.transform.position = actualpos;
}

/// <summary>
/// Finds the z-value offset used to depth sorting for a non-floor entity
/// 
/// The z depth sorting is nastier than it used to be, due to how we have large
/// z-values (10s of thousands, relative to camera near/far bounds of 0.001-100)
/// and we don't have floating point precision to work with, which means
/// that we need to carefully deal with toggling z-values at the edge of their
/// ranges (we have to toggle the order in the reverse of z-values in the .x and .y axes)
/// 
/// Here the wobble is relative to the entity id, so that everything has a deterministic 
/// location in the sorting. Note that there are 2 wobble values: the one between different
/// spritechanges, and the one between different spritesheets which must be zrandgroup > 1.
/// this effectively yeilds fractional gradations by entity and their unique load order,
/// which we never exceed 10 thousand entities simulataneously that'd be a problem.
/// 
/// For walls, we limit it to 1000 positiions (since at a minimum wall is to every other grid tile)
/// which gives 33 game wall tiles in the worst case.
/// </summary>
private static float FindDepthWobble(int randgroup, int id, int maxid = 10000)
{
    // wobble by id
    var iid = id % maxid;
    // Maps the id into [0, 1), so ids 0..maxid-1 get distinct fractions. For example, id 12345
    // with maxid 10000 gives 2345, which becomes 0.2345.
    var wid = iid / (float)maxid;
    // With randgroup 1 the offset stays in [0, 1). Each step up in randgroup shifts the whole band
    // by one before scaling.
    wid += randgroup - 1;       // the zrandgroup > 1 denotes a wobble between spritesheet, vs <= 0 denoting wobble across the spritesheet

    // WOBBLE_RANGE halves the band. For example, randgroup 2 and id 2345 give (0.2345 + 1) * 0.5 =
    // 0.61725.
    return wid * WOBBLE_RANGE;
}

private static float FindFloorDepthWobble(int randgroup, Vector2 pos, int maxid = 1000)
{
    // Floor pieces wobble by grid column rather than entity id. Tiles on the same column share a
    // depth, and neighbouring columns differ.
    var wpos = (WorldPos)pos;
    var gpos = Game.ctx.board.grid.WorldPosToGridPos(wpos);
    var gleft = -Game.ctx.board.grid.mapleft;
    // Measures the distance from the map's left edge in columns. It feeds FindDepthWobble as the
    // id, so it wraps modulo maxid.
    var gwid = gleft - gpos.x;
    return FindDepthWobble(randgroup, gwid, maxid);
}

private Vector2 FindAnimationOffset()
{
    if (_currsprite.anim != null)
    {
        // Unless centerx is set, the quad is shifted by half its width, which makes the raw
        // position its left edge. It is always shifted by half its height, making it the bottom
        // edge.
        return new Vector2(((config.centerx ? 0 : this._scale.x / 2)) + _currsprite.anim.dx, (this._scale.y / 2) + _currsprite.anim.dy);
    }
    else
    {
        return new Vector2(0, 0);
    }
}

public Vector3 GetAnimationPosition()
{
    return this._rawpos;
}

public Vector3 GetAnimationTopPosition()
{
    return this._rawpos + Vector2.up * this._scale.y;
}

public bool IsPointInsideAnimation(Vector2 point)
{
    var anim_pos = (Vector2)this.transform.position;
    float scaledX = this._scale.x / 2;
    float scaledY = this._scale.y / 2;
    return point.x >= anim_pos.x - scaledX && point.x <= anim_pos.x + scaledX &&
           point.y >= anim_pos.y - scaledY && point.y <= anim_pos.y + scaledY;
}

public void SetScale(float x, float y)
{
    // Skips identical scales, so repeat calls don't rewrite the transform and UVs.
    if (this._scale.x != x || this._scale.y != y)
    {
        this._scale = new Vector3(x, y, 1);
        this.transform.localScale = this._scale;

        // redo the vertex positioning
        this.MoveAnimation(this._rawpos);


        this.UpdateFrame();
    }
}

/// <summary>
/// Overrides the backdrop's depth by the amount specified
/// </summary>
/// <param name="includeLayerOffset"></param>
/// <param name="z"></param>
public void ForceBackdropPieceDepth(float z, bool includeLayerOffset)
{
    for (int i = 0, m = this._layoutPieces.Count; i < m; i++)
    {
        var piece = this._layoutPieces[i];
        // The layer depth is divided by 1000 so the layer only nudges pieces around z, keeping
        // their relative order.
        var archetypeInsert = includeLayerOffset ? piece.state.anim.layerdepth / 1000 : 0;
        var zdepth = z + archetypeInsert;
        piece.transform.position = piece.transform.position.SetZ(zdepth);
        // Each piece gets a random frame from the entity's rng, so identical backdrops don't
        // animate in lockstep.
        piece.state.RandomizeFrameAndTimeLeft(this._entity.data.ident.rng);
    }
}

private void Start()
{
    this.UpdateFrame();
}

private void Update()
{
    float deltaSimSeconds = Game.ctx.clock.deltaTimeSim;
    if (this._hasanimations && this._currsprite.isValid)
    {
        this.UpdateAnimationsFrames(deltaSimSeconds);
    }

    if (this._hasanimatedlayouts)
    {
        this.RefreshLayoutPieces(deltaSimSeconds);
    }
}

private void UpdateAnimationsFrames(float deltaSimSeconds)
{
    // update the animation frames
    var updated = _currsprite.AdvanceFrame(deltaSimSeconds);

    // Keeps the mask on the same frame as the sprite. This runs before UpdateFrame, so the uv2
    // written there matches.
    this._currmask.CopyFrameState(this._currsprite);

    // update the UVs
    if (updated)
    {
        this.UpdateFrame();
    }

    // update the random sprite

    this._secondsToNextRandomSprite -= deltaSimSeconds;
    if (this._secondsToNextRandomSprite <= 0f)
    {
        // Adds rather than assigns, so overshoot from a long frame carries into the next period.
        // For example, -0.3 plus a 2.0 period gives 1.7.
        this._secondsToNextRandomSprite += _currsprite.anim.playhours * GameClock.SIM_SECONDS_PER_CALENDAR_HOUR;
        // Clamps at 0 when the carry-over exceeds a whole period, or the period is 0. The next
        // frame then picks again instead of looping here.
        if (this._secondsToNextRandomSprite <= 0f)
            this._secondsToNextRandomSprite = 0;

        this.PickNewSprite();
    }
}

public void RandomizeFrame(Xorshift rng)
{
    if (_currsprite.isValid)
    {
        _currsprite.RandomizeFrame(rng);
        _currmask.frame = _currsprite.frame;
    }
}

private void UpdateFrame()
{
    if (_currsprite.isValid)
    {
        UpdateUVs(_currsprite);
        // The mask's frame UVs go into uv2 and leave uv untouched, so the shader can sample sprite
        // and mask together.
        UpdateUVs(_currmask, false, true);
    }
}

private static void UpdateUVs(AnimationState state, bool setuv = true, bool setuv2 = false)
{
    // An invalid state writes an empty UV array. This clears any previous frame's UVs instead of
    // leaving them stale.
    var uvs = tmp_nouvs;
    if (state.isValid)
    {
        var sd = state.spritedef;
        var tex = state.renderer.sharedMaterial.mainTexture;
        var hflip = state.anim.hflip;

        // Converts the frame's pixel size to texture-space fractions. Frames sit side by side
        // horizontally, so frame n starts at n * framew.
        var framew = state.rawframew / tex.width;
        var frameh = state.rawframeh / tex.height;
        var u = sd.frame.x / tex.width + state.frame * framew;
        // UV v runs bottom-up while the sprite rects use top-down y, so the frame's bottom edge is
        // flipped: v = 1 - (y + h).
        var v = 1f - (sd.frame.y / tex.height + frameh);

        // Without hflip, u0 takes the right edge and u1 the left. The vertex order below pairs
        // them with the quad's corners.
        var u0 = hflip ? u : u + framew;
        var u1 = hflip ? u + framew : u;
        var v0 = v;
        var v1 = v + frameh;

        // The order must match the vertex order of Unity's built-in Quad primitive, which makes up
        // the layout pieces.
        tmp_uvs[0].Set(u1, v0);
        tmp_uvs[1].Set(u0, v1);
        tmp_uvs[2].Set(u0, v0);
        tmp_uvs[3].Set(u1, v1);
        uvs = tmp_uvs;
    }

    // apply the mesh uvs
    var mesh = state.mf.mesh;
    if (setuv)
        mesh.uv = uvs;
    if (setuv2)
        mesh.uv2 = uvs;
}

public void SetColor(Color c, bool checkEmissive = false)
{
    for (int i = 0, m = tmp_colors.Length; i < m; i++)
    {
        tmp_colors[i] = c;
    }

    if (config.hasanimations)
        this._currsprite.mf.mesh.colors = tmp_colors;

    if (config.haslayouts)
    {
        for (int i = 0, m = transform.childCount; i < m; i++)
        {
            var child = transform.GetChild(i);

            // can't set vertex color on canvases, so skip them
            if (child.GetComponent<Canvas>() != null)
                continue;

            var colors = tmp_colors;
            if (checkEmissive)
            {
                var ls = child.GetComponent<LayoutSubsprite>();
                // This assumes every non-canvas child has a LayoutSubsprite with an animation set
                // whenever checkEmissive is true.
                if (ls.state.anim.emissive)
                {
                    colors = tmp_emissive;
                }
            }

            // skip it if it is not a mesh
            var cmf = child.GetComponent<MeshFilter>();
            if (cmf != null)
                cmf.mesh.colors = colors;
        }
    }
}

public void ClearColor()
{
    this.SetColor(Color.white);
}

public void SetColorPaletteIndices(byte[] indices)
{
    SetColorPaletteIndices(indices[0], indices[1], indices[2], indices[3]);
}

/// <summary>
/// Draws the sprite with palette colors: the RGB values are palette offsets (sampled at the
/// pixel center), and the low 4 bits of the alpha value set the mix as n/16.
/// </summary>
/// <param name="r">Palette offset for the red channel</param>
/// <param name="g">Palette offset for the green channel</param>
/// <param name="b">Palette offset for the blue channel</param>
/// <param name="a">Palette mix; 0 is fully transparent, 255 gives the minimum mix of 1/16</param>
public void SetColorPaletteIndices(byte r, byte g, byte b, byte a)
{
    float col;
    // Only the low 4 bits set the mix. For example, 0x35 gives 5/16, and any value whose low
    // nibble is 0 gives 0.
    col = (a & 0x0F) / 16f;
    if (a == 0 || a == 255)
    {
        col = a == 0 ? 0 : 1/16f;     // 0: transparent with no increment in final count, 255: white with minimum increment
    }

    // The 0.5/256 offset samples the palette at the texel centre. For example, index 10 becomes
    // 10.5/256.
    var c = new Color(r/256f + 0.5f/256, g/256f + 0.5f/256, b/256f + 0.5f/256, col);
    if (config.hasanimations)
        this._currsprite.mf.mesh.colors = new[] { c, c, c, c };
}

public void SetHighlight(float amount = 0.2f)
{
    _shaderhighlight = amount;
    RefreshShaderHighlightAndAlpha();
}

public void ClearHighlight()
{
    this.SetHighlight(0.0f);
}

public void SetAlpha(float amount)
{
    this._shadermaxalpha = amount;
    RefreshShaderHighlightAndAlpha();
}

public void SetGrimeAlphaFromGrime(float grime, float threshold)
{
    if (grime < threshold)
    {
        _grimealpha = 0;
    }
    else
    {
        // Rescales grime from [threshold, 1] to [0, 1]. With threshold 0.5, grime 0.75 gives 0.5,
        // which is then mapped into 0.1 to 0.4.
        var adjusted = (grime - threshold) / (1 - threshold);
        _grimealpha = MathUtil.Interpolate(adjusted, 0.1f, 0.4f);
    }

    RefreshShaderHighlightAndAlpha();
}

private void RefreshShaderHighlightAndAlpha()
{
    for (int i = 0; i < tmp_tangents.Length; i++)
    {
        // The shader reads alpha from tangent.z and highlight from tangent.w. The x and y
        // components are left at 0.
        tmp_tangents[i] = new Vector4(0f, 0f, this._shadermaxalpha, this._shaderhighlight);
    }

    for (int i = 0; i < tmp_grime_tangents.Length; i++)
    {
        // Grime pieces scale their alpha by grime times the max alpha, so fading the entity fades
        // the grime with it.
        tmp_grime_tangents[i] = new Vector4(0f, 0f, this._grimealpha * this._shadermaxalpha, this._shaderhighlight);
    }

    if (config.hasanimations)
        this._currsprite.mf.mesh.tangents = tmp_tangents;
    if (config.haslayouts)
    {
        for (int i = 0, m = transform.childCount; i < m; i++)
        {
            var child = transform.GetChild(i);
            var ls = child.GetComponent<LayoutSubsprite>();
            if (ls == null)
                continue;
            if (ls.type == LayoutPieceType.LayoutPiece)
            {
                ls.state.mf.mesh.tangents = tmp_tangents;
            }
            else if (ls.type == LayoutPieceType.GrimePiece)
            {
                ls.state.mf.mesh.tangents = tmp_grime_tangents;
            }
        }
    }
}

public bool IsVisible => vis.IsVisible;

public void SetVisibility(VisibilityConstraint constraint, bool visible)
{
    vis.Set(_entity, constraint, visible);
}

public LayoutType currentActiveLayoutType => _layouts.top;

/// <summary>
/// Enables or disables a layout onto the stack
/// </summary>
/// <param name="layout"></param>
/// <param name="activate"></param>
public void ToggleLayout(LayoutType layout, bool activate)
{
    if (activate)
        this.ActivateLayout(layout);
    else
        this.DeactivateLayout(layout);
}

/// <summary>
/// Puts the layout on top of the stack
/// </summary>
/// <param name="layout"></param>
public void ActivateLayout(LayoutType layout)
{
    if (!this.config.haslayouts)
    {
        return;
    }


    // apply the top layouts as a list of visuals
    var topLayoutChanged = _layouts.Activate(layout);
    if (topLayoutChanged)
        this.ReinitializeLayoutPieces(false);
}

/// <summary>
/// Removes the layout from the stack
/// </summary>
/// <param name="layout">layout type to remove from the stack</param>
public void DeactivateLayout(LayoutType layout)
{
    if (!this.config.haslayouts)
    {
        return;
    }

    var topLayoutChanged = _layouts.Deactivate(layout);
    if (topLayoutChanged)
        this.ReinitializeLayoutPieces(false);
}

/// <summary>
/// Removes all layouts off the stack, revertings back to the base layout
/// </summary>
public void DeactivateAllLayouts(bool shutdown)
{
    if (!this.config.haslayouts)
    {
        return;
    }

    var topLayoutChanged = _layouts.DeactivateAll();
    if (topLayoutChanged)
        this.ReinitializeLayoutPieces(shutdown);
}

/// <summary>
/// Removes all other layouts and then activates the provided layout, in prep for re-iniitalizing
/// the pieces later via ReinitializeLayoutPieces
/// </summary>
/// <param name="layout">layout type to set</param>
public void ReplaceLayoutType(LayoutType layout)
{
    if (!this.config.haslayouts)
    {
        return;
    }
    if(this._layouts.top != layout)
    {
        this._layouts.DeactivateAll();
        // Activation happens after clearing, so the requested layout ends up as the stack's only
        // entry, and the pieces are rebuilt.
        this._layouts.Activate(layout);
        this.ReinitializeLayoutPieces(false);
    }
}

/// <summary>
/// Forces a particular layout value by its name, as long as the name exists in the config
/// otherwise restore back to using the layout types
/// </summary>
/// <param name="name">string name of the layout to use, which we may still 
/// apply other layout modifiers like LayoutType.Cracked simultaneously (and those 
/// will be re-initialized regardless of whether they actually change/decay)</param>
public bool ForceLayoutName(string name)
{
    if (name == null)
    {
        this._layoutOverride = null;
        // Null clears the override and counts as success. Pieces are not rebuilt here;
        // ReinitializeLayoutPieces must be called to see the change.
        return true;
    }
    else
    {
        if (config.haslayouts && config.layouts.Contains(name))
        {
            this._layoutOverride = name;
            return true;
        }
        else
        {
            Logger.Warning($"Invalid forced layout name: {name} - not declared in template for " + _entity.GetUniqueName());
            this._layoutOverride = null;
            return false;
        }
    }
}

/// <summary>
/// Gets the current layout name for this component, falling back on the rng pick
/// if no layout name has been forced
/// </summary>
/// <returns></returns>
public string GetActiveLayoutName()
{
    // use the override if there is any
    if (this._layoutOverride != null)
        return this._layoutOverride;

    // no layouts, return  null
    if (!config.haslayouts)
        return null;

    // only 1 choice, only way
    if (config.layouts.Count == 1)
        return config.layouts[0];

    // otherwise pick it out of the layout options
    var layname = ((int)_entity.id) % config.layouts.Count;     // the id is just a counting number, but might not necessarily start at 0 (if we add stuff before these ids are initialized)
    // Picks the layout by id modulo the layout count, so the same entity id always gets the same
    // layout.
    return config.layouts[layname];
}

public LayoutDefinition FindActiveLayout()
{
    var name = this.GetActiveLayoutName();
    if (name == null)
        return null;

    return Game.ctx.layouts.GetLayoutsUnsafeOrNull(name, _entity.config);
}

private List<AnimationEntry> GetActiveLayoutEntries()
{
    var name = this.GetActiveLayoutName();
    if (name == null)
        return null;

    return Game.ctx.layouts.GetLayoutPieces(name, _layouts.top, _entity.config);
}

/// <summary>
/// Reloads all the layout and backdrop sprites into place.
/// This should be called after the revision of layout pieces from their <see cref="AnimationLayer"/> and <see cref="LayoutType"/> settings.
/// </summary>
internal void ReinitializeLayoutPieces(bool shutdown)
{
    this.EnsureBorderPieceCount(shutdown);

    var entries = this.GetActiveLayoutEntries();
    // A shutdown forces 0 pieces even when entries exist, so every piece and its pooled state is
    // released.
    var desiredCount = entries == null || shutdown ? 0 : entries.Count;

    var pieceCountChanged = this.EnsureLayoutPieceCount(desiredCount);

    this.SetLayoutPieces(desiredCount, entries);

    // Highlight is reset when the piece count changes. Pieces kept across the change still carry
    // the old tangents.
    if (pieceCountChanged)
        this.ClearHighlight();

    // update the highlight with the new pieces, where we dont need to run
    // if this is part of a shutdown', since we are being shut down
    if (!shutdown)
        this.RefreshShaderHighlightAndAlpha();
}

private void EnsureBorderPieceCount(bool shutdown)
{
    var needesBorder = !shutdown && !(config.borders == BordersType.None);
    var hadBorder = _borderPieces.Count > 0;

    if (needesBorder && !hadBorder)
        AddBorder();
    if (!needesBorder)
        if (hadBorder)
            RemoveBorder();
}

private bool EnsureLayoutPieceCount(int desiredCount)
{
    var diff = desiredCount - _layoutPieces.Count;
    var pieceCountChanged = diff != 0;
    while (diff != 0)
    {
        if (diff > 0)
        {
            // add a new subsprite
            CreateLayoutPiece();
            diff--;
        }
        else
        {
            RemoveLayoutPiece();
            diff++;
        }
    }

    return pieceCountChanged;
}

public List<LayoutSubsprite> GetLayoutPiecesUnsafe()
{
    return _layoutPieces;
}

public void ForEachLayoutPiece(Action<LayoutSubsprite> proc)
{
    _layoutPieces.ForEach(proc);
}

private GameObject CreateLayoutPiece()
{
    var child = GameObject.CreatePrimitive(PrimitiveType.Quad);
    UnityEngine.Object.Destroy(child.GetComponent<Collider>());
    var subrend = child.GetComponent<Renderer>();
    CleanUpRendererComponent(subrend);

    subrend.sharedMaterial = _currsprite.renderer.sharedMaterial;
    child.transform.SetParent(this.transform, false);

    var sub = child.AddComponent<LayoutSubsprite>();
    sub.Initialize(LayoutPieceType.LayoutPiece);
    _layoutPieces.Add(sub);

    return child;
}

private void RemoveLayoutPiece()
{
    if (_layoutPieces.Count <= 0) return;

    var sub = _layoutPieces[_layoutPieces.Count - 1];
    _layoutPieces.RemoveAt(_layoutPieces.Count - 1);
    Game.ctx.materials.animStates.Free(sub.state);
    sub.state = null;
    sub.transform.SetParent(null);
    UnityEngine.Object.Destroy(sub.gameObject);
}

private void SetLayoutPieces(int count, List<AnimationEntry> entries)
{
    for (int i = 0; i < count; i++)
    {
        var sub = _layoutPieces[i];
        SetPiece(i, sub, entries[i]);
    }

    this._hasanimatedlayouts = _layoutPieces.Any(LayoutSubsprite.IsAnimated);
    // A delta of 0 triggers the UV write for freshly set pieces without moving their animation
    // forward.
    RefreshLayoutPieces(0);
}

private void RefreshLayoutPieces(float deltaSimSeconds)
{
    for (int i = 0, m = _layoutPieces.Count; i < m; i++)
    {
        var sub = _layoutPieces[i];
        var updated = sub.state.AdvanceFrame(deltaSimSeconds);
        if (updated)
        {
            UpdateUVs(sub.state);
        }
    }
}

private void SetPiece(int i, LayoutSubsprite sub, AnimationEntry entry)
{
    var mats = Game.ctx.materials;
    var template = _entity.config;

    var mname = entry.FindAtlasName(config);
    SpriteDefinition spr = mats.GetSprite(mname, template, entry.img);
    Atlas atlas = mats.GetAtlas(mname, template, entry.img);

    sub.type = entry.layer == AnimationLayer.Grime ? LayoutPieceType.GrimePiece : LayoutPieceType.LayoutPiece;
    sub.state.SetState(atlas, entry, spr);
    var subrend = sub.gameObject.GetComponent<Renderer>();
    var sharedmat = mats.GetMaterial(mname, template, entry.img);
    subrend.sharedMaterial = sharedmat;

    if (sub.state.isValid)
    {
        var depth = entry.layerdepth;
        if (atlas.zrandgroup != 0)
        {
            // Pieces wobble by their index within the layout, modulo 100, and not by entity id.
            depth += FindDepthWobble(atlas.zrandgroup, i, 100);
        }

        var w = sub.state.scaledframew;
        var h = sub.state.scaledframeh;
        sub.transform.localScale = new Vector3(w, h, 1);
        sub.transform.localPosition = new Vector3(entry.dx + w / 2, entry.dy + h / 2, depth);
    }

    sub.gameObject.name = entry.img;
}

#region Borders
private void RemoveBorder()
{
    for (int i = 0, m = this._borderPieces.Count; i < m; i++)
    {
        var piece = this._borderPieces[i];
        piece.transform.SetParent(null);
        UnityEngine.Object.Destroy(piece.gameObject);
    }
    this._borderPieces.Clear();
}

private void AddBorder()
{
    var prefab = Game.serv.resources.GetOrLoadGlobalResource(BORDERPREFAB);

    var btype = config.borders;
    var csize = this._entity.config.placement.size;
    float dx = 0, dy = 0;
    float sizex = csize.x * Grid.CELLSIZE.x;
    float sizey = csize.y * Grid.CELLSIZE.y;
    if (btype == BordersType.Custom && config.bordersize != null)
    {
        dx = config.bordersize.dx * Grid.CELLSIZE.x;
        sizex = config.bordersize.w * Grid.CELLSIZE.x;
        dy = config.bordersize.dy * Grid.CELLSIZE.y;
        sizey = config.bordersize.h * Grid.CELLSIZE.y;
    }
    var xlen = dx + sizex;
    var ylen = dy + sizey;

    // border colliders for each direction
    float verticalwidth = 6, _verticalx = 2;
    float horizontalheight = 4, _horizontaly_offset = 2;
    bool top = btype != BordersType.None;
    // With Custom borders but a null bordersize, the size falls back to the placement cells with
    // no offset.
    bool bottom = btype switch { BordersType.Around => true, BordersType.TopBottomLeft => true, BordersType.Custom => true, _ => false };
    bool left = btype == BordersType.Around || btype == BordersType.Custom;

    if (top)
    {
        // The top flag draws two horizontal strips, one at the bottom edge and one at the top
        // edge, each inset by the offset.
        AddBorderAt(prefab, dx + sizex / 2, dy + _horizontaly_offset, sizex, horizontalheight);
        AddBorderAt(prefab, dx + sizex / 2, ylen - _horizontaly_offset, sizex, horizontalheight);
    }
    if (bottom)
        AddBorderAt(prefab, dx + _verticalx, dy + sizey / 2, verticalwidth, sizey);
    if (left)
        AddBorderAt(prefab, xlen - _verticalx, dy + sizey / 2, verticalwidth, sizey);
}

private void AddBorderAt(UnityEngine.Object prefab, float cx, float cy, float w, float h)
{
    float deltaZ = AnimationEntry.FindDepth(AnimationLayer.Border);
    var child = UnityEngine.Object.Instantiate(prefab) as GameObject;
    child.transform.SetParent(transform, false);
    child.transform.localScale = new Vector3(w, h, 1);
    child.transform.localPosition = new Vector3(cx, cy, deltaZ);
    var ls = child.AddComponent<LayoutSubsprite>();
    ls.Initialize(LayoutPieceType.BorderPiece);
    this._borderPieces.Add(ls);
}
#endregion


}

}
